// Stand-in for Space Graphics Toolkit's SgtSpacetime: keeps its list of wells; draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class SgtSpacetime : MonoBehaviour
{
    public List<SgtSpacetimeWell> Wells = new List<SgtSpacetimeWell>();
}
