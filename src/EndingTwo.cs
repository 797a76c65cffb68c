using NetObjects;
using UnityEngine;

/// <summary>
/// анлаженный во всех смыслах скрипт входа и выхода в точки для второй концовки
/// </summary>
class EndingTwo : NetBehaviourWithoutData
{
    /// <summary>
    /// Only the authoritative side reacts, so the effect is added once per entry.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!HasAuthority) return;

        Player p = other.GetComponent<Player>();
        if (p == null) return;

        p.CmdAddEffect("SpecialWalk", false);
        p.Control.AuthEndingTwoEnter();
    }

    private void OnTriggerExit(Collider other)
    {
        if (!HasAuthority) return;

        Player p = other.GetComponent<Player>();
        if (p == null) return;

        p.CmdFinishEffect("SpecialWalk");
        // Speed is raised by 2 after the walk effect ends.
        p.Speed.value += 2;
        p.Control.AuthEndingTwoExit();
    }
}
