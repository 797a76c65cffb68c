/*
 * Runs a tripwire trap as a four-state terminal. Armed becomes Activated when a non-trigger
 * collider enters on the authority. Activated starts a networked timer and a bell, then explodes
 * after m_ExplosionDelay. The explosion hits players and enemies within m_ExplosionRadius and
 * hides the explosive. Using the trap while Armed raises TinkeringRequested. When tinkering
 * finishes, the trap moves to Disarmed and the disarmer is sent three Scrap, but only if the trap
 * is still Armed. Visual methods play the break animation on entry, and UpdateVisualState snaps to
 * the finished pose.
 */
using System.Collections.Generic;
using UnityEngine;
using NewNetMsg;

namespace NetObjects
{
	public class TripwireTrapData : NewTerminalData
	{
		public float Timer = -1f;

		public override NetDataType DataType => NetDataType.TripwireTrapData;

		public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
		{
			base.Deserialize(reader, formatVersion);
			Timer = reader.ReadSingle();
		}

		public override void Serialize(Transport.NetworkWriter writer)
		{
			base.Serialize(writer);
			writer.Write(Timer);
		}
	}

	[RequireComponent(typeof(Sound), typeof(TinkeringBehaviour))]
	public class TripwireTrap : NewTerminal<TripwireTrapData>, ITinkerable
	{
		[SerializeField]
		private Transform m_HintTransform;

		[SerializeField]
		private GameObject m_ExplosiveObject;

		[SerializeField]
		[Range(0f, 30f)]
		private float m_ExplosionRadius;

		/// <summary>
		/// Seconds from activation to explosion, compared against Timer in Activated.OnUpdate.
		/// </summary>
		[SerializeField]
		private float m_ExplosionDelay = 1.5f;

		[SerializeField]
		private float m_ExplosionDamage;

		private Animator m_Animator;

		public override string HintText => "Trap";

		public override Transform HintTransform => m_HintTransform ?? base.transform;

		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				INewTerminalState armed = new Armed(this);
				INewTerminalState activated = new Activated(this);
				INewTerminalState exploded = new Exploded(this);
				INewTerminalState disarmed = new Disarmed(this);
				return new Dictionary<string, INewTerminalState>
				{
					{ armed.Id, armed },
					{ activated.Id, activated },
					{ exploded.Id, exploded },
					{ disarmed.Id, disarmed }
				};
			}
		}

		private INewTerminalState ArmedState => GetStateById("Armed");

		private INewTerminalState ActivatedState => GetStateById("Activated");

		private INewTerminalState ExplodedState => GetStateById("Exploded");

		private INewTerminalState DisarmedState => GetStateById("Disarmed");

		/// <summary>
		/// Looks up the first child Animator and caches it; the lookup repeats while none is
		/// cached.
		/// </summary>
		private Animator Animator
		{
			get
			{
				if (!(m_Animator != null))
				{
					return m_Animator = GetComponentInChildren<Animator>();
				}
				return m_Animator;
			}
		}

		public event System.Action<KeyValueStorage.UID> TinkeringRequested;

		public void OnTriggerEnter(Collider other)
		{
			// Trigger colliders are ignored, and only Armed can activate, so later entries cannot
			// restart the countdown.
			if (!other.isTrigger && HasAuthority && base.State.IsEqual(ArmedState))
			{
				AuthSetState(ActivatedState);
			}
		}

		public override bool CanBeUsedBy(Player sender)
		{
			if (!base.CanBeUsedBy(sender))
			{
				return false;
			}
			// Use is offered in Armed and Activated. Only Armed raises TinkeringRequested, and
			// disarming also requires Armed.
			return base.State.IsEqual(ArmedState) || base.State.IsEqual(ActivatedState);
		}

		public void AuthPerformAfterTinkering(KeyValueStorage.UID sender)
		{
			AuthDisarm(sender);
		}

		private void AuthDisarm(KeyValueStorage.UID disarmer)
		{
			// A trap that was triggered while tinkering was in progress stays Activated and pays
			// out nothing.
			if (HasAuthority && base.State.IsEqual(ArmedState))
			{
				AuthSetState(DisarmedState);
				this.SendCommand(new InvAddOrThrowCmd
				{
					Receiver = (uint)disarmer,
					Item = new Item("Scrap", 3)
				});
			}
		}

		public class Armed : NewTerminalState<TripwireTrap>
		{
			public override string Id => "Armed";

			public Armed(TripwireTrap terminal)
				: base(terminal)
			{
			}

			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				base.Terminal.TinkeringRequested?.Invoke(sender);
			}
		}

		public class Activated : NewTerminalState<TripwireTrap>
		{
			public override string Id => "Activated";

			public Activated(TripwireTrap terminal)
				: base(terminal)
			{
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				Data.Timer = Terminal.StartTimeout();
				base.Terminal.Sound.CmdPlay("bell", 10f, true);
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				base.Terminal.Animator.SetTrigger("Broke");
			}

			public override void OnUpdate()
			{
				base.OnUpdate();
				// With the default 1.5 seconds, the Exploded state is set on the first authority
				// update after 1.5 seconds have passed since AuthEnterState.
				if (HasAuthority && Terminal.AuthCheckTimeout(ref Data.Timer, base.Terminal.m_ExplosionDelay))
				{
					base.Terminal.AuthSetState(base.Terminal.ExplodedState);
				}
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				// Jumps to the end of the Broken state (normalized time 1), so a refreshed view
				// shows the final pose without replaying the break.
				base.Terminal.Animator.Play(Animator.StringToHash("Broken"), -1, 1f);
			}
		}

		public class Exploded : NewTerminalState<TripwireTrap>
		{
			public override string Id => "Exploded";

			public Exploded(TripwireTrap terminal)
				: base(terminal)
			{
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				// Only Player and Enemy layers are searched, and trigger colliders are skipped.
				Collider[] array = Physics.OverlapSphere(Terminal.transform.position, base.Terminal.m_ExplosionRadius, LayerMask.GetMask(new[] { "Player", "Enemy" }), QueryTriggerInteraction.Ignore);
				foreach (Collider collider in array)
				{
					// Hits are applied per collider found, using the IObjectModel on the collider
					// or one of its parents; colliders without one are skipped.
					IObjectModel componentInParent = ((Component)collider)?.GetComponentInParent<IObjectModel>();
					componentInParent?.CmdGetHit(base.Terminal.UID, Terminal.transform.position, Terminal.m_ExplosionDamage);
				}
				Locator.ObjectCreator.VisualEffectCenter.CmdPlayAtPosition(VisualEffectType.DynamiteExplosion, Terminal.transform.position);
				Terminal.Sound.CmdPlay("Explosion", 30f);
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				// Only the visuals hide the explosive; the damage has already been applied in
				// AuthEnterState on the authority.
				base.Terminal.m_ExplosiveObject.SetActive(value: false);
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				base.Terminal.Animator.Play(Animator.StringToHash("Broken"), -1, 1f);
				base.Terminal.m_ExplosiveObject.SetActive(value: false);
			}
		}

		public class Disarmed : NewTerminalState<TripwireTrap>
		{
			public override string Id => "Disarmed";

			public Disarmed(TripwireTrap terminal)
				: base(terminal)
			{
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				Terminal.Sound.CmdPlay("ScrapSearching", 10f, true);
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				// Disarming reuses the break animation and hides the explosive, matching the
				// Exploded look without any damage.
				base.Terminal.Animator.SetTrigger("Broke");
				base.Terminal.m_ExplosiveObject.SetActive(value: false);
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				base.Terminal.Animator.Play(Animator.StringToHash("Broken"), -1, 1f);
				base.Terminal.m_ExplosiveObject.SetActive(value: false);
			}
		}
	}
}
