/*
 * Keeps the live mapping from input actions to key codes for the keyboard and for Xbox and PS4
 * pads, each backed by a fixed default table and by PlayerPrefs. Awake first moves keyboard
 * bindings saved under older PlayerPrefs key formats into the current format and deletes the old
 * keys, then fills each live table through LoadKeyCode. GetKeyCode and AnyKey read only the live
 * tables; SetKeyCode, ResetToDefault and LoadKeyCode write them, and the first two also persist to
 * PlayerPrefs. SetKeyCode unbinds every other action holding the code it assigns, and listeners
 * learn of changes through two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using UnityEngine;
using Object = UnityEngine.Object;

public class KeyBindManager : MonoBehaviour
{
	/// <summary>
	/// Live keyboard bindings. Console and Back start here and are left out of GetKeyboardActions,
	/// so they are never loaded or reset and begin from these values each launch; SetKeyCode can
	/// still set them to None when another action takes their code. The other entries appear as
	/// LoadKeyCode or SetKeyCode add them.
	/// </summary>
	private Dictionary<InputAction, VirtualKeyCode> m_MainKeyboardKeys = new Dictionary<InputAction, VirtualKeyCode>
	{
		{
			InputAction.Console,
			VirtualKeyCode.BackQuote
		},
		{
			InputAction.Back,
			VirtualKeyCode.Escape
		}
	};

	/// <summary>
	/// Default keyboard codes, read by LoadKeyCode, ResetToDefault, ControlsIsDefault and the
	/// one-time reset in Awake, and never written. OpenInventory and PlayerList have defaults here
	/// but are excluded from GetKeyboardActions, so Awake and ResetToDefault never copy them into
	/// the live table.
	/// </summary>
	private Dictionary<InputAction, VirtualKeyCode> m_DefaultKeyboardKeys = new Dictionary<InputAction, VirtualKeyCode>
	{
		{
			InputAction.Up,
			VirtualKeyCode.W
		},
		{
			InputAction.Down,
			VirtualKeyCode.S
		},
		{
			InputAction.Left,
			VirtualKeyCode.A
		},
		{
			InputAction.Right,
			VirtualKeyCode.D
		},
		{
			InputAction.Use,
			VirtualKeyCode.F
		},
		{
			InputAction.Equipment,
			VirtualKeyCode.V
		},
		{
			InputAction.Build,
			VirtualKeyCode.B
		},
		{
			InputAction.Map,
			VirtualKeyCode.M
		},
		{
			InputAction.Journal,
			VirtualKeyCode.N
		},
		{
			InputAction.Chat,
			VirtualKeyCode.Return
		},
		{
			InputAction.PlayerList,
			VirtualKeyCode.Tab
		},
		{
			InputAction.RotateLeft,
			VirtualKeyCode.Q
		},
		{
			InputAction.RotateRight,
			VirtualKeyCode.E
		},
		{
			InputAction.ToggleInventoryOrSwapWeapon,
			VirtualKeyCode.X
		},
		{
			InputAction.Sprint,
			VirtualKeyCode.LeftShift
		},
		{
			InputAction.OpenInventory,
			VirtualKeyCode.C
		},
		{
			InputAction.MoveToCursor,
			VirtualKeyCode.Mouse3
		},
		{
			InputAction.LeftAction,
			VirtualKeyCode.Mouse0
		},
		{
			InputAction.RightAction,
			VirtualKeyCode.Mouse1
		},
		{
			InputAction.Drop,
			VirtualKeyCode.T
		},
		{
			InputAction.LockTarget,
			VirtualKeyCode.Mouse2
		},
		{
			InputAction.PickNextTarget,
			VirtualKeyCode.R
		},
		{
			InputAction.MapLegeng,
			VirtualKeyCode.L
		},
		{
			InputAction.QuickAction,
			VirtualKeyCode.Space
		},
		{
			InputAction.Slot1,
			VirtualKeyCode.AlphaKey1
		},
		{
			InputAction.Slot2,
			VirtualKeyCode.AlphaKey2
		},
		{
			InputAction.Slot3,
			VirtualKeyCode.AlphaKey3
		},
		{
			InputAction.Slot4,
			VirtualKeyCode.AlphaKey4
		},
		{
			InputAction.Slot5,
			VirtualKeyCode.AlphaKey5
		},
		{
			InputAction.Slot6,
			VirtualKeyCode.AlphaKey6
		},
		{
			InputAction.Slot7,
			VirtualKeyCode.AlphaKey7
		},
		{
			InputAction.Slot8,
			VirtualKeyCode.AlphaKey8
		},
		{
			InputAction.Slot9,
			VirtualKeyCode.AlphaKey9
		},
		{
			InputAction.Slot10,
			VirtualKeyCode.AlphaKey0
		}
	};

	/// <summary>
	/// Live Xbox bindings, starting with Back alone. Back's BoxB is also Sprint's default, so
	/// giving BoxB to any action through SetKeyCode clears both; Back is not in GetGamePadActions
	/// and so is never loaded from PlayerPrefs.
	/// </summary>
	private Dictionary<InputAction, VirtualKeyCode> m_MainXBoxKeys = new Dictionary<InputAction, VirtualKeyCode>
	{
		{
			InputAction.Back,
			VirtualKeyCode.BoxB
		}
	};

	/// <summary>
	/// Xbox defaults. ToggleToolBar and MapLegeng both default to BoxX, and ResetToDefault restores
	/// that pairing, which SetKeyCode itself never produces because it unbinds the earlier holder
	/// of a code.
	/// </summary>
	private Dictionary<InputAction, VirtualKeyCode> m_DefaultXBoxKeys = new Dictionary<InputAction, VirtualKeyCode>
	{
		{
			InputAction.Up,
			VirtualKeyCode.BoxLeftStickUp
		},
		{
			InputAction.Down,
			VirtualKeyCode.BoxLeftStickDown
		},
		{
			InputAction.Right,
			VirtualKeyCode.BoxLeftStickRight
		},
		{
			InputAction.Left,
			VirtualKeyCode.BoxLeftStickLeft
		},
		{
			InputAction.RightStickUp,
			VirtualKeyCode.BoxRightStickUp
		},
		{
			InputAction.RightStickDown,
			VirtualKeyCode.BoxRightStickDown
		},
		{
			InputAction.RightStickRight,
			VirtualKeyCode.BoxRightStickRight
		},
		{
			InputAction.RightStickLeft,
			VirtualKeyCode.BoxRightStickLeft
		},
		{
			InputAction.Drop,
			VirtualKeyCode.BoxDPadUp
		},
		{
			InputAction.Use,
			VirtualKeyCode.BoxDPadDown
		},
		{
			InputAction.AltRight,
			VirtualKeyCode.BoxDPadRight
		},
		{
			InputAction.AltLeft,
			VirtualKeyCode.BoxDPadLeft
		},
		{
			InputAction.Attack,
			VirtualKeyCode.BoxRightTrigger
		},
		{
			InputAction.RightAction,
			VirtualKeyCode.BoxLeftTrigger
		},
		{
			InputAction.Accept,
			VirtualKeyCode.BoxA
		},
		{
			InputAction.Sprint,
			VirtualKeyCode.BoxB
		},
		{
			InputAction.Stealth,
			VirtualKeyCode.BoxLeftStickClick
		},
		{
			InputAction.ToggleToolBar,
			VirtualKeyCode.BoxX
		},
		{
			InputAction.ToggleInventoryOrSwapWeapon,
			VirtualKeyCode.BoxY
		},
		{
			InputAction.RotateLeft,
			VirtualKeyCode.BoxLB
		},
		{
			InputAction.RotateRight,
			VirtualKeyCode.BoxRB
		},
		{
			InputAction.Menu,
			VirtualKeyCode.BoxMenu
		},
		{
			InputAction.ChangeZoom,
			VirtualKeyCode.BoxView
		},
		{
			InputAction.LockTarget,
			VirtualKeyCode.BoxRightStickClick
		},
		{
			InputAction.MapLegeng,
			VirtualKeyCode.BoxX
		}
	};

	/// <summary>
	/// Live PS4 bindings; Back's DShockCircle is also Sprint's default, with the same effect as
	/// BoxB in the Xbox table.
	/// </summary>
	private Dictionary<InputAction, VirtualKeyCode> m_MainDShockKeys = new Dictionary<InputAction, VirtualKeyCode>
	{
		{
			InputAction.Back,
			VirtualKeyCode.DShockCircle
		}
	};

	/// <summary>
	/// PS4 defaults, covering the same actions as the Xbox table, including the shared DShockSquare
	/// for ToggleToolBar and MapLegeng.
	/// </summary>
	private Dictionary<InputAction, VirtualKeyCode> m_DefaultDShockKeys = new Dictionary<InputAction, VirtualKeyCode>
	{
		{
			InputAction.Up,
			VirtualKeyCode.DShockLeftStickUp
		},
		{
			InputAction.Down,
			VirtualKeyCode.DShockLeftStickDown
		},
		{
			InputAction.Right,
			VirtualKeyCode.DShockLeftStickRight
		},
		{
			InputAction.Left,
			VirtualKeyCode.DShockLeftStickLeft
		},
		{
			InputAction.RightStickUp,
			VirtualKeyCode.DShockRightStickUp
		},
		{
			InputAction.RightStickDown,
			VirtualKeyCode.DShockRightStickDown
		},
		{
			InputAction.RightStickRight,
			VirtualKeyCode.DShockRightStickRight
		},
		{
			InputAction.RightStickLeft,
			VirtualKeyCode.DShockRightStickLeft
		},
		{
			InputAction.Drop,
			VirtualKeyCode.DShockDPadUp
		},
		{
			InputAction.Use,
			VirtualKeyCode.DShockDPadDown
		},
		{
			InputAction.AltRight,
			VirtualKeyCode.DShockDPadRight
		},
		{
			InputAction.AltLeft,
			VirtualKeyCode.DShockDPadLeft
		},
		{
			InputAction.Attack,
			VirtualKeyCode.DShockR2asButton
		},
		{
			InputAction.RightAction,
			VirtualKeyCode.DShockL2asButton
		},
		{
			InputAction.Accept,
			VirtualKeyCode.DShockCross
		},
		{
			InputAction.Sprint,
			VirtualKeyCode.DShockCircle
		},
		{
			InputAction.Stealth,
			VirtualKeyCode.DShockLeftStickClick
		},
		{
			InputAction.ToggleToolBar,
			VirtualKeyCode.DShockSquare
		},
		{
			InputAction.ToggleInventoryOrSwapWeapon,
			VirtualKeyCode.DShockTriangle
		},
		{
			InputAction.RotateLeft,
			VirtualKeyCode.DShockL1
		},
		{
			InputAction.RotateRight,
			VirtualKeyCode.DShockR1
		},
		{
			InputAction.Menu,
			VirtualKeyCode.DShockOption
		},
		{
			InputAction.ChangeZoom,
			VirtualKeyCode.DShockTouchpadClick
		},
		{
			InputAction.LockTarget,
			VirtualKeyCode.DShockRightStickClick
		},
		{
			InputAction.MapLegeng,
			VirtualKeyCode.DShockSquare
		}
	};

	/// <summary>
	/// Starts as an empty delegate so it can be invoked without a null check; raised by
	/// ResetToDefault and by gamepad SetKeyCode calls.
	/// </summary>
	public event Action KeyBindingsUpdated = delegate
	{
	};

	/// <summary>
	/// Raised only by keyboard SetKeyCode calls, with the newly bound action; actions that call
	/// unbound are not reported.
	/// </summary>
	public event Action<InputAction> SingleKeyBindingUpdated = delegate
	{
	};

	private void Awake()
	{
		foreach (InputAction assignableAction in GetAssignableActions())
		{
			// Oldest format, such as KeyBindUse: a nonzero value is applied through SetKeyCode,
			// which also saves it under the current key, and the old key is deleted either way so
			// this runs once.
			string key = "KeyBind" + assignableAction;
			if (PlayerPrefs.HasKey(key))
			{
				int @int = PlayerPrefs.GetInt(key, 0);
				if (@int != 0)
				{
					SetKeyCode(assignableAction, VirtualKeyCode.Get(@int), InputDeviceType.Keyboard);
				}
				PlayerPrefs.DeleteKey(key);
			}
			// Second older format, such as KeyBindCode:Keyboard:Use, handled the same way; when
			// both formats exist this one is applied last and wins.
			key = string.Format("KeyBindCode:{0}:{1}", InputDeviceType.Keyboard, assignableAction);
			if (!PlayerPrefs.HasKey(key))
			{
				continue;
			}
			int int2 = PlayerPrefs.GetInt(key, 0);
			if (int2 != 0)
			{
				SetKeyCode(assignableAction, VirtualKeyCode.Get(int2), InputDeviceType.Keyboard);
			}
			PlayerPrefs.DeleteKey(key);
		}
		string key2 = string.Format("KeyBindCode:{0}:{1}", InputDeviceType.Keyboard, InputAction.SwapWeapons);
		if (PlayerPrefs.HasKey(key2))
		{
			int int3 = PlayerPrefs.GetInt(key2, 0);
			if (int3 != 0)
			{
				SetKeyCode(InputAction.ToggleInventoryOrSwapWeapon, VirtualKeyCode.Get(int3), InputDeviceType.Keyboard);
			}
			PlayerPrefs.DeleteKey(key2);
		}
		string key3 = "QuickActionAdded_PlayerPrefsReseted";
		// One-time step: while the flag key is absent, every default keyboard code is written
		// under the current key format, replacing whatever is stored there, and then the flag is
		// set so later launches skip it.
		if (!PlayerPrefs.HasKey(key3))
		{
			foreach (KeyValuePair<InputAction, VirtualKeyCode> item in m_DefaultKeyboardKeys)
			{
				PlayerPrefs.SetInt(PlayerPrefsKeyKeyboard(item.Key), item.Value.IntCode);
			}
			PlayerPrefs.SetInt(key3, 1);
		}
		// Keyboard and gamepad bindings come from PlayerPrefs, or from the defaults where nothing is saved.
		foreach (InputAction keyboardAction in GetKeyboardActions())
		{
			LoadKeyCode(keyboardAction, InputDeviceType.Keyboard);
		}
		// Each pad type is loaded separately, so both live pad tables are filled whichever pad is
		// connected.
		foreach (InputAction gamePadAction in GetGamePadActions(GamePadType.Xbox))
		{
			LoadKeyCode(gamePadAction, InputDeviceType.GamePad, GamePadType.Xbox);
		}
		foreach (InputAction gamePadAction2 in GetGamePadActions(GamePadType.PS4))
		{
			LoadKeyCode(gamePadAction2, InputDeviceType.GamePad, GamePadType.PS4);
		}
	}

	private string PlayerPrefsKeyKeyboard(InputAction action)
	{
		// For example KeyBindCode_Keyboard:Sprint; loading, resetting and SetKeyCode all build
		// keys here, so they read and write the same entry.
		return $"KeyBindCode_Keyboard:{action}";
	}

	private string PlayerPrefsKeyGamePad(GamePadType gpType, InputAction action)
	{
		// For example KeyBindCode_GamePad:PS4:Sprint, so the Xbox and PS4 bindings of one action
		// are stored apart.
		return $"KeyBindCode_GamePad:{gpType}:{action}";
	}

	/// <summary>
	/// Returns the pad's saved code for action, or its default (None when the action has none) when
	/// nothing is saved.
	/// </summary>
	private VirtualKeyCode LoadSavedGamePadCode(GamePadType gpType, InputAction action, Dictionary<InputAction, VirtualKeyCode> defaults)
	{
		VirtualKeyCode fallback = (defaults.ContainsKey(action) ? defaults[action] : VirtualKeyCode.None);
		if (!PlayerPrefs.HasKey(PlayerPrefsKeyGamePad(gpType, action)))
		{
			return fallback;
		}
		int savedCode = PlayerPrefs.GetInt(PlayerPrefsKeyGamePad(gpType, action), -1);
		// IntCodes collide across pads (BoxDPadUp and DShockDPadUp are both 401), so the pad's own
		// default instance is taken before the first match in AllKeyCodes.
		VirtualKeyCode virtualKeyCode = defaults.Values.FirstOrDefault(k => k.IntCode == savedCode) ?? VirtualKeyCode.Get(savedCode);
		// A saved None stays None, so an action cleared by SetKeyCode stays unbound instead of
		// getting its default back; only other codes that resolve to None fall back.
		return (virtualKeyCode == VirtualKeyCode.None && savedCode != VirtualKeyCode.None.IntCode) ? fallback : virtualKeyCode;
	}

	/// <summary>
	/// Every InputAction value except Console, None and Back; SetKeyCode refuses any action outside
	/// it, and Awake walks it to find bindings under the older key formats.
	/// </summary>
	public static IEnumerable<InputAction> GetAssignableActions()
	{
		return Enum.GetValues(typeof(InputAction)).Cast<InputAction>().Except(new List<InputAction>
		{
			InputAction.Console,
			InputAction.None,
			InputAction.Back
		});
	}

	public IEnumerable<InputAction> GetKeyboardActions()
	{
		// Built on each call from the live and default keys, so an action SetKeyCode has added to
		// the live table is included; the five excluded actions are never loaded or reset by this
		// class.
		return m_MainKeyboardKeys.Keys.Union(m_DefaultKeyboardKeys.Keys).ToList().Except(new List<InputAction>
		{
			InputAction.Console,
			InputAction.None,
			InputAction.Back,
			InputAction.OpenInventory,
			InputAction.PlayerList
		});
	}

	/// <summary>
	/// Same rule for each pad type; an unknown type logs an error and returns null rather than an
	/// empty sequence.
	/// </summary>
	public IEnumerable<InputAction> GetGamePadActions(GamePadType gpadType)
	{
		switch (gpadType)
		{
		case GamePadType.Xbox:
			return m_MainXBoxKeys.Keys.Union(m_DefaultXBoxKeys.Keys).ToList().Except(new List<InputAction>
			{
				InputAction.None,
				InputAction.Console,
				InputAction.Back
			});
		case GamePadType.PS4:
			return m_MainDShockKeys.Keys.Union(m_DefaultDShockKeys.Keys).ToList().Except(new List<InputAction>
			{
				InputAction.None,
				InputAction.Console,
				InputAction.Back
			});
		default:
			Debug.LogError("Unknown GamePad Type");
			return null;
		}
	}

	/// <summary>
	/// Reads only the live table, so it returns whatever LoadKeyCode or SetKeyCode last stored. On
	/// a missing action TryGetValue overwrites value with null (VirtualKeyCode is a reference type,
	/// as the ?? in LoadSavedGamePadCode requires), so the None initializer survives only when
	/// device or pad type match no case.
	/// </summary>
	public VirtualKeyCode GetKeyCode(InputAction action, InputDeviceType device, GamePadType gpType = GamePadType.None)
	{
		VirtualKeyCode value = VirtualKeyCode.None;
		switch (device)
		{
		case InputDeviceType.Keyboard:
			m_MainKeyboardKeys.TryGetValue(action, out value);
			break;
		case InputDeviceType.GamePad:
			switch (gpType)
			{
			case GamePadType.Xbox:
				m_MainXBoxKeys.TryGetValue(action, out value);
				break;
			case GamePadType.PS4:
				m_MainDShockKeys.TryGetValue(action, out value);
				break;
			default:
				Debug.LogError("Unknown GamePad Type");
				break;
			}
			break;
		}
		return value;
	}

	/// <summary>
	/// Copies the saved or default binding into the live table and returns it. A saved code that
	/// maps to None, other than a saved None itself, falls back to the default. Gamepads read
	/// their PlayerPrefs keys the same way.
	/// </summary>
	public VirtualKeyCode LoadKeyCode(InputAction action, InputDeviceType device, GamePadType gpType = GamePadType.None)
	{
		switch (device)
		{
		case InputDeviceType.Keyboard:
			// A saved code wins, otherwise the default; either way the action gets an entry in the
			// live table.
			if (PlayerPrefs.HasKey(PlayerPrefsKeyKeyboard(action)))
			{
				int savedCode = PlayerPrefs.GetInt(PlayerPrefsKeyKeyboard(action), -1);
				VirtualKeyCode virtualKeyCode = VirtualKeyCode.Get(savedCode);
				if (virtualKeyCode == VirtualKeyCode.None && savedCode != VirtualKeyCode.None.IntCode)
				{
					virtualKeyCode = (m_DefaultKeyboardKeys.ContainsKey(action) ? m_DefaultKeyboardKeys[action] : VirtualKeyCode.None);
				}
				m_MainKeyboardKeys[action] = virtualKeyCode;
				return m_MainKeyboardKeys[action];
			}
			m_MainKeyboardKeys[action] = (m_DefaultKeyboardKeys.ContainsKey(action) ? m_DefaultKeyboardKeys[action] : VirtualKeyCode.None);
			return m_MainKeyboardKeys[action];
		case InputDeviceType.GamePad:
			switch (gpType)
			{
			case GamePadType.Xbox:
				m_MainXBoxKeys[action] = LoadSavedGamePadCode(gpType, action, m_DefaultXBoxKeys);
				return m_MainXBoxKeys[action];
			case GamePadType.PS4:
				m_MainDShockKeys[action] = LoadSavedGamePadCode(gpType, action, m_DefaultDShockKeys);
				return m_MainDShockKeys[action];
			default:
				// An unknown pad logs and falls through to return None without touching any table.
				Debug.LogError("Unknown GamePad Type");
				break;
			}
			break;
		}
		return VirtualKeyCode.None;
	}

	/// <summary>
	/// Polls each live binding of the chosen device through GetKey and returns true at the first
	/// one held; this includes Console and Back, which cannot be rebound, and an unknown device or
	/// pad returns false.
	/// </summary>
	public bool AnyKey(InputDeviceType device, GamePadType gpType = GamePadType.None)
	{
		switch (device)
		{
		case InputDeviceType.Keyboard:
			foreach (InputAction key in m_MainKeyboardKeys.Keys)
			{
				if (m_MainKeyboardKeys[key].GetKey())
				{
					return true;
				}
			}
			break;
		case InputDeviceType.GamePad:
			switch (gpType)
			{
			case GamePadType.Xbox:
				foreach (InputAction key2 in m_MainXBoxKeys.Keys)
				{
					if (m_MainXBoxKeys[key2].GetKey())
					{
						return true;
					}
				}
				break;
			case GamePadType.PS4:
				foreach (InputAction key3 in m_MainDShockKeys.Keys)
				{
					if (m_MainDShockKeys[key3].GetKey())
					{
						return true;
					}
				}
				break;
			default:
				Debug.LogError("Unknown GamePad Type");
				break;
			}
			break;
		}
		return false;
	}

	/// <summary>
	/// Compares only actions present in both the live and default tables, so Console, Back and live
	/// entries with no default are ignored. Example: after Use is rebound from F to G, or cleared
	/// to None because another action took F, the keyboard check returns false. An unknown pad logs
	/// and returns true.
	/// </summary>
	public bool ControlsIsDefault(InputDeviceType device, GamePadType gpType = GamePadType.None)
	{
		switch (device)
		{
		case InputDeviceType.Keyboard:
			foreach (KeyValuePair<InputAction, VirtualKeyCode> mainKeyboardKey in m_MainKeyboardKeys)
			{
				if (m_DefaultKeyboardKeys.ContainsKey(mainKeyboardKey.Key) && m_DefaultKeyboardKeys[mainKeyboardKey.Key] != mainKeyboardKey.Value)
				{
					return false;
				}
			}
			break;
		case InputDeviceType.GamePad:
			switch (gpType)
			{
			case GamePadType.Xbox:
				foreach (KeyValuePair<InputAction, VirtualKeyCode> mainXBoxKey in m_MainXBoxKeys)
				{
					if (m_DefaultXBoxKeys.ContainsKey(mainXBoxKey.Key) && m_DefaultXBoxKeys[mainXBoxKey.Key] != mainXBoxKey.Value)
					{
						return false;
					}
				}
				break;
			case GamePadType.PS4:
				foreach (KeyValuePair<InputAction, VirtualKeyCode> mainDShockKey in m_MainDShockKeys)
				{
					if (m_DefaultDShockKeys.ContainsKey(mainDShockKey.Key) && m_DefaultDShockKeys[mainDShockKey.Key] != mainDShockKey.Value)
					{
						return false;
					}
				}
				break;
			default:
				Debug.LogError("Unknown GamePad Type");
				break;
			}
			break;
		}
		return true;
	}

	/// <summary>
	/// Restores the live tables to the defaults and writes them to PlayerPrefs, so they still hold
	/// at the next Awake.
	/// </summary>
	public void ResetToDefault(InputDeviceType device, GamePadType gpType = GamePadType.None)
	{
		switch (device)
		{
		case InputDeviceType.Keyboard:
			// Only GetKeyboardActions are reset, so Console, Back, OpenInventory and PlayerList
			// keep their live values.
			foreach (InputAction keyboardAction in GetKeyboardActions())
			{
				m_MainKeyboardKeys[keyboardAction] = (m_DefaultKeyboardKeys.ContainsKey(keyboardAction) ? m_DefaultKeyboardKeys[keyboardAction] : VirtualKeyCode.None);
				PlayerPrefs.SetInt(PlayerPrefsKeyKeyboard(keyboardAction), m_MainKeyboardKeys[keyboardAction].IntCode);
			}
			try
			{
				// Raised once, after the whole table is rewritten. Invoking the multicast delegate
				// stops at the first handler that throws; the exception is only logged, so the
				// reset itself stands.
				this.KeyBindingsUpdated();
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.Message);
			}
			break;
		case InputDeviceType.GamePad:
			switch (gpType)
			{
			case GamePadType.Xbox:
				foreach (InputAction gamePadAction in GetGamePadActions(GamePadType.Xbox))
				{
					m_MainXBoxKeys[gamePadAction] = (m_DefaultXBoxKeys.ContainsKey(gamePadAction) ? m_DefaultXBoxKeys[gamePadAction] : VirtualKeyCode.None);
					PlayerPrefs.SetInt(PlayerPrefsKeyGamePad(GamePadType.Xbox, gamePadAction), m_MainXBoxKeys[gamePadAction].IntCode);
				}
				break;
			case GamePadType.PS4:
				foreach (InputAction gamePadAction2 in GetGamePadActions(GamePadType.PS4))
				{
					m_MainDShockKeys[gamePadAction2] = (m_DefaultDShockKeys.ContainsKey(gamePadAction2) ? m_DefaultDShockKeys[gamePadAction2] : VirtualKeyCode.None);
					PlayerPrefs.SetInt(PlayerPrefsKeyGamePad(GamePadType.PS4, gamePadAction2), m_MainDShockKeys[gamePadAction2].IntCode);
				}
				break;
			default:
				Debug.LogError("Unknown GamePad Type");
				// An unknown pad returns before the event, so listeners hear nothing.
				return;
			}
			try
			{
				this.KeyBindingsUpdated();
			}
			catch (Exception ex2)
			{
				Debug.LogError(ex2.Message);
			}
			break;
		}
	}

	/// <summary>
	/// Binds code to action on one device and persists it. Every action on that device already
	/// holding a code equal to code is first cleared to None in both the table and PlayerPrefs.
	/// Example: setting Drop to F on the keyboard clears Use (default F) and saves None under its
	/// key, then saves F for Drop. Rebinding an action to its own code clears and restores it.
	/// </summary>
	public void SetKeyCode(InputAction action, VirtualKeyCode code, InputDeviceType device, GamePadType gpType = GamePadType.None)
	{
		if (!GetAssignableActions().Contains(action))
		{
			Debug.LogError("Can't assign action " + action);
			return;
		}
		List<InputAction> list;
		switch (device)
		{
		case InputDeviceType.Keyboard:
			list = new List<InputAction>();
			// Matches are collected first and changed after the loop, because writing to a
			// Dictionary while enumerating it throws InvalidOperationException.
			foreach (KeyValuePair<InputAction, VirtualKeyCode> mainKeyboardKey in m_MainKeyboardKeys)
			{
				if (mainKeyboardKey.Value.Equals(code))
				{
					list.Add(mainKeyboardKey.Key);
				}
			}
			{
				foreach (InputAction boundAction in list)
				{
					// The list can include Console or Back, which lose their code here although
					// SetKeyCode cannot assign them.
					PlayerPrefs.SetInt(PlayerPrefsKeyKeyboard(boundAction), VirtualKeyCode.None.IntCode);
					m_MainKeyboardKeys[boundAction] = VirtualKeyCode.None;
				}
				PlayerPrefs.SetInt(PlayerPrefsKeyKeyboard(action), code.IntCode);
				m_MainKeyboardKeys[action] = code;
				try
				{
					// Keyboard changes raise SingleKeyBindingUpdated with the action only, while
					// gamepad changes raise KeyBindingsUpdated; a handler that throws is logged,
					// not rethrown.
					this.SingleKeyBindingUpdated(action);
				}
				catch (Exception ex2)
				{
					Debug.LogError(ex2.Message);
				}
				break;
			}
		case InputDeviceType.GamePad:
			switch (gpType)
			{
			case GamePadType.Xbox:
			{
				list = new List<InputAction>();
				foreach (KeyValuePair<InputAction, VirtualKeyCode> mainXBoxKey in m_MainXBoxKeys)
				{
					if (mainXBoxKey.Value.Equals(code))
					{
						list.Add(mainXBoxKey.Key);
					}
				}
				foreach (InputAction boundAction in list)
				{
					// Gamepad keys use PlayerPrefsKeyGamePad, which LoadKeyCode reads.
					PlayerPrefs.SetInt(PlayerPrefsKeyGamePad(gpType, boundAction), VirtualKeyCode.None.IntCode);
					m_MainXBoxKeys[boundAction] = VirtualKeyCode.None;
				}
				PlayerPrefs.SetInt(PlayerPrefsKeyGamePad(gpType, action), code.IntCode);
				m_MainXBoxKeys[action] = code;
				break;
			}
			case GamePadType.PS4:
			{
				list = new List<InputAction>();
				foreach (KeyValuePair<InputAction, VirtualKeyCode> mainDShockKey in m_MainDShockKeys)
				{
					if (mainDShockKey.Value.Equals(code))
					{
						list.Add(mainDShockKey.Key);
					}
				}
				foreach (InputAction boundAction in list)
				{
					PlayerPrefs.SetInt(PlayerPrefsKeyGamePad(gpType, boundAction), VirtualKeyCode.None.IntCode);
					m_MainDShockKeys[boundAction] = VirtualKeyCode.None;
				}
				PlayerPrefs.SetInt(PlayerPrefsKeyGamePad(gpType, action), code.IntCode);
				m_MainDShockKeys[action] = code;
				break;
			}
			default:
				Debug.LogError("Unknown GamePad Type");
				// An unknown pad changes nothing and raises no event.
				return;
			}
			try
			{
				this.KeyBindingsUpdated();
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.Message);
			}
			break;
		}
	}
}
