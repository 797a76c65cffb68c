/*
 * Holds two object references, and of its three methods only Daddy acts, starting the ending
 * music.
 */
using UnityEngine;

public class Ending3Events : MonoBehaviour
{
    public GameObject Dad;
    public GameObject Kid;
    private void What()
    {
    }
    private void Daddy()
    {
        BackgroundMusic.Instance.PlayEndingMusic("Ending");
    }
    private void WhoAreYou()
    {

    }
}
