using NetObjects;
using UnityEngine;

/// <summary>
/// Reports a named point to the walk trigger when a player enters this collider.
/// </summary>
public class TheWalkTriggerPoint : NetBehaviourWithoutData
{

    [SerializeField] private TheWalkTrigger _walkTrigger;
    [SerializeField] private string _idPoint;

    private void OnTriggerEnter(Collider other)
    {
        // Only the authoritative side reports the point, so it is set once rather than once per
        // peer.
        if (!HasAuthority)
        {
            return;
        }
        // ¬ случае, если другой объект не €вл€етс€ игроком - не делаем ничего
        if (other.GetComponent<Player>() == null)
        {
            return;
        }
        // Hands over this point's id; the trigger decides what the id means.
        _walkTrigger.SetTriggerPoint(_idPoint);
    }

}
