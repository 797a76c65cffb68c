/*
 * Internal contract for an object with a settable creator UID that can be given a world position
 * as its target.
 */
using UnityEngine;

internal interface IBlob
{
	KeyValueStorage.UID CreatorUID { get; set; }

	void SetTarget(Vector3 target);
}
