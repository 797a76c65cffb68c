/*
 * Toggles a dark-matter effect between two named states. Enabled shows the particles, audio and
 * trigger collider, and Disabled stops and hides them. Both states apply their visuals on entering
 * and in UpdateVisualState, so the look always follows the current state.
 */
using System.Collections.Generic;

using UnityEngine;

public class DarkMatter : NewTerminal
{
    [SerializeField]
    private ParticleSystem _darkMatterParts;

    [SerializeField]
    private BoxCollider _effectTrigger;

    [SerializeField]
    private AudioSource _audio;

    /// <summary>
    /// A new dictionary is built on each read. Each key is the Id of a separate throwaway instance,
    /// so it equals the Id of the stored state.
    /// </summary>
    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator => new Dictionary<string, INewTerminalState>
	{
		{
			new Enabled(this).Id,
			new Enabled(this)
		},
		{
			new Disabled(this).Id,
			new Disabled(this)
		}
	};

    /// <summary>
    /// These lookup strings must equal the Id values declared in the state classes below.
    /// </summary>
    public INewTerminalState EnabledState => GetStateById("Enabled");

    public INewTerminalState DisabledState => GetStateById("Disabled");

    private void EnableVisuals(bool enable)
    {
        // If any of the three references is unassigned, nothing changes, so a partly set up object
        // keeps its current look.
        if (_darkMatterParts == null || _effectTrigger == null || _audio == null)
        {
            return;
        }

        _effectTrigger.enabled = enable;
        // Both the collider component and its GameObject are switched, so the trigger is fully off
        // when disabled.
        _effectTrigger.gameObject.SetActive(enable);
        if (enable)
        {
            _audio.PlayWithLog();
            _darkMatterParts.Play(withChildren: true);
        }
        else
        {
            _audio.Stop();
            _darkMatterParts.Stop();
        }
    }

    private class Enabled : NewTerminalState<DarkMatter>
    {
        public override string Id => "Enabled";

        public Enabled(DarkMatter terminal) : base(terminal)
        {
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            Terminal.EnableVisuals(enable: true);
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            Terminal.EnableVisuals(enable: true);
        }
    }

    private class Disabled : NewTerminalState<DarkMatter>
    {
        public override string Id => "Disabled";

        public Disabled(DarkMatter terminal) : base(terminal)
        {
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            Terminal.EnableVisuals(enable: false);
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            Terminal.EnableVisuals(enable: false);
        }
    }
}
