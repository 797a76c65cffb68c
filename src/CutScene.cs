/*
 * Runs the sentinel cut scene at the bridge and sets up the state that follows it. StartCutScene
 * shows one character object and, on the authority, moves the terminal to NonActive.
 * VisualPerformNonActive then hides the sentinel, its meshes, its particles and the fog, and on
 * the authority it starts ReadyBridge. The public parameterless methods between them keep no state
 * of their own. They only play or stop sounds, particles and the camera shake, so the order they
 * are called in sets the sequence. An instance that initializes with the terminal already
 * NonActive skips the show and goes straight to the finished state.
 */
using System.Collections;
using UnityEngine;
using NetObjects;
using Transport;

public class CutScene : Terminal
{
	[Header("this")]
	[SerializeField]
	public Collider wall;
	[SerializeField]
	private BridgeBuilder bridge;
	[Header("Characters")]
	[SerializeField]
	private GameObject william;
	[SerializeField]
	private GameObject anna;
	[SerializeField]
	private GameObject chang;
	[SerializeField]
	private GameObject vivian;
	[SerializeField]
	private GameObject cole;
	[SerializeField]
	private GameObject robin;
	[SerializeField]
	private GameObject oliver;
	[SerializeField]
	private GameObject jeffrey;
	[SerializeField]
	[Header("Sentinel")]
	private GameObject sentinel;
	[SerializeField]
	private Collider sentinelAttackCollider;
    [SerializeField]
    private GameObject sentinelScream;
	[SerializeField]
	private GameObject sentinelLeave1;
	[SerializeField]
	private GameObject sentinelLeave2;
	[SerializeField]
	private GameObject sentinelMove;
	[SerializeField]
	private GameObject bridgePunchSound;
	[SerializeField]
	private ParticleSystem boomParticles;
	[SerializeField]
	private SkinnedMeshRenderer[] mesh;
	[SerializeField]
	private ParticleSystem[] meshParts;
	[SerializeField]
	private ParticleSystem electricParts;
	[Header("Effects")]
	[SerializeField]
	private ParticleSystem fog;
	[SerializeField]
	private Animator fogAnim;
	[SerializeField]
	private ParticleSystem sentinelLeave;
	[SerializeField]
	private ParticleSystem firstPunchParticles;
	[SerializeField]
	private ParticleSystem secondPunchParticles;
    [SerializeField]
    private ParticleSystem thirdPunchParticles;
	[SerializeField]
	private ParticleSystem electicityTower;
	[SerializeField]
	private ParticleSystem electicityCable1;
	[SerializeField]
	private ParticleSystem electicityCable2;
	[SerializeField]
	private ParticleSystem electicityTransformator;
	[Header("Sounds")]
	[SerializeField]
	private GameObject firstPunchSound;
	[SerializeField]
	private GameObject secondPunchSound;
    [SerializeField]
    private GameObject thirdPunchSound;
    [SerializeField]
	private GameObject towerSound;
	[SerializeField]
	private GameObject transformatorSound;
    /// <summary>
    /// Networked animator cached in Start. The sentinel's Activate and Destroyed triggers go
    /// through it, while the late-join path uses the plain Animator.
    /// </summary>
    private NetAnimatorBehaviour m_Animator;

	protected override void OnEnabledAndInitialized(bool hasAuthority)
	{
		base.OnEnabledAndInitialized(hasAuthority);
		// The scene already finished before this instance was initialized, so the animator jumps
		// straight to the Destroyed state and the wall is enabled instead of replaying the
		// sequence.
		if (this.State == TerminalState.NonActive)
		{
            GetComponent<Animator>().Play("Destroyed");
			this.wall.enabled = true;
			if (hasAuthority)
			{
				// ReadyBridge is also started from VisualPerformNonActive. It only changes a
				// bridge that is still in its before-destruction state, so a second run does
				// nothing.
				base.StartCoroutine(this.ReadyBridge());
			}
			this.sentinel.gameObject.SetActive(false);
		}
	}
    
	public override void OnAuthority(bool hasAuthority)
	{
		base.OnAuthority(hasAuthority);
		// Acts only when this instance gains authority after the scene has finished and the
		// GoOverTheBridge task is still open. It then raises the SentinelLeft quest event, plays
		// the Sonar sound and broadcasts an EndOfPartOne window to the players, with an invalid
		// UID as owner.
		if (hasAuthority && this.State == TerminalState.NonActive && !Locator.QuestSystem.IsTaskCompleted("IRIS816Flight", "GoOverTheBridge"))
		{
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("SentinelLeft"));
            BackgroundSound.instance.PlaySound("Sonar", 0f);
            Transport.OpenWindowCmd cmd = new Transport.OpenWindowCmd
            {
                WindowType = BrandNewUI.WindowType.EndOfPartOne,
                WindowOwner = KeyValueStorage.UID.Invalid
            };
            Locator.ObjectCreator.DirectorReplica.BroadcastPlayerCmd<Transport.OpenWindowCmd>(cmd);
        }
	}
	protected override void Start()
	{
		base.Start();
		// Hides every actor of the scene at startup: the attack collider, all eight character
		// objects, the sentinel's skinned meshes and their particle systems. ShowSentinel reverses
		// the mesh and particle part.
		this.sentinelAttackCollider.enabled = false;
		this.m_Animator = GetComponent<NetAnimatorBehaviour>();
		this.william.SetActive(false);
		this.anna.SetActive(false);
		this.chang.SetActive(false);
		this.vivian.SetActive(false);
		this.cole.SetActive(false);
		this.robin.SetActive(false);
		this.oliver.SetActive(false);
		this.jeffrey.SetActive(false);
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in this.mesh)
		{
			skinnedMeshRenderer.enabled = false;
		}
		foreach (ParticleSystem particleSystem in this.meshParts)
		{
			particleSystem.Stop();
		}
		// Clears the wall only while the scene has not finished, so it never undoes the wall that
		// OnEnabledAndInitialized enables for a NonActive terminal.
		if (this.State != TerminalState.NonActive)
		{
			this.wall.enabled = false;
		}
	}

	/// <summary>
	/// The player string must match one of the eight case labels exactly. CutSceneTrigger builds it
	/// from the character enum's name. An unmatched name shows no character and leaves the terminal
	/// state unchanged, but by then the music has stopped and background sound stays blocked.
	/// </summary>
	public void StartCutScene(string player)
	{
		BackgroundMusic.Instance.StopMusic(false);
		BackgroundSound.instance.Block = true;
        BackgroundSound.instance.PlaySound("Boom", 0f);
        string text = player;
        switch(text)
        {
        case "William":
            this.PlayerSuicide(this.william);
            break;
        case "Anna":
            this.PlayerSuicide(this.anna);
            break;
        case "Chang":
            this.PlayerSuicide(this.chang);
            break;
        case "Vivian":
            this.PlayerSuicide(this.vivian);
            break;
        case "Cole":
            this.PlayerSuicide(this.cole);
            break;
        case "Robin":
            this.PlayerSuicide(this.robin);
            break;
        case "Oliver":
            this.PlayerSuicide(this.oliver);
            break;
        case "Jeffrey":
            this.PlayerSuicide(this.jeffrey);
            break;
        }
	}

	private void PlayerSuicide(GameObject player)
	{
		// Shows the chosen character and fires its Activate trigger. Only the authority then sets
		// the NonActive state, which VisualPerformNonActive handles.
		player.SetActive(true);
		player.GetComponent<Animator>().SetTrigger("Activate");
		if (this.HasAuthority)
		{
			this.AuthSetState(TerminalState.NonActive);
		}
	}

	public void StartSentinelActions()
	{
        m_Animator.SetTrigger("Activate");
	}

	protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
	{
		base.VisualPerformNonActive(sender);
        // Activate is reset first, so a trigger still pending from StartSentinelActions cannot
        // fire after the switch to Destroyed.
        m_Animator.ResetTrigger("Activate");
        m_Animator.SetTrigger("Destroyed");
		if (this.HasAuthority)
		{
			base.StartCoroutine(this.ReadyBridge());
		}
		// Turns off everything ShowSentinel turned on, then stops the leave particles and hides
		// the fog left by the sequence.
		this.sentinel.SetActive(false);
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in this.mesh)
        {
            skinnedMeshRenderer.enabled = false;
        }
        foreach (ParticleSystem particleSystem in this.meshParts)
        {
            particleSystem.Stop(true);
        }
        sentinelLeave.Stop(true);
        fog.gameObject.SetActive(false);
    }
    public void ShowSentinel ()
    {
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in this.mesh)
        {
            skinnedMeshRenderer.enabled = true;
        }
        foreach (ParticleSystem particleSystem in this.meshParts)
        {
            particleSystem.Play();
        }
    }
    public void SentinelAwake ()
    {
        Sound.LocalPlay(this.sentinel, "SentinelAwake", 35f);
        BackgroundMusic.Instance.PlayEndingMusic("CutSceneMusic");
    }
    public void SentinelStart()
    {
        fogAnim.SetTrigger("FogMove");
        Sound.LocalPlay(this.sentinelMove, "SentinelMove", 35f);
    }
    public void FirstPunch()
    {
        Sound.LocalPlay(this.firstPunchSound, "FirstPunch", 35f);
        firstPunchParticles.Play(true);
    }
    public void SecondPunch()
    {
        Sound.LocalPlay(this.secondPunchSound, "SecondPunch", 35f);
        secondPunchParticles.Play(true);
    }
    public void ThirdPunch()
    {
        Sound.LocalPlay(this.thirdPunchSound, "ThirdPunch", 35f);
        thirdPunchParticles.Play(true);
    }
    public void SentinelStartPunch()
    {
        Sound.LocalPlay(this.sentinel, "SentinelPunch", 35f);
    }
    public void TowerElectricity()
    {
        electicityCable1.Play(true);
        electicityCable2.Play(true);
        electicityTower.Play(true);
        electicityTransformator.Play(true);
    }
    public void DestroyBridge()
    {
        // Main impact step. It shakes the camera, keeps the sentinel's attack collider on for half
        // a second through SentinelDamage and re-enables the wall.
        BrandNewUI.CameraMovement.instance.gameObject.GetComponent<CameraShake>().Enable(1f, 2f);
        Sound.LocalPlay(this.bridgePunchSound, "SentinelBoom", 35f);
        boomParticles.Play();
        Sound.LocalPlay(this.towerSound, "TowerFall", 45f);
        StartCoroutine(SentinelDamage());
        wall.enabled = true;
        // These ElectricPattern loops on the tower, the second cable and the transformer are
        // exactly the three that TowerFallOnBridge stops. The first cable gets no loop.
        Sound.LocalLoop(this.electicityTower.gameObject, "ElectricPattern", 35f);
        Sound.LocalLoop(this.electicityCable2.gameObject, "ElectricPattern", 35f);
        Sound.LocalLoop(this.electicityTransformator.gameObject, "ElectricPattern", 35f);
    }
    public void SentinelScream()
    {
        Sound.LocalPlay(sentinelScream, "SentinelScream", 35f);
    }
    public void TowerFallOnSentinel()
    {
        electricParts.Play(true);
        Sound.LocalPlay(this.towerSound, "TowerFallOnSentinel", 45f);
        sentinelLeave.Play(true);
        Sound.LocalPlay(this.sentinelLeave.gameObject, "SentinelBoomAppearance", 35f);
        Sound.LocalPlay(this.electricParts.gameObject, "ElectricDischarge", 35f);
    }
    public void TowerPushing()
    {
        Sound.LocalPlay(this.towerSound, "TowerPushing", 45f);
        Sound.LocalPlay(this.sentinel, "TowerPushingSentinel", 35f);
    }
    public void TowerFallOnBridge()
    {
        Sound.LocalPlay(this.towerSound, "TowerFallOnBridge", 45f);
        // Stops all four electricity particle systems and the discharge parts, along with the
        // three looping sounds DestroyBridge started.
        electicityCable1.Stop(true);
        electicityCable2.Stop(true);
        electicityTower.Stop(true);
        electicityTransformator.Stop(true);
        electricParts.Stop(true);
        Sound.LocalStop(this.electicityTower.gameObject);
        Sound.LocalStop(this.electicityCable2.gameObject);
        Sound.LocalStop(this.electicityTransformator.gameObject);
    }
    public void SentinelLeave()
    {
        Sound.LocalPlay(this.sentinelLeave1, "SentinelLeave1", 35f);
        Sound.LocalPlay(this.sentinelLeave2, "SentinelLeave2", 35f);
    }
    public void HideSentinel()
    {
        // Only the authority may perform the terminal; on other instances this call does nothing.
        if (this.HasAuthority)
        {
            this.AuthPerform();
        }
    }

    private IEnumerator SentinelDamage()
    {
        // Keeps the attack collider enabled for 0.5 seconds of scaled game time, then disables it
        // again.
        sentinelAttackCollider.enabled = true;
        yield return new WaitForSeconds(0.5f);
        sentinelAttackCollider.enabled = false;
    }
    private IEnumerator ReadyBridge()
    {
        // Polls once per frame until the bridge reports Initialized. Then only a bridge in
        // BeforeBridgeDestructionState is moved to ReadyToBuildState; any other state is left
        // alone.
        yield return new WaitUntil(() =>
        {
            return bridge.Initialized;
        });
        if (bridge.State == bridge.BeforeBridgeDestructionState)
        {
            bridge.CmdSetState(bridge.ReadyToBuildState);
        }
    }

}
