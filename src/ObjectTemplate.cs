/*
 * Serializable id with a local position and Euler rotation.
 */
using System;
using UnityEngine;

[Serializable]
public class ObjectTemplate
{
    public string id;
    public Vector3 localPosition;
    public Vector3 localEulerAngles;
}
