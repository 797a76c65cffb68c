/*
 * Terminal contract giving hint text and a Transform to place it at.
 */
using UnityEngine;

public interface INewTerminal
{
	string HintText { get; }

	Transform HintTransform { get; }
}
