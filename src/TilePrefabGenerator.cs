/*
 * Holds a tile name and a private, initially empty list of tile objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class TilePrefabGenerator : MonoBehaviour
{
    public string tileName;
    private List<GameObject> tiles = new List<GameObject>();
}
