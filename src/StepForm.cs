/*
 * Serializable step forms, from Small (0) through Ghostly (6).
 */
using System;

[Serializable]
public enum StepForm
{
	Small,
	Long,
	Big,
	Human,
	Bigger,
	Water,
	Ghostly
}
