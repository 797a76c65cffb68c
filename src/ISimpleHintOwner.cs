/*
 * Hint source with text, offset, an anchor Transform and a HintChanged event.
 */
using System;
using UnityEngine;

public interface ISimpleHintOwner
{
	event Action HintChanged;

	string HintText { get; }

	Vector3 HintOffset { get; }

	Transform HintTransform { get; }
}
