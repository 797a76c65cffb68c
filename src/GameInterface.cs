/*
 * Root of the in-game HUD. It caches its child controllers, groups screen regions into
 * CanvasGroups, and switches them on or off around the BrandNewUI overlay. Awake hides every group
 * and deactivates its own GameObject, so the HUD starts hidden. OpenBrandNewUI hides most groups
 * plus chat and equipment warnings before opening a tab, and CloseBrandNewUI closes the overlay
 * and shows all groups again. ActivateCanvasGroups expands All into the nine regions and routes
 * each one to ActivateCanvasGroup.
 */
using System;
using System.Linq;
using BrandNewUI;
using UnityEngine;
using WildMap;

public class GameInterface : MonoBehaviour
{
	[Header("Transforms")]
	[SerializeField]
	private RectTransform _messageBubbleBay;

	[SerializeField]
	private RectTransform _popUpItemBay;

	[SerializeField]
	private RectTransform _tutorialHintsHolder;

	[Header("Sripts")]
	[SerializeField]
	private Compas _compas;

	[SerializeField]
	private TeleportState _teleportState;

	[SerializeField]
	private UITimer _timerUI;

	[SerializeField]
	private BrandNewUIHolder _brandNewUIHolder;

	[SerializeField]
	[Header("Top UI")]
	private CanvasGroup _topLeftUI;

	[SerializeField]
	private CanvasGroup _topMidUI;

	[SerializeField]
	private CanvasGroup _topRightUI;

	[SerializeField]
	[Header("Middle UI")]
	private CanvasGroup _centerRightUI;

	[Header("Bottom UI")]
	[SerializeField]
	private CanvasGroup _botLeftUI;

	[SerializeField]
	private CanvasGroup _botMidUI;

	[SerializeField]
	private CanvasGroup _botRightUI;

	[HideInInspector]
	public ConsoleController ConsoleController;

	[HideInInspector]
	public DeathMessage DeathMessage;

	[HideInInspector]
	public SubtitlesController SubtitlesController;

	[HideInInspector]
	public ResultsWindow ResultsWindow;

	/// <summary>
	/// Implicitly converts the holder component to the BrandNewUI type, so a missing holder makes
	/// this compare equal to null, and the open and close methods then do nothing.
	/// </summary>
	public BrandNewUI.BrandNewUI BrandNewUI => _brandNewUIHolder;

	public Compas Compas => _compas;

	public RectTransform MessageBubbleBay => _messageBubbleBay;

	public RectTransform PopUpItemBay => _popUpItemBay;

	public RectTransform TutorialHintsHolder => _tutorialHintsHolder;

	public UITimer TimerUI => _timerUI;

	public TeleportState TeleportState => _teleportState;

	public RectTransform Rect { get; private set; }

	public MapCreator Map { get; private set; }

	public PlayerListUI PlayerListUI { get; private set; }

	public WindowController WindowIconsController { get; private set; }

	public GameChatController GameChat { get; private set; }

	public EquipmentCriticalController EquipmentCritical { get; private set; }

	public WakeWindow WakeWindow { get; private set; }

	/// <summary>
	/// Starting with an empty delegate means invoking the event needs no null check, even with no
	/// subscribers.
	/// </summary>
	public event Action<bool> WeaponSlotsHighlighted = delegate
	{
	};

	/// <summary>
	/// Components are looked up once here, so the getters below hold whatever existed in the
	/// hierarchy at Awake. GetComponent is used for the RectTransform and WindowController, which
	/// must sit on this same object.
	/// </summary>
	private void Awake()
	{
		Rect = GetComponent<RectTransform>();
		Map = GetComponentInChildren<MapCreator>();
		PlayerListUI = GetComponentInChildren<PlayerListUI>();
		WindowIconsController = GetComponent<WindowController>();
		GameChat = GetComponentInChildren<GameChatController>();
		EquipmentCritical = GetComponentInChildren<EquipmentCriticalController>();
		WakeWindow = GetComponentInChildren<WakeWindow>();
		ActivateCanvasGroups(activate: false, GameInterfaceGroup.All);
		base.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// TopRight, BottomLeft and BottomMid stay as they were, so those regions remain visible behind
	/// the opened UI.
	/// </summary>
	public void OpenBrandNewUI(TabType tab)
	{
		if (!(BrandNewUI == null))
		{
			ActivateCanvasGroups(activate: false, GameInterfaceGroup.TopLeft, GameInterfaceGroup.TopMid, GameInterfaceGroup.CenterLeft, GameInterfaceGroup.CenterMid, GameInterfaceGroup.CenterRight, GameInterfaceGroup.BottomRight);
			GameChat.SetActive(active: false);
			EquipmentCritical.SetActive(active: false);
			BrandNewUI.Open(tab);
		}
	}

	/// <summary>
	/// Closing restores every group, including ones that were already hidden before the UI opened.
	/// </summary>
	public void CloseBrandNewUI()
	{
		if (!(BrandNewUI == null))
		{
			BrandNewUI.Close();
			ActivateCanvasGroups(activate: true, GameInterfaceGroup.All);
			GameChat.SetActive(active: true);
			EquipmentCritical.SetActive(active: true);
		}
	}

	public void OnSwapButtonClick(Player visitor)
	{
		visitor.SwapWeapons();
	}

	public void SetWeaponSlotsHighlighted(bool highlight)
	{
		this.WeaponSlotsHighlighted(highlight);
	}

	/// <summary>
	/// All is expanded only when it is the first element. An empty array does nothing after
	/// logging.
	/// </summary>
	public void ActivateCanvasGroups(bool activate, params GameInterfaceGroup[] groups)
	{
		Debug.Log("Activate canvas groups active: " + activate + " groups: " + string.Join(", ", groups.Select((GameInterfaceGroup g) => g.ToString()).ToArray()));
		if (groups.Length == 0)
		{
			return;
		}
		if (groups[0] == GameInterfaceGroup.All)
		{
			groups = new GameInterfaceGroup[9]
			{
				GameInterfaceGroup.TopLeft,
				GameInterfaceGroup.TopMid,
				GameInterfaceGroup.TopRight,
				GameInterfaceGroup.CenterLeft,
				GameInterfaceGroup.CenterMid,
				GameInterfaceGroup.CenterRight,
				GameInterfaceGroup.BottomLeft,
				GameInterfaceGroup.BottomMid,
				GameInterfaceGroup.BottomRight
			};
		}
		GameInterfaceGroup[] array = groups;
		foreach (GameInterfaceGroup group in array)
		{
			ActivateCanvasGroup(activate, group);
		}
	}

	/// <summary>
	/// CenterLeft and CenterMid have no CanvasGroup and are ignored. All reaches here only when it
	/// is not first in the array, and it recurses through ActivateCanvasGroups, which expands it to
	/// the nine regions without All, so the recursion ends after one level.
	/// </summary>
	private void ActivateCanvasGroup(bool active, GameInterfaceGroup group)
	{
		switch (group)
		{
		case GameInterfaceGroup.TopLeft:
			_topLeftUI.SetActive(active);
			break;
		case GameInterfaceGroup.TopMid:
			_topMidUI.SetActive(active);
			break;
		case GameInterfaceGroup.TopRight:
			_topRightUI.SetActive(active);
			break;
		case GameInterfaceGroup.CenterRight:
			_centerRightUI.SetActive(active);
			break;
		case GameInterfaceGroup.BottomLeft:
			_botLeftUI.SetActive(active);
			break;
		case GameInterfaceGroup.BottomMid:
			_botMidUI.SetActive(active);
			break;
		case GameInterfaceGroup.BottomRight:
			_botRightUI.SetActive(active);
			break;
		case GameInterfaceGroup.All:
			ActivateCanvasGroups(active, GameInterfaceGroup.All);
			break;
		case GameInterfaceGroup.CenterLeft:
		case GameInterfaceGroup.CenterMid:
			break;
		}
	}
}
