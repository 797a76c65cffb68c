/*
 * Shows a one-time sequence of popups and subtitles when a player enters the trigger while the hub
 * counter is active and alive. Entering sends a command. Its handler sets the synced
 * AlreadyHaveBeenShowed flag and broadcasts an RPC only the first time, so later entries or
 * duplicate commands show nothing more. Each peer that receives the RPC runs a coroutine that
 * steps through m_Subtitles, one entry every m_LifeTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using Hub;
using NetObjects;
using Transport;
using UnityEngine;

public class FetchQuestBubblesTrigger : NetBehaviour<FetchQuestBubblesTriggerData>
{
    [SerializeField]
    private float m_LifeTime = 3f;

    [SerializeField]
    private HubMainGeneratorTerminal m_MainGenerator;

    [Header("Subtitles")]
    [SerializeField]
    private SubtitlesArea m_SubtitlesArea;

    [SerializeField]
    private string[] m_Subtitles;

    [SerializeField]
    private string m_TerminalNameKey;

    private BrandNewUI.TerminalHintCreator m_HintCreator;

    /// <summary>
    /// Looked up on first use and cached after that.
    /// </summary>
    private BrandNewUI.TerminalHintCreator HintCreator
    {
        get
        {
            if (m_HintCreator == null)
            {
                m_HintCreator = GetComponent<BrandNewUI.TerminalHintCreator>();
            }
            return m_HintCreator;
        }
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterCommandHandler<ShowFetchQuestBubblesCmd>(ShowBubblesCmdHandler);
        Identity.RegisterRPCHandler<ShowFetchQuestBubblesRpc>(ShowBubblesRpcHandler);
    }

    private IEnumerator LoopBubblesCoroutine(string[] p_IDs)
    {
        for (int i = 0; i < p_IDs.Length; i++)
        {
            string text = p_IDs[i];
            // The popup shows text.T() upper-cased, while the subtitle command carries the raw
            // entry together with m_TerminalNameKey.
            HintCreator.ShowPopup(text.T().ToUpper(), m_LifeTime);
            if (m_SubtitlesArea != null && m_SubtitlesArea.LocalPlayer != null)
            {
                m_SubtitlesArea.LocalPlayer.SendCommand(new ShowSubtitlesCmd
                {
                    Name = m_TerminalNameKey,
                    Text = text,
                    Time = m_LifeTime
                });
            }
            // Waiting one lifetime per entry keeps popups from overlapping. With 3 entries and the
            // default 3 s, the sequence lasts about 9 s.
            yield return new WaitForSeconds(m_LifeTime);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if ((bool)other.GetComponent<Player>() && !Data.AlreadyHaveBeenShowed && Locator.DayNightControl.HubCounter.Active && Locator.DayNightControl.HubCounter.Alive)
        {
            SendCommand(new ShowFetchQuestBubblesCmd());
        }
    }

    private void ShowBubblesCmdHandler(ShowFetchQuestBubblesCmd a)
    {
        // The flag is checked again here because several commands can arrive before the updated
        // flag reaches the players sending them.
        if (!Data.AlreadyHaveBeenShowed)
        {
            Data.AlreadyHaveBeenShowed = true;
            SetDirty("AlreadyHaveBeenShowed");
            SendRpc(new ShowFetchQuestBubblesRpc());
        }
    }

    private void ShowBubblesRpcHandler(ShowFetchQuestBubblesRpc a)
    {
        StartCoroutine(LoopBubblesCoroutine(m_Subtitles));
    }
}
