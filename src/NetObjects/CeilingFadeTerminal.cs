/*
 * Runs a two-state networked terminal that fades the renderer's material in and out through its
 * alpha channel. The Opaque and Transparent nested states are registered under their ids, and
 * CmdFade or CmdUnfade request a switch only from the opposite state. Entering a state animates
 * alpha frame by frame in a coroutine on the terminal, while UpdateVisualState snaps alpha
 * straight to the end value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KeyValueStorage;

namespace NetObjects
{
    [RequireComponent(typeof(Renderer))]
    public class CeilingFadeTerminal : NewTerminal
    {
        /// <summary>
        /// Alpha units per second, so a full sweep between 0 and 1 takes about 1 / 1.3 ≈ 0.77 s
        /// whatever the frame rate.
        /// </summary>
        private const float FADE_SPEED = 1.3f;

        private Renderer m_Renderer;
        private Material m_Material;

        /// <summary>
        /// Lazily cached; the null test also covers a destroyed component, because Unity objects
        /// compare equal to null once destroyed.
        /// </summary>
        private Renderer Renderer => m_Renderer != null ? m_Renderer : m_Renderer = GetComponent<Renderer>();
        /// <summary>
        /// Fetched on first use through Renderer, so it depends on the required Renderer on the
        /// same object.
        /// </summary>
        private Material Material => m_Material != null ? m_Material : m_Material = Renderer.material;

        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var opaqueState = new Opaque(this);
                var transparentState = new Transparent(this);

                return new Dictionary<string, INewTerminalState>
                {
                    {opaqueState.Id, opaqueState},
                    {transparentState.Id, transparentState},
                };
            }
        }

        private INewTerminalState OpaqueState => GetStateById(Opaque.STATE_ID);

        private INewTerminalState TransparentState => GetStateById(Transparent.STATE_ID);
        
        /// <summary>
        /// Acts only from Opaque; in any other state the call is ignored, so repeated calls don't
        /// restart the fade.
        /// </summary>
        public void CmdUnfade()
        {
            if(State.IsEqual(OpaqueState)) CmdSetState(TransparentState);
        }

        public void CmdFade()
        {
            if (State.IsEqual(TransparentState)) CmdSetState(OpaqueState);
        }

        /// <summary>
        /// Clamped so the animation loops can overshoot on their last frame without pushing alpha
        /// outside 0..1.
        /// </summary>
        private void SetAlpha(float alpha)
        {
            var color = Material.color;
            color.a = Mathf.Clamp01(alpha);
            Material.color = color;
        }


        public class Opaque : NewTerminalState<CeilingFadeTerminal>
        {
            public const string STATE_ID = "Opaque";
            public override string Id => STATE_ID;


            public Opaque(CeilingFadeTerminal terminal) : base(terminal)
            {
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.StartCoroutine(FadeAnimation());
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.SetAlpha(1);
            }

            /// <summary>
            /// Counts up by FADE_SPEED * deltaTime each frame; at 60 fps that is about 0.022 per
            /// frame, roughly 47 frames to reach 1, with the final overshoot clamped by SetAlpha.
            /// </summary>
            private IEnumerator FadeAnimation()
            {
                float targetAplha = 0;

                while (targetAplha < 1)
                {
                    targetAplha += FADE_SPEED * Time.deltaTime;
                    Terminal.SetAlpha(targetAplha);
                    yield return null;
                }
            }
        }

        public class Transparent : NewTerminalState<CeilingFadeTerminal>
        {
            public const string STATE_ID = "Transparent";
            public override string Id => STATE_ID;

            public Transparent(CeilingFadeTerminal terminal) : base(terminal)
            {
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.StartCoroutine(UnfadeAnimation());
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.SetAlpha(0);
            }

            private IEnumerator UnfadeAnimation()
            {
                float targetAplha = 1;

                while (targetAplha > 0)
                {
                    targetAplha -= FADE_SPEED * Time.deltaTime;
                    Terminal.SetAlpha(targetAplha);
                    yield return null;
                }
            }
        }
    }
}
