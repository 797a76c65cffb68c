/*
 * One-shot ghost trigger. Any living player who enters the trigger is remembered locally, and on
 * the authority the first such entry moves the terminal from Virgin to Used. Entering Used spawns
 * the ghost model at destination, turned toward the remembered player, then hides this object. The
 * refresh path only hides it, so no ghost appears there.
 */
using System.Collections.Generic;
using NetObjects;
using UnityEngine;

public class S2GhostGenerator : NewTerminal
{
    private class Virgin : NewTerminalState<S2GhostGenerator>
    {
        public override string Id => "Virgin";

        public Virgin(S2GhostGenerator terminal) : base(terminal)
        {
        }
    }

    private class Used : NewTerminalState<S2GhostGenerator>
    {
        public override string Id => "Used";

        public Used(S2GhostGenerator terminal) : base(terminal)
        {
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            Terminal.gameObject.SetActive(false);
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            GameObject gameObject = Object.Instantiate(Terminal.ghostmodel, Terminal.destination.position, new Quaternion(0f, 0f, 0f, 0f));
            // This replaces the rotation given to Instantiate. A client that never saw a player
            // enter has no record and uses identity.
            gameObject.transform.rotation = Terminal.m_ActivatedPlayer != null ? Quaternion.LookRotation(Terminal.m_ActivatedPlayer.position - gameObject.transform.position, Vector3.up) : Quaternion.identity;
            gameObject.SetActive(true);
            Terminal.gameObject.SetActive(false);
        }
    }

    public Transform destination;

    public GameObject ghostmodel;

    private Transform m_ActivatedPlayer;

    public INewTerminalState VirginState => GetStateById("Virgin");

    public INewTerminalState UsedState => GetStateById("Used");

    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator => new Dictionary<string, INewTerminalState>
	{
		{
			new Virgin(this).Id,
			new Virgin(this)
		},
		{
			new Used(this).Id,
			new Used(this)
		}
	};

    private void OnTriggerEnter(Collider other)
    {
        Player component = other.GetComponent<Player>();
        if (!(component == null) && !component.Dead)
        {
            // Recorded on every client, not only the authority, since the visual step that reads
            // it runs locally.
            m_ActivatedPlayer = component.transform;
            if (HasAuthority && State.IsEqual(VirginState))
            {
                AuthSetState(UsedState);
            }
        }
    }
}
