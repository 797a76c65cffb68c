/*
 * On the authority side only, hands a living player who enters this trigger to the parent
 * SnowPileTerminal, and turns itself off once TryUseOutsideByTrigger reports success. Without a
 * parent terminal it logs an error at Start and disables itself.
 */
using UnityEngine;

public class SnowPileTrigger : MonoBehaviour
{
    private SnowPileTerminal m_SnowPile;

    private void Start()
    {
        m_SnowPile = GetComponentInParent<SnowPileTerminal>();

        if (m_SnowPile == null)
        {
            Debug.LogError("SnowPileTrigger is not a child of any SnowPileTerminal. Parent object name: " + transform.parent.name);
            enabled = false;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if (!m_SnowPile.HasAuthority)
        {
            return;
        }

        var player = other.GetComponent<Player>();

        if (player == null || player.Dead)
        {
            return;
        }

        if (m_SnowPile.TryUseOutsideByTrigger(player))
        {
            enabled = false;
        }
    }
}
