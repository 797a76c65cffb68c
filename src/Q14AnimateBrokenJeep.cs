/*
 * A two-state terminal for the broken jeep: while it is in BeforeBoom, a player entering the
 * trigger on the authority moves it to AfterBoom. Entering AfterBoom visually fires all three
 * animators and shows the blast. A state update instead snaps the animators to the end of their
 * clip without the blast.
 */
using System.Collections.Generic;
using UnityEngine;

public class Q14AnimateBrokenJeep : NewTerminal
{
    #region Состояния и их свойства

    /// <summary>
    /// The strings passed to GetStateById must match the Id of each state class, or the lookup
    /// fails.
    /// </summary>
    public INewTerminalState BeforeBoomState { get { return GetStateById("BeforeBoom"); } }
    public INewTerminalState AfterBoomState { get { return GetStateById("AfterBoom"); } }

    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
    {
        get
        {
            var beforeBoom = new BeforeBoom(this);
            var afterBoom = new AfterBoom(this);

            return new Dictionary<string, INewTerminalState>
            {
                { beforeBoom.Id, beforeBoom },
                { afterBoom.Id, afterBoom }
            };
        }
    }

    #endregion

    public Animator polki;
    public Animator dveri;
    public Animator brokenJeep;

    public ParticleSystem blast;

    private void OnTriggerEnter(Collider other)
    {
        // Only the authority acts, and only once, while still in BeforeBoom; colliders tagged
        // DetectionPlayer are ignored, and so are colliders without a Player component.
        if (!HasAuthority || !State.IsEqual(BeforeBoomState) || other.CompareTag("DetectionPlayer"))
            return;

        Player player = other.GetComponent<Player>();
        if (player == null)
            return;

        AuthSetState(AfterBoomState);
    }

    private void MakeBoom()
    {
        polki.SetTrigger("Start");
        dveri.SetTrigger("Start");
        brokenJeep.SetTrigger("Start");

        blast.gameObject.SetActive(true);
    }

    private void Take001()
    {
        // Playing layer 0 at normalized time 1 jumps to the last frame of "Take 001", so the
        // wrecked pose appears without replaying the animation.
        polki.Play("Take 001", 0, 1f);
        dveri.Play("Take 001", 0, 1f);
        brokenJeep.Play("Take 001", 0, 1f);
    }

    #region Состояния

    private class BeforeBoom : NewTerminalState<Q14AnimateBrokenJeep>
    {
        public BeforeBoom(Q14AnimateBrokenJeep terminal)
            : base(terminal)
        { }

        public override string Id { get { return "BeforeBoom"; } }
    }

    private class AfterBoom : NewTerminalState<Q14AnimateBrokenJeep>
    {
        public AfterBoom(Q14AnimateBrokenJeep terminal)
            : base(terminal)
        { }

        public override string Id { get { return "AfterBoom"; } }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            Terminal.MakeBoom();
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            Terminal.Take001();
        }
    }

    #endregion
}
