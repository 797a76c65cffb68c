/*
 * When Unity resets it, hands itself to ComponentHelper.GetOrAddComponent for NetworkMatch.
 */
using UnityEngine;
using UnityEngine.Networking.Match;

public class NetworkMatchCreator : MonoBehaviour {
    private void Reset() {
        ComponentHelper.GetOrAddComponent<NetworkMatch>(this);
    }
}
