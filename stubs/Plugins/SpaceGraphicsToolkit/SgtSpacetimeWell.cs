// Stand-in for Space Graphics Toolkit's SgtSpacetimeWell: keeps its radius.
using UnityEngine;

public class SgtSpacetimeWell : MonoBehaviour
{
    public float Radius;
}
