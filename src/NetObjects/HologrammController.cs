/*
 * Drives a hologram simulation that swaps a real bunker for an island scene. States run
 * BeforeSimulation, then InSimulation when a player walks into the trigger on the authority, then
 * Deactivated through CmdDeactivateSimulation. Entering a state animates a curtain fade or a
 * flicker between the two scenes, while UpdateVisualState applies each state's finished look at
 * once. Leaving the simulation raises a quest event, and deactivation switches on the lights,
 * plays a sound and unfades the starting ceiling.
 */
using System.Collections;
using System.Collections.Generic;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace NetObjects
{
	/// <summary>
	/// Adds no fields of its own; the overrides only defer to the base, and DataType gives it a
	/// distinct network type tag.
	/// </summary>
	public class HologrammControllerData : NewTerminalData
	{
		public override NetDataType DataType => NetDataType.HologrammControllerData;

		public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
		{
			base.Deserialize(reader, formatVersion);
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
		}
	}
	[RequireComponent(typeof(Sound))]
	public class HologrammController : NewTerminal<HologrammControllerData>
	{
		[SerializeField]
		private Renderer m_BlackCurtainRenderer;

		[SerializeField]
		private Renderer m_DomeRenderer;

		[SerializeField]
		private CeilingFadeTerminal m_StartingCeilingTerminal;

		[SerializeField]
		private GameObject m_TrueBunkerRoot;

		[SerializeField]
		private GameObject m_HawaiiRoot;

		[SerializeField]
		private GameObject m_IsleColliders;

		[Space]
		[SerializeField]
		private List<WendigoBasementLight> m_Lights;

		[SerializeField]
		private string m_DeactivationSoundId;

		[Space]
		[SerializeField]
		private HologramBunker m_HologramBunker;

		/// <summary>
		/// Backing caches for the lazy properties below; each is filled on first access and then
		/// reused.
		/// </summary>
		private Material m_CurtainMaterial;

		private Renderer[] m_TrueBunkerRenderers;

		private Renderer[] m_HawaiiRenderers;

		private List<Material> m_HawaiiMaterials;

		/// <summary>
		/// Returns null when no curtain renderer is assigned. Reading Renderer.material gives the
		/// renderer its own material instance, so fading the curtain does not alter the shared
		/// asset.
		/// </summary>
		private Material CurtainMaterial
		{
			get
			{
				if (m_BlackCurtainRenderer == null)
				{
					return null;
				}
				if (!(m_CurtainMaterial != null))
				{
					return m_CurtainMaterial = m_BlackCurtainRenderer.material;
				}
				return m_CurtainMaterial;
			}
		}

		/// <summary>
		/// Collected once from the root with the default GetComponentsInChildren, which skips
		/// inactive objects, so the set reflects what was active at first access.
		/// </summary>
		private Renderer[] TrueBunkerRenderers
		{
			get
			{
				if (m_TrueBunkerRenderers == null)
				{
					return m_TrueBunkerRenderers = m_TrueBunkerRoot.GetComponentsInChildren<Renderer>();
				}
				return m_TrueBunkerRenderers;
			}
		}

		private Renderer[] HawaiiRenderers
		{
			get
			{
				if (m_HawaiiRenderers == null)
				{
					return m_HawaiiRenderers = m_HawaiiRoot.GetComponentsInChildren<Renderer>();
				}
				return m_HawaiiRenderers;
			}
		}

		/// <summary>
		/// Flattens every material of every island renderer into one list, built once on first
		/// access; Renderer.materials likewise yields per-renderer instances.
		/// </summary>
		private List<Material> HawaiiMaterials
		{
			get
			{
				if (m_HawaiiMaterials == null)
				{
					m_HawaiiMaterials = new List<Material>();
					Renderer[] hawaiiRenderers = HawaiiRenderers;
					foreach (Renderer renderer in hawaiiRenderers)
					{
						m_HawaiiMaterials.AddRange(renderer.materials);
					}
				}
				return m_HawaiiMaterials;
			}
		}

		/// <summary>
		/// Ids here must match the literals in the three lookup properties below, since states are
		/// found by that string.
		/// </summary>
		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				NewTerminal<HologrammControllerData>.INewTerminalState beforeSimulation = new BeforeSimulation(this);
				NewTerminal<HologrammControllerData>.INewTerminalState inSimulation = new InSimulation(this);
				NewTerminal<HologrammControllerData>.INewTerminalState deactivated = new Deactivated(this);
				return new Dictionary<string, NewTerminal<HologrammControllerData>.INewTerminalState>
				{
					{
						beforeSimulation.Id,
						beforeSimulation
					},
					{
						inSimulation.Id,
						inSimulation
					},
					{
						deactivated.Id,
						deactivated
					}
				};
			}
		}

		private NewTerminal<HologrammControllerData>.INewTerminalState BeforeSimulationState => GetStateById("BeforeSimulation");

		private NewTerminal<HologrammControllerData>.INewTerminalState InSimulationState => GetStateById("InSimulation");

		private NewTerminal<HologrammControllerData>.INewTerminalState DeactivatedState => GetStateById("Deactivated");

		/// <summary>
		/// Only the authority reacts, only to colliders carrying a Player component, and only from
		/// BeforeSimulation, so entries after the simulation has started are ignored.
		/// </summary>
		public void OnTriggerEnter(Collider other)
		{
			if (HasAuthority && (other.GetComponent<Player>() != null) && State.IsEqual(BeforeSimulationState))
			{
				AuthSetState(InSimulationState);
			}
		}

		/// <summary>
		/// Ignored unless the simulation is running, so it can neither skip InSimulation nor repeat
		/// the deactivation.
		/// </summary>
		public void CmdDeactivateSimulation()
		{
			if (State.IsEqual(InSimulationState))
			{
				CmdSetState(DeactivatedState);
			}
		}

		/// <summary>
		/// Changes only alpha, clamped to 0..1, keeping the curtain's RGB; for example 1.01 from
		/// the last fade step becomes 1.
		/// </summary>
		private void SetCurtainTransparency(float alpha)
		{
			Color color = CurtainMaterial.color;
			color.a = Mathf.Clamp01(alpha);
			CurtainMaterial.color = color;
		}

		/// <summary>
		/// Same alpha-only change as SetCurtainTransparency, applied to each given material.
		/// </summary>
		private void SetMaterialsTransparency(IEnumerable<Material> materials, float alpha)
		{
			foreach (Material material in materials)
			{
				Color color = material.color;
				color.a = Mathf.Clamp01(alpha);
				material.color = color;
			}
		}

		private void SetMaterialsColor(IEnumerable<Material> materials, Color color)
		{
			foreach (Material material in materials)
			{
				material.color = color;
			}
		}

		private void SwitchRenderers(Renderer[] renderers, bool enable)
		{
			foreach (Renderer renderer in renderers)
			{
				renderer.enabled = enable;
			}
		}

		public class BeforeSimulation : NewTerminalState<HologrammController>
		{
			public override string Id => "BeforeSimulation";

			public BeforeSimulation(HologrammController terminal)
				: base(terminal)
			{
			}

			/// <summary>
			/// Resting look: curtain clear, real bunker shown, island and its colliders off.
			/// </summary>
			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.SetCurtainTransparency(0f);
				Terminal.SwitchRenderers(Terminal.TrueBunkerRenderers, enable: true);
				Terminal.m_DomeRenderer.enabled = false;
				Terminal.m_IsleColliders.SetActive(value: false);
				Terminal.m_HawaiiRoot.SetActive(value: false);
				Terminal.m_HologramBunker.SetEnviroment(HologramEnvironment.Bunker);
			}
		}

		public class InSimulation : NewTerminalState<HologrammController>
		{
			private const float CURTAIN_APPEARING_SPEED = 0.5f;

			public override string Id => "InSimulation";

			public InSimulation(HologrammController terminal)
				: base(terminal)
			{
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				Terminal.StartCoroutine(SimulationAppearingAnimation());
			}

			/// <summary>
			/// The settled look has the curtain clear, bunker renderers off and island plus
			/// colliders on, matching where SimulationAppearingAnimation ends.
			/// </summary>
			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.SetCurtainTransparency(0f);
				Terminal.SwitchRenderers(Terminal.TrueBunkerRenderers, enable: false);
				Terminal.m_IsleColliders.SetActive(value: true);
				Terminal.m_HawaiiRoot.SetActive(value: true);
				Terminal.m_HologramBunker.SetEnviroment(HologramEnvironment.Hawaii);
			}

			/// <summary>
			/// Fires whenever InSimulation is left; within this class, CmdDeactivateSimulation is
			/// the call that moves out of it.
			/// </summary>
			public override void AuthExitState()
			{
				base.AuthExitState();
				Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S16HawaiiEnd"));
			}

			/// <summary>
			/// Fades the curtain in at 0.5 alpha per second, about 2 seconds, swaps bunker for
			/// island while it is opaque, waits 0.5 seconds, then fades it out at 2 per second,
			/// about 0.5 seconds, so the swap itself stays hidden.
			/// </summary>
			private IEnumerator SimulationAppearingAnimation()
			{
				float targetCurtainAlpha = 0f;
				while (targetCurtainAlpha < 1f)
				{
					targetCurtainAlpha += 0.5f * Time.deltaTime;
					Terminal.SetCurtainTransparency(targetCurtainAlpha);
					yield return null;
				}
				Terminal.SwitchRenderers(Terminal.TrueBunkerRenderers, enable: false);
				Terminal.m_HawaiiRoot.SetActive(value: true);
				Terminal.m_IsleColliders.SetActive(value: true);
				Terminal.m_HologramBunker.SetEnviroment(HologramEnvironment.Hawaii);
				yield return new WaitForSeconds(0.5f);
				// Reset to exactly 1 because the fade-in loop may stop above 1 after its last
				// step.
				targetCurtainAlpha = 1f;
				while (targetCurtainAlpha > 0f)
				{
					targetCurtainAlpha -= 2f * Time.deltaTime;
					Terminal.SetCurtainTransparency(targetCurtainAlpha);
					yield return null;
				}
			}
		}

		public class Deactivated : NewTerminalState<HologrammController>
		{
			private const float CURTAIN_APPEARING_SPEED = 0.5f;

			public override string Id => "Deactivated";

			public Deactivated(HologrammController terminal)
				: base(terminal)
			{
			}

			/// <summary>
			/// Authority-side effects of deactivation: each listed light is activated, the
			/// deactivation sound plays and the starting ceiling unfades.
			/// </summary>
			public override void AuthEnterState()
			{
				base.AuthEnterState();
				foreach (WendigoBasementLight light in Terminal.m_Lights)
				{
					light.CmdActivate();
				}
				Terminal.Sound.CmdPlay(Terminal.m_DeactivationSoundId, 20f);
				Terminal.m_StartingCeilingTerminal.CmdUnfade();
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				Terminal.StartCoroutine(SimulationDeactivatingAnimation());
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.SetCurtainTransparency(0f);
				Terminal.SwitchRenderers(Terminal.TrueBunkerRenderers, enable: true);
				Terminal.m_HawaiiRoot.SetActive(value: false);
				Terminal.m_IsleColliders.SetActive(value: false);
				Terminal.m_HologramBunker.SetEnviroment(HologramEnvironment.Bunker);
			}

			/// <summary>
			/// Flickers between the scenes: six quick cycles, each showing the bunker for up to 0.1
			/// seconds and the island for up to 0.15, so at most 1.5 seconds; then a 0.8-second
			/// pause on the island; then two more cycles. It ends on the bunker with the island
			/// root and colliders off, the same look UpdateVisualState sets.
			/// </summary>
			private IEnumerator SimulationDeactivatingAnimation()
			{
				for (int i = 0; i < 6; i++)
				{
					// Island renderers are toggled rather than the root, so the island's colliders
					// stay on until the flicker ends.
					Terminal.SwitchRenderers(Terminal.HawaiiRenderers, enable: false);
					Terminal.SwitchRenderers(Terminal.TrueBunkerRenderers, enable: true);
					yield return new WaitForSeconds(Random.value * 0.1f);
					Terminal.SwitchRenderers(Terminal.TrueBunkerRenderers, enable: false);
					Terminal.SwitchRenderers(Terminal.HawaiiRenderers, enable: true);
					yield return new WaitForSeconds(Random.value * 0.15f);
				}
				yield return new WaitForSeconds(0.8f);
				for (int i = 0; i < 2; i++)
				{
					Terminal.SwitchRenderers(Terminal.HawaiiRenderers, enable: false);
					Terminal.SwitchRenderers(Terminal.TrueBunkerRenderers, enable: true);
					yield return new WaitForSeconds(Random.value * 0.1f);
					Terminal.SwitchRenderers(Terminal.TrueBunkerRenderers, enable: false);
					Terminal.SwitchRenderers(Terminal.HawaiiRenderers, enable: true);
					yield return new WaitForSeconds(Random.value * 0.15f);
				}
				Terminal.SwitchRenderers(Terminal.TrueBunkerRenderers, enable: true);
				Terminal.m_HawaiiRoot.SetActive(value: false);
				Terminal.m_IsleColliders.SetActive(value: false);
				Terminal.m_HologramBunker.SetEnviroment(HologramEnvironment.Bunker);
			}
		}
	}
}
