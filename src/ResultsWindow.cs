/*
 * Shows the end-of-game results: the reached ending's title and description, looked up by number,
 * and one row per player ranked and placed in an escaped or left-behind area. AddPlayer only
 * stores a player, while AddPlayers stores and draws a whole batch. Hide and Show toggle
 * visibility and input through the canvas group. SetNotHost disables the open-game button, and
 * SaveFail logs each exception it is given.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class ResultsWindow : MonoBehaviour 
{
    public CanvasGroup myCanvasGroup;

    public Text reachedEnding;
    public Text endingDesc;
    
    public Text sideQuestsCount;
    public Text radiostationsCount;
    public Text warehousesCount;
    public Text anomaliesCount;
    public Text timeAmount;

    public Text openGameButtonText;
    public Text openGameDesc;

    public RectTransform escapedPlayersBay, leftBehindPlayersBay;
    public Button openGameButton;

    public ResultsPlayer resultsPlayer;

    List<ResultsPlayerInfo> players;

    [Obsolete("Needs to assign in via Locator")]
    DayNightControl dayNightControl;

    void Awake()
    {
        // Overwrites any assigned canvas group with the one on this object.
        myCanvasGroup = GetComponent<CanvasGroup>();
    }
    
    void Start() 
    {
    }

    private void SetNotHost()
    {
        openGameButton.interactable = false;

        openGameButtonText.color = new Color(1, 1, 1, 0.5f);

        openGameDesc.gameObject.SetActive(true);
    }

    public void SetEnding(int _ending)
    {
        reachedEnding.text = (StringExtention.T("Interface:Results:EndingReached")).Replace("[num]", _ending.ToString()).ToUpper();

        // The description key is built from the ending number, so each ending needs its own
        // localized entry.
        endingDesc.text = StringExtention.T("Interface:Results:Ending" + _ending.ToString());
    }

    public void AddPlayer(string _character, string _name, int _days, int _deaths, int _totalDays, int _skills)
    {
        ResultsPlayerInfo info = new ResultsPlayerInfo();

        info.character = _character;
        info.name = _name;
        info.daysCount = _days;
        info.deathsCount = _deaths;
        info.totalDaysCount = _totalDays;
        info.skillsCount = _skills;

        // The list is created on first use, whether here or in AddPlayers.
        if (players == null)
            players = new List<ResultsPlayerInfo>();

        players.Add(info);
    }

    public void AddPlayers(List<ResultsPlayerInfo> playersInfo)
    {
        if (players == null)
            players = new List<ResultsPlayerInfo>();

        // Rows are drawn from this batch only, not from players stored earlier through AddPlayer.
        players.AddRange(playersInfo);

        // Sorting a copy leaves the caller's list order unchanged.
        var _players = SortPlayers(playersInfo);

        for (int i = 0; i < _players.Count; i++)
        {
            FillPlayers(_players[i], i);
        }
    }

    private List<ResultsPlayerInfo> SortPlayers(List<ResultsPlayerInfo> _players)
    {
        var _sortPlayers = new List<ResultsPlayerInfo>();

        _sortPlayers.AddRange(_players);
        
        // Fewer days ranks first, then more deaths, then fewer total days, then fewer skills; with
        // equal days, a player with 2 deaths ranks above one with 1.
        _sortPlayers = _sortPlayers
        .OrderBy(x => x.daysCount)
        .ThenByDescending(x => x.deathsCount)
        .ThenBy(x => x.totalDaysCount)
        .ThenBy(x => x.skillsCount).ToList();


        return _sortPlayers;
    }

    public void FillPlayers(ResultsPlayerInfo info, int rank)
    {
        ResultsPlayer _player = Instantiate(resultsPlayer, Vector3.zero, Quaternion.identity);

        // The row goes to the escaped bay if the player reached the end, otherwise to the
        // left-behind bay.
        _player.transform.SetParent(info.endReached ? escapedPlayersBay : leftBehindPlayersBay);
        // Rank is shown counting from 1, and the portrait comes from a Resources path ending in
        // the character name.
        _player.SetData(rank + 1,
                        Resources.Load<Sprite>("Textures/Interface/EndGame/Results/" + info.character),
                        info.name,
                        info.daysCount,
                        info.deathsCount,
                        info.totalDaysCount,
                        info.skillsCount);

        // Scale is reset because SetParent here keeps the world transform.
        _player.transform.localScale = Vector3.one;
    }

    public void Hide()
    {
        myCanvasGroup.alpha = 0;
        // Hidden means fully transparent, not interactable and not blocking raycasts.
        myCanvasGroup.interactable = myCanvasGroup.blocksRaycasts = false;
    }
    public void Show()
    {
        myCanvasGroup.alpha = 1;
        myCanvasGroup.interactable = myCanvasGroup.blocksRaycasts = true;
    }

    private void EventOpenGame()
    {
    }

    public void ButtonOpenGame()
    {
    }
    public void ButtonQuit()
    {
        StartCoroutine(Quitting());
    }

    IEnumerator Quitting()
    {
        yield break;
    }

    private void SaveFail(List<Exception> excList)
    {
        // A null list is ignored; otherwise each exception is logged with its message and stack
        // trace.
        if (excList == null)
            return;

        foreach (Exception exc in excList)
        {
            Debug.LogError(string.Format("SaveException! (Exc:{0}; Msg:{1}; Stask:{2})", exc, exc.Message, exc.StackTrace));
        }
    }

    private void SaveSuccess()
    {
    }

    private void OnDestroy()
    {
    }
}
