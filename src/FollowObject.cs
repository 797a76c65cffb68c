/*
 * Each frame while enabled, places this object at the target's position plus a fixed offset,
 * leaving rotation alone.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour
{
    public bool isEnebled = true;
    public Transform target;
    public Vector3 deltaPos;

    private Transform thisTransform;

   void Start() {
        thisTransform = transform;
	}
	
	void Update () {
        if (isEnebled) {
            thisTransform.position = target.position + deltaPos;
        }
    }
}
