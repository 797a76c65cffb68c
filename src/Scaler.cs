/*
 * Declares an empty component that has no fields or behavior.
 */
using UnityEngine;

public class Scaler : MonoBehaviour
{



}
