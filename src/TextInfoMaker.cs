/*
 * Component with an empty Start, which adds no behaviour.
 */
using UnityEngine;

public class TextInfoMaker : MonoBehaviour
{
    void Start()
    {
    }
}
