/*
 * A lamp terminal toggled between Active and NonActive on each perform. The visuals swap the first
 * material's emission colour between its authored value and black, switch the light and play a
 * click.
 */
using KeyValueStorage;
using UnityEngine;

namespace Hub
{
	public class HubTorchere : Terminal
	{
		[SerializeField]
		private Light light;

		private Renderer m_Rend;

		private Color m_EmColor;

		protected override void Start()
		{
			base.Start();
			m_Rend = GetComponent<Renderer>();
			light.enabled = false;
			// The authored emission colour is cached before it is blacked out so
			// VisualPerformActive can restore it. Start must run before any visual perform.
			m_EmColor = m_Rend.materials[0].GetColor("_EmissionColor");
			m_Rend.materials[0].SetColor("_EmissionColor", Color.black);
		}

		public override void AuthPerform(UID sender)
		{
			TerminalState state = base.State;
			// Any other state leaves the lamp unchanged.
			if (state != TerminalState.NonActive)
			{
				if (state == TerminalState.Active)
				{
					AuthSetState(TerminalState.NonActive);
					base.AuthPerform(sender);
				}
			}
			else
			{
				AuthSetState(TerminalState.Active);
				base.AuthPerform(sender);
			}
		}

		protected override void VisualPerformActive(UID sender)
		{
			base.VisualPerformActive(sender);
			m_Rend.materials[0].SetColor("_EmissionColor", m_EmColor);
			light.enabled = true;
			Sound.CmdPlay("TorchereClick", 5f, true);
		}

		protected override void VisualPerformNonActive(UID sender)
		{
			base.VisualPerformNonActive(sender);
			m_Rend.materials[0].SetColor("_EmissionColor", Color.black);
			light.enabled = false;
			Sound.CmdPlay("TorchereClick", 5f, true);
		}
	}
}
