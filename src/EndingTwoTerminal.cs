/*
 * A terminal that, when activated on the authority, sends every listed player a command, then
 * leaves itself in an error state with its popup disabled. StartGarbage stores a player and runs
 * lightsUp, which opens the door and freezes the player facing the distortion effect. After
 * lightBegin seconds it raises the camera, pulses the tower lights and starts blurring the screen.
 * blurChanger ends the game once its blur ramp finishes.
 */
using System.Collections;
using BrandNewUI;
using Colorful;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using NewNetMsg;

class EndingTwoTerminal : Terminal
{
    [SerializeField]
    private Animator doorAnimator;
    [SerializeField]
    private ParticleSystem Distorion;
    [SerializeField]
    private ParticleSystem Smoke;

    [SerializeField]
    private Collider walkCollider;

    [SerializeField]
    private Light[] towerLights;
    
    [SerializeField]
    private Transform cameraHolder;

    [SerializeField]
    private Light violetLight;

    [SerializeField]
    private GaussianBlur blur;

    [SerializeField]
    private float lightBegin = 8f;
    [SerializeField]
    private float pickTwo = 0.4f;
    [SerializeField]
    private float pickMltplr = 10f;
    private float moveTime = 8f;
    private float moveMltplr = 60f;
    public float blurTime = 5f;

    private Player m_Player;

    protected override void Start()
    {
        base.Start();
        // The walk collider stays off until lightsUp switches it on.
        this.walkCollider.enabled = false;
    }

    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);
        // One command per player, addressed to that player and carrying this terminal's UID.
        foreach (var i in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
            this.SendCommand(new El_Kostil_Ending_two_Rpc_Garbage_Rewёrk
            {
                EndngTerminalUID = UID,
                Receiver = (uint)i.PlayerUID
            });

        AuthSetState(TerminalState.Error);
        AuthPerform();
        Data.DisablePopup = true;
        SetDirty();
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
    }

    public void StartGarbage(Player pl)
    {
        m_Player = pl;
        StartCoroutine(lightsUp());
    }

   
    IEnumerator lightsUp()
    {
        this.Broadcast(new AchievCounterUpdatedCmd()
        {
            AchievType = AchievementType.ENDING2
        });

        BackgroundMusic.Instance.PlayEndingMusic("Ending");

        this.walkCollider.enabled = true;
        this.doorAnimator.SetTrigger("Open");
        this.violetLight.intensity = 4.31f;
        Distorion.Play();
        Smoke.Play();
        yield return new WaitForSeconds(0.6f);
        cameraHolder.gameObject.SetActive(true);
        m_Player.Control.AuthEndingTwoEye();
        m_Player.Control.AuthSetCanMove(MoveBlocker.Ending, false);
        m_Player.Control.AuthSetBlockRotation(true);

        StartCoroutine(standing());
        CameraMovement.instance.transform.position = this.transform.position;

        yield return new WaitForSeconds(lightBegin);

        StartCoroutine(cameraMove());
        cameraHolder.GetComponent<Animator>().SetTrigger("Go");

        StartCoroutine(blurChanger());

        foreach (var light in towerLights)
            light.enabled = true;

        float t = 0;
        int pickCount = 0;
        // Each pulse lasts pickTwo seconds: the first half raises every tower light by pickMltplr
        // per second and the second half lowers it at the same rate. With the defaults, 0.2 s at
        // 10 per second gives about +2 and then -2, so intensity returns near its start every 0.4
        // s.
        while (enabled)
        {
            pickCount++;
            t = 0;
            while (t < pickTwo)
            {
                t += Time.deltaTime;

                if (t < pickTwo / 2)
                    foreach (var light in towerLights)
                        light.intensity += Time.deltaTime * pickMltplr;
                else
                    foreach (var light in towerLights)
                        light.intensity -= Time.deltaTime * pickMltplr;

                yield return null;
            }
            yield return null;
        }
    }
 

    IEnumerator standing()
    {
        // The target uses the player's own height, so LookAt only turns the player about the
        // vertical axis; the target is fixed when the coroutine starts.
        Vector3 lookAt = new Vector3(Distorion.transform.position.x,
            m_Player.transform.position.y, Distorion.transform.position.z);
        while (enabled && this.m_Player)
        {
            this.m_Player.transform.LookAt(lookAt);
            yield return null;
        }
    }

    /// <summary>
    /// For moveTime seconds, each frame moves the holder 1/moveMltplr units along its local up
    /// axis. It also eases the holder toward 20 units above its start, covering Time.deltaTime/10
    /// of the remaining gap.
    /// </summary>
    IEnumerator cameraMove()
    {
        float t = 0;
        Vector3 tmp = cameraHolder.position;

        while (t < moveTime)
        {
            t += Time.deltaTime;
            cameraHolder.Translate(Vector3.up / moveMltplr);
            cameraHolder.position = Vector3.Lerp(cameraHolder.position, tmp + Vector3.up * 20, Time.deltaTime / 10);
            yield return null;
        }

        StartCoroutine(blurChanger());
    }

    /// <summary>
    /// After an 8 s wait, this adds about 1 to Amount and about 16 to Downscaling over blurTime
    /// seconds, with no clamping, and then ends the game locally.
    /// </summary>
    IEnumerator blurChanger()
    {
        yield return new WaitForSeconds(8.0f);

        float t = 0;
        while (t < blurTime)
        {
            t += Time.deltaTime;
            blur.Amount += Time.deltaTime / blurTime;
            blur.Downscaling += Time.deltaTime * (16 / blurTime);
            yield return null;
        }


        Locator.ObjectCreator.FinalLaboratorySystem.TriggerEndGameLocal();
    }
}
