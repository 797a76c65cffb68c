/*
 * Drives a radiation shut-off lever. An Error perform on the authority switches to Active and
 * performs again. Active activates the teleport terminal, raises S11RadiationCleaned and sets
 * NonActive. The visual Active path plays steam, sounds and the lever animation and hides the
 * radiation. PostDeserialize also hides the radiation whenever received state is already
 * NonActive.
 */
using NetObjects;
using UnityEngine;

namespace SideQuest11
{
    public class RadoffTerminal : Terminal
    {
        #region Members

        [Header("this")]
        [SerializeField]
        private GameObject soundSource;
        [SerializeField]
        private Animator lever;
        [SerializeField]
        private GameObject effect;
        [SerializeField]
        private ParticleSystem rad;
        [SerializeField]
        private ParticleSystem steam;
        [SerializeField]
        private DoorTeleportTerminal teleportTerminal;
        #endregion
        #region Base class overrides

        protected override void PostDeserialize()
        {
            base.PostDeserialize();

            // Covers peers that receive the finished state without having run the Active visuals.
            // Clearing playOnAwake keeps the particles from starting again when the object wakes.
            if (State == TerminalState.NonActive)
            {
                effect.SetActive(false);
                var s = rad.main;
                s.playOnAwake = false;
                rad.Stop();
            }
        }

        protected override void AuthPerformError(KeyValueStorage.UID sender)
        {
            base.AuthPerformError(sender);

            // Error serves only as an entry point here: it forwards straight into the Active
            // handling.
            AuthSetState(TerminalState.Active);
            AuthPerform();
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            teleportTerminal.CmdActivate();
            QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, "S11RadiationCleaned");
            // The state changes without AuthPerform, so no NonActive perform follows.
            AuthSetState(TerminalState.NonActive);
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);

            Sound.LocalPlay(soundSource, "Steam", 25f);
            // Passing true also plays the child particle systems.
            steam.Play(true);
            lever.SetTrigger("Action");
            effect.SetActive(false);
            rad.Stop();
            Sound.CmdPlay("TerminalLever", 10);

            LoopBubbles(new[] { "Dialog:S11TheDoor:RadiationOff" });
        }

        #endregion
    }
}
