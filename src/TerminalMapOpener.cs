/*
 * Radio-tower terminal that consumes a Generator quest item to power up. It reveals the map around
 * itself, raises quest events, and starts the generator, lights, street lamps and linked
 * behaviours. The terminal always starts NonActive. A use without the generator bounces through
 * Error back to NonActive and shows a hint. m_Flag makes the power-up visuals run only once,
 * whether they come from the perform RPC or from loading data that is already Active.
 */
using System.Collections;
using UnityEngine;
using Transport;

public class TerminalMapOpener : Terminal
{
    [Header("This Terminal")]
    [SerializeField]
    UsableBehaviour[] m_Behaviours;
    [SerializeField]
    Light[] m_RadiotowerLights;
    [SerializeField]
    GameObject m_GeneratorSlot;
    [SerializeField]
    StreetLamp[] m_StreetLamps;
    [SerializeField]
    bool m_IsMainQuest;

    static readonly string[] m_WithoutGeneratorStringID = {"Terminal:RequiresGenerator"};

    static readonly string[] m_WithGeneratorStringID = { "Terminal:GeneratorWorking" };

    const int m_RadiusToOpen = 3;

    bool m_Flag;

    /// <summary>
    /// Overrides the inspector's initial state: this terminal always starts NonActive.
    /// </summary>
    public override void CreateInitialData()
    {
        base.CreateInitialData();
        AuthSetState(TerminalState.NonActive);
    }

    /// <summary>
    /// The tower lights start off and the generator slot hidden; LightOn and the power-up path turn
    /// them on.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (m_RadiotowerLights != null)
            foreach (var item in m_RadiotowerLights)
            {
                if (item != null)
                    item.enabled = false;
            }

        m_GeneratorSlot.SetActive(false);
    }

    /// <summary>
    /// Restores the powered look when the data arrives already Active. Unlike VisualPerformActive,
    /// this path does not perform m_Behaviours.
    /// </summary>
    protected override void PostDeserialize()
    {
        base.PostDeserialize();

        if (State == TerminalState.Active && !m_Flag)
        {
            m_Flag = true;

            m_GeneratorSlot.SetActive(true);
            StartCoroutine(MiniGeneratorStart());
            Sound.CmdPlay("RadiostationNotify", 20f);
            foreach (var item in m_RadiotowerLights)
            {
                if (item != null)
                    StartCoroutine(LightOn(item, item.intensity));
            }

            foreach (var item in m_StreetLamps)
            {
                if (item != null)
                    item.LightOn(true);
            }
        }
    }

    /// <summary>
    /// The generator is consumed first. On success the terminal reveals the map in radius 3 around
    /// itself, fires the quest events, and then goes Active and performs again. Without it the
    /// terminal goes to Error and performs again; AuthPerformError puts it back to NonActive.
    /// </summary>
    protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformNonActive(sender);

        if (TerminalUtility.ConsumeGenerator())
        {
            Player player = Locator.ObjectCreator.Get<Player>(sender);
            MainAnalytic.RadiostationActivated(player);
            player.SendCommand<CustomTextNotifyCmd>(new CustomTextNotifyCmd { Type = BrandNewUI.CustomTextNotificationType.MapUpdated });
            Locator.ObjectCreator.MapController.OpenPosition(KeyValueStorage.UID.Invalid, transform.position, m_RadiusToOpen);
            if (m_IsMainQuest)
            {
                Locator.QuestSystem.NotifyEvent(new QuestEvent.Use("UseMainQuestGenerator"));
            }

            Locator.QuestSystem.NotifyEvent(new QuestEvent.Use("UseGenerator"));
            
            StringExtention.ToChat(StringExtention.T("Interface:RadiostationActivation"));
            
            // Set before the nested perform and cleared again by AuthPerformActive.
            Data.WithItem = true;
            SetDirty();
            AuthSetState(TerminalState.Active);
            AuthPerform();
        }
        else
        {
            AuthSetState(TerminalState.Error);
            AuthPerform();
        }
    }

    protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformNonActive(sender);
    }

    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);
        Data.WithItem = false;
        SetDirty();
    }

    /// <summary>
    /// The first Active visual powers everything up. Any later Active use only shows the "generator
    /// working" bubble.
    /// </summary>
    protected override void VisualPerformActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformActive(sender);
        if (!m_Flag)
        {
            m_Flag = true;
            m_GeneratorSlot.SetActive(true);
            StartCoroutine(MiniGeneratorStart());
            Sound.CmdPlay("RadiostationNotify", 20f);

            foreach (var item in m_RadiotowerLights)
            {
                if (item != null)
                    StartCoroutine(LightOn(item, item.intensity));
            }

            foreach (var item in m_Behaviours)
            {
                if (item != null)
                    item.Perform(sender);
            }

            foreach (var item in m_StreetLamps)
            {
                if (item != null)
                    item.LightOn(true);
            }
        }
        else
        {
            LoopBubbles(m_WithGeneratorStringID);
        }
    }

    protected override void AuthPerformError(KeyValueStorage.UID sender)
    {
        base.AuthPerformError(sender);
        AuthSetState(TerminalState.NonActive);
    }

    protected override void VisualPerformError(KeyValueStorage.UID sender)
    {
        base.VisualPerformError(sender);
        LoopBubbles(m_WithoutGeneratorStringID);
    }

    /// <summary>
    /// Plays the start clip, waits 2 seconds, then loops the running clip.
    /// </summary>
    public IEnumerator MiniGeneratorStart()
    {
        Sound.CmdPlay("GeneratorOn", 25);
        yield return new WaitForSeconds(2);
        Sound.CmdLoop("GeneratorSmallWork", 25);
    }

    /// <summary>
    /// Ramps intensity up by 0.15 every 0.1 s. In each step the light drops to 0 for the middle
    /// 0.05 s on roughly half the draws (Random.Range(1, 100) returns 1–99, and 50–99 pass). For a
    /// target of 1.5 that is about ten flickering steps.
    /// </summary>
    IEnumerator LightOn(Light light, float intensity)
    {
        light.enabled = true;

        for (float i = 0; i <= intensity; i += 0.15f)
        {
            light.intensity = i;
            yield return new WaitForSeconds(0.05f);
            if (Random.Range(1, 100) >= 50)
            {
                light.intensity = 0;
            }
            yield return new WaitForSeconds(0.05f);
            light.intensity = i;
        }

        yield break;
    }
}
