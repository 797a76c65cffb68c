/*
 * Runs the character selection screen. After Init, it registers input mappings, listens for clicks
 * on each PlayerSelection and for the network client's selection updates, and repaints every model
 * from the shared selection table. A pick is not applied locally: TrySelectPlayer only records the
 * choice and sends a pick message, and the view changes when the client reports new selections.
 * Accept on a gamepad starts the game once this client's first player has a selection, and Back
 * disconnects. The object keeps itself inactive until Init completes.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using BrandNewUI;
using Transport;

public class PlayerSelectionController : MonoBehaviour
{
	[SerializeField]
	private PlayerCharacter m_DefaulCharacter = PlayerCharacter.William;

	[SerializeField] private PlayerSelection[] m_Players;

	[SerializeField]
	private KeyHint m_PadQuickStartHint;

    [SerializeField]
    private KeyHint m_BackHint;

    private NetManager m_NetManager;
    private MappingController m_MappingController;
    private MappingSet m_MappingData;

    private int m_CurrentSelectedCharacterIndex = 0;
    private PlayerCharacter m_CurrentSelectedCharacter;

    private bool m_Initialized;

    public event Action Initialized = () => {};
    public event Action<PlayerCharacter> ViewUpdated = a => { };
    public event Action<PlayerCharacter> ViewSubmitted = a => { };

    /// <summary>
    /// Starts hidden; only Init shows it, and OnEnable hides it again if Init has not completed.
    /// </summary>
    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Init(NetManager netManager, MappingController mappingController)
    {
        if (m_Initialized == true)
            return;

        m_NetManager = netManager;
        m_MappingController = mappingController;
        // Left and right share handlers with their alternate keys, and both Accept and Menu lead
        // to OnAccept.
        m_MappingData = new MappingSet("PlayerSelectionController", new Dictionary<InputAction, Action<InputKeyActionType>>
        {
            {InputAction.AltRight, OnAltRight},
            {InputAction.AltLeft, OnAltLeft},
            {InputAction.Right, OnAltRight},
            {InputAction.Left, OnAltLeft},
            {InputAction.Accept, OnAccept},
            {InputAction.Menu, OnAccept},
            {InputAction.Back, OnBack},
        });

        m_PadQuickStartHint.Init(mappingController);
        m_BackHint.Init(mappingController);

        // If this client already has a character, Init returns before setting m_Initialized, so
        // the screen stays hidden and a later Init call runs the setup again.
        if (HasSelectedPlayer() == true)
            return;

        m_Initialized = true;
        gameObject.SetActive(true);

        Initialized();
    }

    public bool HasSelectedPlayer()
    {
        var info = m_NetManager.Client.MyInfo;
        if (info == null) return false;

        // Only the client's first player is checked; FirstOrDefault gives the default PlayerId
        // when the list is empty.
        PlayerId id = info.Players.FirstOrDefault();
        return m_NetManager.Client.SelectedCharacters.ContainsKey(id);
    }

    public void StartGame()
    {
        if (!HasSelectedPlayer())
            return;

        m_NetManager.SendCreatePlayerMessage();
        MainAnalytic.PlayerSelected(null, m_CurrentSelectedCharacter);
        gameObject.SetActive(false);
    }
    
    public void LeaveGame()
    {
        m_NetManager.Disconnect(DisconnectReason.UserInput);
        gameObject.SetActive(false);
    }

    private void OnAltRight(InputKeyActionType type)
    {
        if (type != InputKeyActionType.Down)
            return;

        // The index is clamped at the ends, not wrapped: at the last model, pressing right sends
        // another pick for the same character.
        if (m_CurrentSelectedCharacterIndex < m_Players.Length - 1)
            m_CurrentSelectedCharacterIndex += 1;

        TrySelectPlayer(m_Players[m_CurrentSelectedCharacterIndex].PlayerCharacter);
    }

    private void OnAltLeft(InputKeyActionType type)
    {
        if (type != InputKeyActionType.Down)
            return;

        if (m_CurrentSelectedCharacterIndex > 0)
            m_CurrentSelectedCharacterIndex -= 1;

        TrySelectPlayer(m_Players[m_CurrentSelectedCharacterIndex].PlayerCharacter);
    }

    private void OnAccept(InputKeyActionType type)
    {
        if (type != InputKeyActionType.Down)
            return;

        // Accept acts only for gamepad input; for other devices it does nothing here.
        if (m_MappingController.CurrentInputDevice != InputDeviceType.GamePad)
            return;

        if (!HasSelectedPlayer())
            return;

        // The mapping is removed first so no further input reaches these handlers.
        UnregisterMapping();

        StartGame();
        ViewSubmitted(m_CurrentSelectedCharacter);
    }

    private void OnBack(InputKeyActionType type)
    {
        if (type != InputKeyActionType.Down)
            return;

        UnregisterMapping();

        LeaveGame();
    }

    private void OnEnable()
    {
        if (m_Initialized == false)
        {
            gameObject.SetActive(false);
            return;
        }

        // An empty serialized array is filled from the child PlayerSelection components.
        if (!m_Players.Any())
            FindPlayers();

        foreach (PlayerSelection plSelect in m_Players)
        {
            plSelect.SelectAttempted += TrySelectPlayer;
        }

        RegisterMapping();

        m_NetManager.Client.SelectedCharactersUpdated += UpdateView;
        // Paints the current table right away rather than waiting for the next update event.
        UpdateView(m_NetManager.Client.SelectedCharacters);
    }

    private void OnDisable()
    {
        if (m_Initialized == false)
            return;

        foreach (PlayerSelection plSelect in m_Players)
        {
            if (plSelect != null)
                plSelect.SelectAttempted -= TrySelectPlayer;
        }

        UnregisterMapping();

        m_NetManager.Client.SelectedCharactersUpdated -= UpdateView;
    }

    private void UpdateView(Dictionary<PlayerId, PlayerCharacter> characters)
    {
        var info = m_NetManager.Client.MyInfo;
        if (info == null) return;

        PlayerId id = info.Players.FirstOrDefault();

        foreach (var p in m_Players)
        {
            // A model shows as taken if any player holds its character, and as mine only when this
            // client's first player holds it. E.g. with another player on X and me on Y, X turns
            // gray, Y gets rim light and the rest return to the default shader.
            bool selected = characters.Any(c => c.Value == p.PlayerCharacter);
            bool selectedByMe = selected && characters.ContainsKey(id)
                                    && characters[id] == p.PlayerCharacter;

            p.SetViewSelected(selected, selectedByMe);
        }

        // Reports the character last picked locally, not one read from the table.
        ViewUpdated(m_CurrentSelectedCharacter);
    }

    private void TrySelectPlayer(PlayerCharacter p)
    {
        m_CurrentSelectedCharacter = p;
        m_NetManager.SendPickPlayerMessage(p);
    }

    public void RegisterMapping()
    {
        m_MappingController.RegisterMapping(m_MappingData);
    }

    public void UnregisterMapping()
    {
        m_MappingController.UnregisterMapping(m_MappingData);
    }

    /// <summary>
    /// Returns the position of the model showing the character, or -1 if no model does.
    /// </summary>
    private int CharacterIndex(PlayerCharacter c)
    {
        for (int i = 0; i < m_Players.Length; ++i)
        {
            if (m_Players[i].PlayerCharacter == c)
            {
                return i;
            }
        }
        return -1;
    }

    [ContextMenu("Find Players")]
    private void FindPlayers()
    {
        m_Players = GetComponentsInChildren<PlayerSelection>();
    }
}
