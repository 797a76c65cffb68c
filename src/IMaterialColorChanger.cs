/*
 * Read-write access to a material's main and emission colors.
 */
using UnityEngine;

public interface IMaterialColorChanger
{
	Color MaterialMainColor { get; set; }

	Color MaterialEmissionColor { get; set; }
}
