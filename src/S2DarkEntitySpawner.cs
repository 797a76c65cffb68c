/*
 * One-shot trap. On the authority, the first living player to enter its trigger switches it from
 * Virgin to Used. Entering Used breaks an optional door, spawns two Smokeguy objects and reports
 * their UIDs to the generator, which deletes them when it starts. On each client, Used hides this
 * object.
 */
using NetObjects;
using System.Collections.Generic;
using Transport;
using UnityEngine;

public class S2DarkEntitySpawner : NewTerminal
{
	private class Virgin : NewTerminalState<S2DarkEntitySpawner>
	{
		public override string Id => "Virgin";

		public Virgin(S2DarkEntitySpawner terminal)
			: base(terminal)
		{
		}
	}

	private class Used : NewTerminalState<S2DarkEntitySpawner>
	{
		public override string Id => "Used";

		public Used(S2DarkEntitySpawner terminal)
			: base(terminal)
		{
		}

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			if (Terminal.TrollDoor != null)
			{
				Terminal.TrollDoor.SendSetStateCmd(TerminalState.Broken);
				Terminal.TrollDoor.Perform();
			}
			// The first spawn sits at this terminal and fills only Entity; the second, at
			// Destination, fills only Entity2. The generator copies only fields that pass IsValid,
			// so each command leaves the other slot alone as long as the unset field fails that
			// check.
			Terminal.Locator.ObjectCreator.RequestCreateWithPosition("Smokeguy", Terminal.transform.position, Quaternion.identity, delegate(NetIdentity identity)
			{
				S2GeneratorSetEntitiesCmd value = new S2GeneratorSetEntitiesCmd
				{
					Entity = identity.UID
				};
				Terminal.generator.SendCommand(value);
			});
			Terminal.Locator.ObjectCreator.RequestCreateWithPosition("Smokeguy", Terminal.Destination.position, Quaternion.identity, delegate(NetIdentity identity)
			{
				S2GeneratorSetEntitiesCmd value = new S2GeneratorSetEntitiesCmd
				{
					Entity2 = identity.UID
				};
				Terminal.generator.SendCommand(value);
			});
		}

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			// Hiding the GameObject also stops its trigger from firing on this client.
			Terminal.gameObject.SetActive(value: false);
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			Terminal.gameObject.SetActive(value: false);
		}
	}

	[SerializeField]
	private Door TrollDoor;

	[SerializeField]
	private S2GeneratorScript generator;

	[SerializeField]
	private Transform Destination;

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
		// Only the authority changes state, and only out of Virgin.
		if (HasAuthority && State.IsEqual(VirginState))
		{
			Player component = other.GetComponent<Player>();
			if (!(component == null) && !component.Dead)
			{
				AuthSetState(UsedState);
			}
		}
	}
}
