/*
 * On Start, creates an empty GameObject named RootPullObjects and instantiates a copy of it. It
 * then instantiates 4000 copies of pullObject at local x from 0 to 3999, one unit apart, and
 * stores them in a list. Each Update walks the list reading each object's local x and y and the
 * player's.
 */
using System.Collections.Generic;
using UnityEngine;
public class InitializePullObjects : MonoBehaviour
{
    List<GameObject> listOfPullObjects = new List<GameObject>();
    [SerializeField] GameObject pullObject;
    [SerializeField] GameObject player;
    public void Start()
    {
        GameObject rootPullObjects = new GameObject("RootPullObjects");
        Instantiate(rootPullObjects);
        for (int i = 0; i < 4000; i++)
        {
            GameObject item = Instantiate(pullObject);
            item.transform.localPosition = new Vector3(i, 0, 0);
            listOfPullObjects.Add(item);
        }
    }
    public void Update()
    {
        for (int i = 0; i < listOfPullObjects.Count; i++) 
        {
            float objLocalPosX = listOfPullObjects[i].transform.localPosition.x;
            float objLocalPosY = listOfPullObjects[i].transform.localPosition.y;
            float playerPosX = player.transform.localPosition.x;
            float playerPosY = player.transform.localPosition.y;
        }
    }
}
