/*
 * Empty behaviour marked to run in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SgtHideWireframe : MonoBehaviour
{
}
