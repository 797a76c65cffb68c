/*
 * Maps a key code and input device to the sprite shown in on-screen key hints, using lists filled
 * in the Inspector on this asset. GetIcon picks a list by device, and for gamepads also by
 * GamePadType, then returns the first entry whose enum value equals the key's IntCode. PS4 lookups
 * add 200 to the code first, and GetFakeDShockIcon searches its own list with no offset. A null
 * key, a missing entry or a GamePadType of None returns null, and an unknown device or gamepad
 * type also logs an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
	[CreateAssetMenu(fileName = "KeyHintIconStorage", menuName = "UI/Data/KeyHintIconStorage")]
	public class KeyHintIconStorage : ScriptableObject
	{
		/// <summary>
		/// Serializable so Unity can store and edit these pairs inside the lists below.
		/// </summary>
		[Serializable]
		private class KeyHintIcon
		{
			public VisualKeyCode KeyCode;

			public Sprite Icon;
		}

		/// <summary>
		/// Values are compared as ints with VirtualKeyCode.IntCode, and Unity stores enum fields as
		/// their numbers. Renumbering a member would change which entries already saved in the
		/// asset match. DShock values sit 200 above the Box range, for example BoxA 330 and
		/// DShockSquare 530, which is the offset GetIcon relies on.
		/// </summary>
		private enum VisualKeyCode
		{
			None = 0,
			A = 97,
			B = 98,
			C = 99,
			D = 100,
			E = 101,
			F = 102,
			G = 103,
			H = 104,
			I = 105,
			J = 106,
			K = 107,
			L = 108,
			M = 109,
			N = 110,
			O = 111,
			P = 112,
			Q = 113,
			R = 114,
			S = 115,
			T = 116,
			U = 117,
			V = 118,
			W = 119,
			X = 120,
			Y = 121,
			Z = 122,
			RightShift = 303,
			LeftShift = 304,
			RightControl = 305,
			LeftControl = 306,
			RightAlt = 307,
			LeftAlt = 308,
			Backspace = 8,
			Tab = 9,
			Return = 13,
			Escape = 27,
			Space = 32,
			BackQuote = 96,
			Keypad0 = 256,
			Keypad1 = 257,
			Keypad2 = 258,
			Keypad3 = 259,
			Keypad4 = 260,
			Keypad5 = 261,
			Keypad6 = 262,
			Keypad7 = 263,
			Keypad8 = 264,
			Keypad9 = 265,
			KeypadPeriod = 266,
			KeypadDivide = 267,
			KeypadMultiply = 268,
			KeypadMinus = 269,
			KeypadPlus = 270,
			KeypadEnter = 271,
			KeypadEquals = 272,
			UpArrow = 273,
			DownArrow = 274,
			RightArrow = 275,
			LeftArrow = 276,
			Mouse0 = 323,
			Mouse1 = 324,
			Mouse2 = 325,
			Mouse3 = 326,
			Mouse4 = 327,
			Mouse5 = 328,
			Mouse6 = 329,
			BoxA = 330,
			BoxB = 331,
			BoxX = 332,
			BoxY = 333,
			BoxLB = 334,
			BoxRB = 335,
			BoxView = 336,
			BoxMenu = 337,
			BoxLeftStickClick = 338,
			BoxRightStickClick = 339,
			BoxDPadUp = 401,
			BoxDPadDown = 402,
			BoxDPadRight = 403,
			BoxDPadLeft = 404,
			BoxLeftStickUp = 405,
			BoxLeftStickDown = 406,
			BoxLeftStickRight = 407,
			BoxLeftStickLeft = 408,
			BoxRightStickUp = 409,
			BoxRightStickDown = 410,
			BoxRightStickRight = 411,
			BoxRightStickLeft = 412,
			BoxRightTrigger = 413,
			BoxLeftTrigger = 414,
			DShockSquare = 530,
			DShockCross = 531,
			DShockCircle = 532,
			DShockTriangle = 533,
			DShockL1 = 534,
			DShockR1 = 535,
			DShockL2asButton = 536,
			DShockR2asButton = 537,
			DShockShare = 538,
			DShockOption = 539,
			DShockLeftStickClick = 540,
			DShockRightStickClick = 541,
			DShockPSButton = 542,
			DShockTouchpadClick = 543,
			DShockDPadUp = 601,
			DShockDPadDown = 602,
			DShockDPadRight = 603,
			DShockDPadLeft = 604,
			DShockLeftStickUp = 605,
			DShockLeftStickDown = 606,
			DShockLeftStickRight = 607,
			DShockLeftStickLeft = 608,
			DShockRightStickUp = 609,
			DShockRightStickDown = 610,
			DShockRightStickRight = 611,
			DShockRightStickLeft = 612
		}

		[SerializeField]
		private List<KeyHintIcon> m_KeyboardIcons;

		[SerializeField]
		private List<KeyHintIcon> m_XboxIcons;

		[SerializeField]
		private List<KeyHintIcon> m_DShockIcons;

		[SerializeField]
		private List<KeyHintIcon> m_FakeDShockIcons;

		/// <summary>
		/// Lookups are linear FirstOrDefault scans, so if a list holds the same code twice only the
		/// earlier entry is ever returned.
		/// </summary>
		public Sprite GetIcon(VirtualKeyCode keyCode, InputDeviceType device, GamePadType gpType = GamePadType.None)
		{
			if (keyCode == null)
			{
				return null;
			}
			switch (device)
			{
			case InputDeviceType.Keyboard:
			{
				KeyHintIcon keyHintIcon2 = m_KeyboardIcons.FirstOrDefault((KeyHintIcon i) => (int)i.KeyCode == keyCode.IntCode);
				if (keyHintIcon2 != null)
				{
					return keyHintIcon2.Icon;
				}
				return null;
			}
			case InputDeviceType.GamePad:
				switch (gpType)
				{
				// A gamepad with no type returns null quietly, without the error the default
				// branch logs.
				case GamePadType.None:
					return null;
				case GamePadType.Xbox:
				{
					KeyHintIcon keyHintIcon3 = m_XboxIcons.FirstOrDefault((KeyHintIcon i) => (int)i.KeyCode == keyCode.IntCode);
					if (keyHintIcon3 != null)
					{
						return keyHintIcon3.Icon;
					}
					return null;
				}
				case GamePadType.PS4:
				{
					// The +200 shifts a Box-range code into the DShock range. A key whose IntCode
					// is 330 is matched against the entry stored as 530.
					KeyHintIcon keyHintIcon = m_DShockIcons.FirstOrDefault((KeyHintIcon i) => (int)i.KeyCode == keyCode.IntCode + 200);
					if (keyHintIcon != null)
					{
						return keyHintIcon.Icon;
					}
					return null;
				}
				default:
					Debug.LogError("Unknown GamePadType: " + gpType);
					return null;
				}
			default:
				Debug.LogError("Unknown Device: " + device);
				return null;
			}
		}

		/// <summary>
		/// Unlike the PS4 branch of GetIcon, no offset is added, so entries in m_FakeDShockIcons
		/// must store the key's IntCode itself.
		/// </summary>
		public Sprite GetFakeDShockIcon(VirtualKeyCode keyCode)
		{
			if (keyCode == null)
			{
				return null;
			}
			KeyHintIcon keyHintIcon = m_FakeDShockIcons.FirstOrDefault((KeyHintIcon i) => (int)i.KeyCode == keyCode.IntCode);
			if (keyHintIcon != null)
			{
				return keyHintIcon.Icon;
			}
			return null;
		}
	}
}
