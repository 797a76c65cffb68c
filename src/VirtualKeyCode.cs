/*
 * Defines the shared face of every bindable input: a code number, held, pressed and released
 * queries, and a display hint. It also builds one shared static instance for each supported
 * keyboard key, mouse button, joystick button and gamepad axis direction. Keys and plain buttons
 * are SimpleKeyCode wrappers; stick, pad and trigger directions are AxisKeyCode objects, with
 * hand-picked numbers 401 to 412 for each pad set plus 413 and 414 for the triggers. Three
 * iterators list the instances in a fixed order, and Get scans the full list to turn a stored
 * number back into an instance. Equality goes by number, not by object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class VirtualKeyCode
{
	#region Abstract events

	/// <summary>
	/// Each subclass answers these from Unity's Input: released, held and newly pressed.
	/// SimpleKeyCode forwards to Unity's per-frame key checks. AxisKeyCode compares against its own
	/// previous call, so for axis entries each call changes what the next one returns.
	/// </summary>
	public abstract bool GetKeyUp	();
	public abstract bool GetKey	();
	public abstract bool GetKeyDown	();

	#endregion

	/// <summary>
	/// Equality and Get go by this number. SimpleKeyCode uses its KeyCode's enum value and
	/// AxisKeyCode the number passed in. It is not unique: BoxA, DShockSquare and JoystickButton0
	/// all carry the value of KeyCode.JoystickButton0.
	/// </summary>
	public readonly int IntCode;

	/// <summary>
	/// Subclasses choose the number; nothing here checks it against codes already in use.
	/// </summary>
	public VirtualKeyCode(int code)
	{
		IntCode = code;
	}

	/// <summary>
	/// Equal when both are the same object or both null, or when both are non-null with the same
	/// IntCode. The casts to object keep the null tests from calling this operator again. Example:
	/// BoxDPadUp == DShockDPadUp is true, since both carry 401, even though they read different
	/// axes.
	/// </summary>
	public static bool operator ==(VirtualKeyCode left, VirtualKeyCode right)
	{
		if (System.Object.ReferenceEquals(left, right))
		{
			return true;
		}

		if (((object)left == null) || ((object)right == null))
		{
			return false;
		}

		return left.IntCode == right.IntCode;
	}

	/// <summary>
	/// Defined as the negation of ==, so the same number rule and null handling apply.
	/// </summary>
	public static bool operator !=(VirtualKeyCode left, VirtualKeyCode right)
	{
		return !(left == right);
	}

	/// <summary>
	/// Yields the keyboard keys, the mouse buttons and None as the shared static instances, in a
	/// fixed order. Each enumeration runs the list again from the start; nothing is cached. Because
	/// the mouse entries are included, a loop over this list that looks for a pressed key also
	/// catches mouse clicks.
	/// </summary>
	public static IEnumerable<VirtualKeyCode> AllKeyboardKeyCodes
	{
		get
		{
			// None comes first in this list and in AllKeyCodes.
			yield return None;

			yield return A;
			yield return B;
			yield return C;
			yield return D;
			yield return E;
			yield return F;
			yield return G;
			yield return H;
			yield return I;
			yield return J;
			yield return K;
			yield return L;
			yield return M;
			yield return N;
			yield return O;
			yield return P;
			yield return Q;
			yield return R;
			yield return S;
			yield return T;
			yield return U;
			yield return V;
			yield return W;
			yield return X;
			yield return Y;
			yield return Z;

			// Left and right modifiers are separate entries with separate codes, so a binding to
			// one does not match the other.
			yield return RightShift;
			yield return LeftShift;

			yield return RightControl;
			yield return LeftControl;
			
			yield return RightAlt;
			yield return LeftAlt;

			yield return Backspace;
			yield return Tab;
			yield return Return;
			yield return Escape;
			yield return Space;
			yield return BackQuote;

			yield return Keypad0;
			yield return Keypad1;
			yield return Keypad2;
			yield return Keypad3;
			yield return Keypad4;
			yield return Keypad5;
			yield return Keypad6;
			yield return Keypad7;
			yield return Keypad8;
			yield return Keypad9;
			yield return KeypadPeriod;
			yield return KeypadDivide;
			yield return KeypadMultiply;
			yield return KeypadMinus;
			yield return KeypadPlus;
			yield return KeypadEnter;
			yield return KeypadEquals;

			yield return AlphaKey0;
			yield return AlphaKey1;
			yield return AlphaKey2;
			yield return AlphaKey3;
			yield return AlphaKey4;
			yield return AlphaKey5;
			yield return AlphaKey6;
			yield return AlphaKey7;
			yield return AlphaKey8;
			yield return AlphaKey9;

			yield return UpArrow;
			yield return DownArrow;
			yield return RightArrow;
			yield return LeftArrow;			

			// Mouse0 to Mouse6 are SimpleKeyCode entries too, read through Input.GetKey like any
			// key.
			yield return Mouse0;
			yield return Mouse1;
			yield return Mouse2;
			yield return Mouse3;
			yield return Mouse4;
			yield return Mouse5;
			yield return Mouse6;
		}
	}

	/// <summary>
	/// Yields only the gamepad entries: the generic joystick buttons, then the Box set, then the
	/// DShock set. Several of these entries share one IntCode, so anything that matches by IntCode
	/// or by == cannot tell them apart.
	/// </summary>
	public static IEnumerable<VirtualKeyCode> AllGamepadKeyCodes
	{
		get
		{
			yield return JoystickButton0;
			yield return JoystickButton1;
			yield return JoystickButton2;
			yield return JoystickButton3;
			yield return JoystickButton4;
			yield return JoystickButton5;
			yield return JoystickButton6;
			yield return JoystickButton7;
			yield return JoystickButton8;
			yield return JoystickButton9;
			yield return JoystickButton10;
			yield return JoystickButton11;
			yield return JoystickButton12;
			yield return JoystickButton13;
			yield return JoystickButton14;
			yield return JoystickButton15;
			yield return JoystickButton16;
			yield return JoystickButton17;
			yield return JoystickButton18;
			yield return JoystickButton19;
			
			// Each direction of a pad or stick is its own AxisKeyCode entry with its own code, so
			// up and down on one stick bind separately even though they read one axis.
			yield return BoxDPadUp;
			yield return BoxDPadDown;
			yield return BoxDPadRight;
			yield return BoxDPadLeft;

			yield return BoxLeftStickUp;
			yield return BoxLeftStickDown;
			yield return BoxLeftStickRight;
			yield return BoxLeftStickLeft;

			yield return BoxRightStickUp;
			yield return BoxRightStickDown;
			yield return BoxRightStickRight;
			yield return BoxRightStickLeft;

			// Triggers count as held once their axis reading passes 0.5; they have no negative
			// direction.
			yield return BoxRightTrigger;
			yield return BoxLeftTrigger;

			// These Box buttons are separate objects over JoystickButton0 to JoystickButton9, so
			// iterating this list yields each of those buttons twice, once generic and once as
			// Box.
			yield return BoxA;
			yield return BoxB;
			yield return BoxX;
			yield return BoxY;
			yield return BoxLB;
			yield return BoxRB;
			yield return BoxView;
			yield return BoxMenu;

			yield return BoxLeftStickClick;
			yield return BoxRightStickClick;

			// The DShock buttons wrap the same button numbers again in a different layout, so
			// these button numbers can appear a third time in this list.
			yield return DShockSquare;
			yield return DShockCross;
			yield return DShockCircle;
			yield return DShockTriangle;

			yield return DShockL1;
			yield return DShockR1;
			yield return DShockL2asButton;
			yield return DShockR2asButton;

			yield return DShockShare;
			yield return DShockOption;

			yield return DShockLeftStickClick;
			yield return DShockRightStickClick;

			yield return DShockPSButton;
			yield return DShockTouchpadClick;

			// The DShock axis block mirrors the Box one direction for direction, but reads
			// DS-prefixed axes instead of GP ones.
			yield return DShockDPadUp;
			yield return DShockDPadDown;
			yield return DShockDPadRight;
			yield return DShockDPadLeft;

			yield return DShockLeftStickUp;
			yield return DShockLeftStickDown;
			yield return DShockLeftStickRight;
			yield return DShockLeftStickLeft;

			yield return DShockRightStickUp;
			yield return DShockRightStickDown;
			yield return DShockRightStickRight;
			yield return DShockRightStickLeft;
		}
	}

	/// <summary>
	/// Every entry of AllKeyboardKeyCodes followed by every entry of AllGamepadKeyCodes, written
	/// out again in the same order. Get searches only this list, so an instance must appear here to
	/// be found. Its position also decides which of several equal codes Get returns.
	/// </summary>
	public static IEnumerable<VirtualKeyCode> AllKeyCodes
	{
		get
		{
			yield return None;

			yield return A;
			yield return B;
			yield return C;
			yield return D;
			yield return E;
			yield return F;
			yield return G;
			yield return H;
			yield return I;
			yield return J;
			yield return K;
			yield return L;
			yield return M;
			yield return N;
			yield return O;
			yield return P;
			yield return Q;
			yield return R;
			yield return S;
			yield return T;
			yield return U;
			yield return V;
			yield return W;
			yield return X;
			yield return Y;
			yield return Z;

			yield return RightShift;
			yield return LeftShift;

			yield return RightControl;
			yield return LeftControl;
			
			yield return RightAlt;
			yield return LeftAlt;

			yield return Backspace;
			yield return Tab;
			yield return Return;
			yield return Escape;
			yield return Space;
			yield return BackQuote;

			yield return Keypad0;
			yield return Keypad1;
			yield return Keypad2;
			yield return Keypad3;
			yield return Keypad4;
			yield return Keypad5;
			yield return Keypad6;
			yield return Keypad7;
			yield return Keypad8;
			yield return Keypad9;
			yield return KeypadPeriod;
			yield return KeypadDivide;
			yield return KeypadMultiply;
			yield return KeypadMinus;
			yield return KeypadPlus;
			yield return KeypadEnter;
			yield return KeypadEquals;

			yield return AlphaKey0;
			yield return AlphaKey1;
			yield return AlphaKey2;
			yield return AlphaKey3;
			yield return AlphaKey4;
			yield return AlphaKey5;
			yield return AlphaKey6;
			yield return AlphaKey7;
			yield return AlphaKey8;
			yield return AlphaKey9;

			yield return UpArrow;
			yield return DownArrow;
			yield return RightArrow;
			yield return LeftArrow;			

			yield return Mouse0;
			yield return Mouse1;
			yield return Mouse2;
			yield return Mouse3;
			yield return Mouse4;
			yield return Mouse5;
			yield return Mouse6;

			// Because the generic joystick buttons come before the Box and DShock ones, Get on a
			// shared button code returns the generic instance. For example, the value of
			// KeyCode.JoystickButton0 yields JoystickButton0, not BoxA or DShockSquare.
			yield return JoystickButton0;
			yield return JoystickButton1;
			yield return JoystickButton2;
			yield return JoystickButton3;
			yield return JoystickButton4;
			yield return JoystickButton5;
			yield return JoystickButton6;
			yield return JoystickButton7;
			yield return JoystickButton8;
			yield return JoystickButton9;
			yield return JoystickButton10;
			yield return JoystickButton11;
			yield return JoystickButton12;
			yield return JoystickButton13;
			yield return JoystickButton14;
			yield return JoystickButton15;
			yield return JoystickButton16;
			yield return JoystickButton17;
			yield return JoystickButton18;
			yield return JoystickButton19;
			
			// Box axis directions come before the DShock ones here, which is why Get favours the
			// Box instance for each shared code.
			yield return BoxDPadUp;
			yield return BoxDPadDown;
			yield return BoxDPadRight;
			yield return BoxDPadLeft;

			yield return BoxLeftStickUp;
			yield return BoxLeftStickDown;
			yield return BoxLeftStickRight;
			yield return BoxLeftStickLeft;

			yield return BoxRightStickUp;
			yield return BoxRightStickDown;
			yield return BoxRightStickRight;
			yield return BoxRightStickLeft;

			yield return BoxRightTrigger;
			yield return BoxLeftTrigger;

			yield return BoxA;
			yield return BoxB;
			yield return BoxX;
			yield return BoxY;
			yield return BoxLB;
			yield return BoxRB;
			yield return BoxView;
			yield return BoxMenu;

			yield return BoxLeftStickClick;
			yield return BoxRightStickClick;

			yield return DShockSquare;
			yield return DShockCross;
			yield return DShockCircle;
			yield return DShockTriangle;

			yield return DShockL1;
			yield return DShockR1;
			yield return DShockL2asButton;
			yield return DShockR2asButton;

			yield return DShockShare;
			yield return DShockOption;

			yield return DShockLeftStickClick;
			yield return DShockRightStickClick;

			yield return DShockPSButton;
			yield return DShockTouchpadClick;

			yield return DShockDPadUp;
			yield return DShockDPadDown;
			yield return DShockDPadRight;
			yield return DShockDPadLeft;

			yield return DShockLeftStickUp;
			yield return DShockLeftStickDown;
			yield return DShockLeftStickRight;
			yield return DShockLeftStickLeft;

			yield return DShockRightStickUp;
			yield return DShockRightStickDown;
			yield return DShockRightStickRight;
			yield return DShockRightStickLeft;
		}
	}

	/// <summary>
	/// Turns a stored number back into a shared instance. It scans AllKeyCodes from the start,
	/// walking up to 147 entries per call, and takes the first entry whose IntCode matches.
	/// Example: Get(413) returns BoxRightTrigger. A number that no entry carries, such as 415,
	/// throws instead of returning null.
	/// </summary>
	public static VirtualKeyCode Get(int code)
	{
		var result = AllKeyCodes.FirstOrDefault(keyCode => keyCode.IntCode == code);
		// This == goes through the overloaded operator. With a null result both sides are null, so
		// ReferenceEquals is true and the throw is reached.
		if (result == null)
		{
			// Callers that want to survive an unknown code must catch ArgumentNullException, the
			// type thrown here.
			throw new ArgumentNullException("Trying to get unknown VurtualKeyCode by IntCode:" + code);
		}

		return result;
	}

	/// <summary>
	/// Text for showing a binding. SimpleKeyCode gives its KeyCode's enum name; AxisKeyCode gives
	/// the label passed to its constructor, such as "D. PAD UP".
	/// </summary>
	public abstract string Hint { get; }

	#region Key Codes

	/// <summary>
	/// Each entry below is built once, when the class is first used, and shared by every caller.
	/// For AxisKeyCode entries the last-reading state is shared too, so when two callers poll
	/// GetKeyDown on one instance in the same frame, only the first sees the press.
	/// </summary>
	public static SimpleKeyCode None		= new SimpleKeyCode(KeyCode.None);

	/// <summary>
	/// Letters use Unity's KeyCode members, so each IntCode equals (int)KeyCode.A and the like.
	/// </summary>
	public static SimpleKeyCode A 			= new SimpleKeyCode(KeyCode.A);
	public static SimpleKeyCode B 			= new SimpleKeyCode(KeyCode.B);
	public static SimpleKeyCode C			= new SimpleKeyCode(KeyCode.C);
	public static SimpleKeyCode D 			= new SimpleKeyCode(KeyCode.D);
	public static SimpleKeyCode E 			= new SimpleKeyCode(KeyCode.E);
	public static SimpleKeyCode F 			= new SimpleKeyCode(KeyCode.F);
	public static SimpleKeyCode G 			= new SimpleKeyCode(KeyCode.G);
	public static SimpleKeyCode H 			= new SimpleKeyCode(KeyCode.H);
	public static SimpleKeyCode I 			= new SimpleKeyCode(KeyCode.I);
	public static SimpleKeyCode J 			= new SimpleKeyCode(KeyCode.J);
	public static SimpleKeyCode K 			= new SimpleKeyCode(KeyCode.K);
	public static SimpleKeyCode L 			= new SimpleKeyCode(KeyCode.L);
	public static SimpleKeyCode M 			= new SimpleKeyCode(KeyCode.M);
	public static SimpleKeyCode N 			= new SimpleKeyCode(KeyCode.N);
	public static SimpleKeyCode O 			= new SimpleKeyCode(KeyCode.O);
	public static SimpleKeyCode P 			= new SimpleKeyCode(KeyCode.P);
	public static SimpleKeyCode Q 			= new SimpleKeyCode(KeyCode.Q);
	public static SimpleKeyCode R 			= new SimpleKeyCode(KeyCode.R);
	public static SimpleKeyCode S 			= new SimpleKeyCode(KeyCode.S);
	public static SimpleKeyCode T 			= new SimpleKeyCode(KeyCode.T);
	public static SimpleKeyCode U 			= new SimpleKeyCode(KeyCode.U);
	public static SimpleKeyCode V 			= new SimpleKeyCode(KeyCode.V);
	public static SimpleKeyCode W 			= new SimpleKeyCode(KeyCode.W);
	public static SimpleKeyCode X 			= new SimpleKeyCode(KeyCode.X);
	public static SimpleKeyCode Y 			= new SimpleKeyCode(KeyCode.Y);
	public static SimpleKeyCode Z 			= new SimpleKeyCode(KeyCode.Z);

	public static SimpleKeyCode RightShift	= new SimpleKeyCode(KeyCode.RightShift);
	public static SimpleKeyCode LeftShift	= new SimpleKeyCode(KeyCode.LeftShift);

	public static SimpleKeyCode RightControl= new SimpleKeyCode(KeyCode.RightControl);
	public static SimpleKeyCode LeftControl	= new SimpleKeyCode(KeyCode.LeftControl);
	
	public static SimpleKeyCode RightAlt	= new SimpleKeyCode(KeyCode.RightAlt);
	public static SimpleKeyCode LeftAlt		= new SimpleKeyCode(KeyCode.LeftAlt);

	public static SimpleKeyCode Backspace	= new SimpleKeyCode(KeyCode.Backspace);
	public static SimpleKeyCode Tab			= new SimpleKeyCode(KeyCode.Tab);
	public static SimpleKeyCode Return		= new SimpleKeyCode(KeyCode.Return);
	public static SimpleKeyCode Escape		= new SimpleKeyCode(KeyCode.Escape);
	public static SimpleKeyCode Space		= new SimpleKeyCode(KeyCode.Space);
	public static SimpleKeyCode BackQuote	= new SimpleKeyCode(KeyCode.BackQuote);

	/// <summary>
	/// The keypad digits and the AlphaKey digits are different KeyCode members, so keypad 1 and the
	/// top-row 1 are separate bindings.
	/// </summary>
	public static SimpleKeyCode Keypad0		= new SimpleKeyCode(KeyCode.Keypad0);
	public static SimpleKeyCode Keypad1		= new SimpleKeyCode(KeyCode.Keypad1);
	public static SimpleKeyCode Keypad2		= new SimpleKeyCode(KeyCode.Keypad2);
	public static SimpleKeyCode Keypad3		= new SimpleKeyCode(KeyCode.Keypad3);
	public static SimpleKeyCode Keypad4		= new SimpleKeyCode(KeyCode.Keypad4);
	public static SimpleKeyCode Keypad5		= new SimpleKeyCode(KeyCode.Keypad5);
	public static SimpleKeyCode Keypad6		= new SimpleKeyCode(KeyCode.Keypad6);
	public static SimpleKeyCode Keypad7		= new SimpleKeyCode(KeyCode.Keypad7);
	public static SimpleKeyCode Keypad8		= new SimpleKeyCode(KeyCode.Keypad8);
	public static SimpleKeyCode Keypad9		= new SimpleKeyCode(KeyCode.Keypad9);			
	public static SimpleKeyCode KeypadPeriod= new SimpleKeyCode(KeyCode.KeypadPeriod);			
	public static SimpleKeyCode KeypadDivide= new SimpleKeyCode(KeyCode.KeypadDivide);
	public static SimpleKeyCode KeypadMultiply= new SimpleKeyCode(KeyCode.KeypadMultiply);
	public static SimpleKeyCode KeypadMinus	= new SimpleKeyCode(KeyCode.KeypadMinus);
	public static SimpleKeyCode KeypadPlus	= new SimpleKeyCode(KeyCode.KeypadPlus);
	public static SimpleKeyCode KeypadEnter	= new SimpleKeyCode(KeyCode.KeypadEnter);
	public static SimpleKeyCode KeypadEquals= new SimpleKeyCode(KeyCode.KeypadEquals);

	public static SimpleKeyCode AlphaKey0	= new SimpleKeyCode(KeyCode.Alpha0);
	public static SimpleKeyCode AlphaKey1	= new SimpleKeyCode(KeyCode.Alpha1);
	public static SimpleKeyCode AlphaKey2	= new SimpleKeyCode(KeyCode.Alpha2);
	public static SimpleKeyCode AlphaKey3	= new SimpleKeyCode(KeyCode.Alpha3);
	public static SimpleKeyCode AlphaKey4	= new SimpleKeyCode(KeyCode.Alpha4);
	public static SimpleKeyCode AlphaKey5	= new SimpleKeyCode(KeyCode.Alpha5);
	public static SimpleKeyCode AlphaKey6	= new SimpleKeyCode(KeyCode.Alpha6);
	public static SimpleKeyCode AlphaKey7	= new SimpleKeyCode(KeyCode.Alpha7);
	public static SimpleKeyCode AlphaKey8	= new SimpleKeyCode(KeyCode.Alpha8);
	public static SimpleKeyCode AlphaKey9	= new SimpleKeyCode(KeyCode.Alpha9);

	public static SimpleKeyCode UpArrow		= new SimpleKeyCode(KeyCode.UpArrow);
	public static SimpleKeyCode DownArrow	= new SimpleKeyCode(KeyCode.DownArrow);
	public static SimpleKeyCode RightArrow	= new SimpleKeyCode(KeyCode.RightArrow);
	public static SimpleKeyCode LeftArrow	= new SimpleKeyCode(KeyCode.LeftArrow);

	public static SimpleKeyCode Mouse0		= new SimpleKeyCode(KeyCode.Mouse0);
	public static SimpleKeyCode Mouse1		= new SimpleKeyCode(KeyCode.Mouse1);
	public static SimpleKeyCode Mouse2		= new SimpleKeyCode(KeyCode.Mouse2);
	public static SimpleKeyCode Mouse3		= new SimpleKeyCode(KeyCode.Mouse3);
	public static SimpleKeyCode Mouse4		= new SimpleKeyCode(KeyCode.Mouse4);
	public static SimpleKeyCode Mouse5		= new SimpleKeyCode(KeyCode.Mouse5);
	public static SimpleKeyCode Mouse6		= new SimpleKeyCode(KeyCode.Mouse6);

	/// <summary>
	/// Generic joystick buttons. Later fields wrap these same KeyCode members, so several fields
	/// compare equal to each entry here.
	/// </summary>
	public static SimpleKeyCode JoystickButton0 = new SimpleKeyCode(KeyCode.JoystickButton0);
	public static SimpleKeyCode JoystickButton1 = new SimpleKeyCode(KeyCode.JoystickButton1);
	public static SimpleKeyCode JoystickButton2 = new SimpleKeyCode(KeyCode.JoystickButton2);
	public static SimpleKeyCode JoystickButton3 = new SimpleKeyCode(KeyCode.JoystickButton3);
	public static SimpleKeyCode JoystickButton4 = new SimpleKeyCode(KeyCode.JoystickButton4);
	public static SimpleKeyCode JoystickButton5 = new SimpleKeyCode(KeyCode.JoystickButton5);
	public static SimpleKeyCode JoystickButton6 = new SimpleKeyCode(KeyCode.JoystickButton6);
	public static SimpleKeyCode JoystickButton7 = new SimpleKeyCode(KeyCode.JoystickButton7);
	public static SimpleKeyCode JoystickButton8 = new SimpleKeyCode(KeyCode.JoystickButton8);
	public static SimpleKeyCode JoystickButton9 = new SimpleKeyCode(KeyCode.JoystickButton9);
	public static SimpleKeyCode JoystickButton10 = new SimpleKeyCode(KeyCode.JoystickButton10);
	public static SimpleKeyCode JoystickButton11 = new SimpleKeyCode(KeyCode.JoystickButton11);
	public static SimpleKeyCode JoystickButton12 = new SimpleKeyCode(KeyCode.JoystickButton12);
	public static SimpleKeyCode JoystickButton13 = new SimpleKeyCode(KeyCode.JoystickButton13);
	public static SimpleKeyCode JoystickButton14 = new SimpleKeyCode(KeyCode.JoystickButton14);
	public static SimpleKeyCode JoystickButton15 = new SimpleKeyCode(KeyCode.JoystickButton15);
	public static SimpleKeyCode JoystickButton16 = new SimpleKeyCode(KeyCode.JoystickButton16);
	public static SimpleKeyCode JoystickButton17 = new SimpleKeyCode(KeyCode.JoystickButton17);
	public static SimpleKeyCode JoystickButton18 = new SimpleKeyCode(KeyCode.JoystickButton18);
	public static SimpleKeyCode JoystickButton19 = new SimpleKeyCode(KeyCode.JoystickButton19);

	/// <summary>
	/// Each axis entry takes a hand-picked code, a direction, the Input Manager axis name it reads
	/// and a display label. The axis name must exist in the project's input settings for
	/// Input.GetAxis to read it.
	/// </summary>
	public static AxisKeyCode BoxDPadUp		= new AxisKeyCode(401, AxisKeyCode.AxisDirection.Positive,	"GPDPadVertical",		"D. PAD UP");
	/// <summary>
	/// Down reads the same axis as Up with the Negative direction: it is held when the reading is
	/// below -0.5, while Up needs a reading above 0.5.
	/// </summary>
	public static AxisKeyCode BoxDPadDown	= new AxisKeyCode(402, AxisKeyCode.AxisDirection.Negative,	"GPDPadVertical",		"D. PAD DOWN");
	public static AxisKeyCode BoxDPadRight	= new AxisKeyCode(403, AxisKeyCode.AxisDirection.Positive,	"GPDPadHorizontal",		"D. PAD RIGHT");
	public static AxisKeyCode BoxDPadLeft	= new AxisKeyCode(404, AxisKeyCode.AxisDirection.Negative,	"GPDPadHorizontal",		"D. PAD LEFT");

	public static AxisKeyCode BoxLeftStickUp	= new AxisKeyCode(405, AxisKeyCode.AxisDirection.Positive,	"GPLeftStickVertical",		"L. STICK UP");
	public static AxisKeyCode BoxLeftStickDown	= new AxisKeyCode(406, AxisKeyCode.AxisDirection.Negative,	"GPLeftStickVertical",		"L. STICK DOWN");
	public static AxisKeyCode BoxLeftStickRight	= new AxisKeyCode(407, AxisKeyCode.AxisDirection.Positive,	"GPLeftStickHorizontal",	"L. STICK RIGHT");
	public static AxisKeyCode BoxLeftStickLeft	= new AxisKeyCode(408, AxisKeyCode.AxisDirection.Negative,	"GPLeftStickHorizontal",	"L. STICK LEFT");
	
	public static AxisKeyCode BoxRightStickUp	= new AxisKeyCode(409, AxisKeyCode.AxisDirection.Positive,	"GPRightStickVertical",		"R. STICK UP");
	public static AxisKeyCode BoxRightStickDown	= new AxisKeyCode(410, AxisKeyCode.AxisDirection.Negative,	"GPRightStickVertical",		"R. STICK DOWN");
	public static AxisKeyCode BoxRightStickRight= new AxisKeyCode(411, AxisKeyCode.AxisDirection.Positive,	"GPRightStickHorizontal",	"R. STICK RIGHT");
	public static AxisKeyCode BoxRightStickLeft	= new AxisKeyCode(412, AxisKeyCode.AxisDirection.Negative,	"GPRightStickHorizontal",	"R. STICK LEFT");

	/// <summary>
	/// Both triggers use Positive on their own axes, GPRT and GPLT, with codes 413 and 414, which
	/// no DShock entry repeats.
	/// </summary>
	public static AxisKeyCode BoxRightTrigger	= new AxisKeyCode(413, AxisKeyCode.AxisDirection.Positive,	"GPRT",						"R. TRIGGER");
	public static AxisKeyCode BoxLeftTrigger	= new AxisKeyCode(414, AxisKeyCode.AxisDirection.Positive,	"GPLT",						"L. TRIGGER");

	/// <summary>
	/// BoxA to BoxRightStickClick map to buttons 0 to 9 in order. Their Hint is the KeyCode name,
	/// so BoxA shows JoystickButton0 rather than a face label.
	/// </summary>
	public static SimpleKeyCode BoxA 		= new SimpleKeyCode(KeyCode.JoystickButton0);
	public static SimpleKeyCode BoxB 		= new SimpleKeyCode(KeyCode.JoystickButton1);
	public static SimpleKeyCode BoxX 		= new SimpleKeyCode(KeyCode.JoystickButton2);
	public static SimpleKeyCode BoxY 		= new SimpleKeyCode(KeyCode.JoystickButton3);
	public static SimpleKeyCode BoxLB 		= new SimpleKeyCode(KeyCode.JoystickButton4);
	public static SimpleKeyCode BoxRB 		= new SimpleKeyCode(KeyCode.JoystickButton5);
	public static SimpleKeyCode BoxView 	= new SimpleKeyCode(KeyCode.JoystickButton6);
	public static SimpleKeyCode BoxMenu 	= new SimpleKeyCode(KeyCode.JoystickButton7);

	public static SimpleKeyCode BoxLeftStickClick	= new SimpleKeyCode(KeyCode.JoystickButton8);
	public static SimpleKeyCode BoxRightStickClick	= new SimpleKeyCode(KeyCode.JoystickButton9);

	/// <summary>
	/// The same button numbers as the Box fields in a different layout: DShockSquare sits on button
	/// 0 with BoxA, and DShockCross on button 1 with BoxB.
	/// </summary>
	public static SimpleKeyCode DShockSquare 	= new SimpleKeyCode(KeyCode.JoystickButton0);
	public static SimpleKeyCode DShockCross 	= new SimpleKeyCode(KeyCode.JoystickButton1);
	public static SimpleKeyCode DShockCircle 	= new SimpleKeyCode(KeyCode.JoystickButton2);
	public static SimpleKeyCode DShockTriangle 	= new SimpleKeyCode(KeyCode.JoystickButton3);

	public static SimpleKeyCode DShockL1 		= new SimpleKeyCode(KeyCode.JoystickButton4);
	public static SimpleKeyCode DShockR1 		= new SimpleKeyCode(KeyCode.JoystickButton5);
	/// <summary>
	/// L2 and R2 are read here as buttons 6 and 7 through Input.GetKey, not as analog axes like the
	/// Box triggers.
	/// </summary>
	public static SimpleKeyCode DShockL2asButton= new SimpleKeyCode(KeyCode.JoystickButton6);
	public static SimpleKeyCode DShockR2asButton= new SimpleKeyCode(KeyCode.JoystickButton7);

	public static SimpleKeyCode DShockShare 	= new SimpleKeyCode(KeyCode.JoystickButton8);
	public static SimpleKeyCode DShockOption	= new SimpleKeyCode(KeyCode.JoystickButton9);

	/// <summary>
	/// DShock's stick clicks are buttons 10 and 11, while Box's are 8 and 9, which DShock uses for
	/// Share and Option.
	/// </summary>
	public static SimpleKeyCode DShockLeftStickClick 	= new SimpleKeyCode(KeyCode.JoystickButton10);
	public static SimpleKeyCode DShockRightStickClick	= new SimpleKeyCode(KeyCode.JoystickButton11);

	/// <summary>
	/// Buttons 12 and 13 have no Box counterpart; only these fields and the generic entries carry
	/// their codes.
	/// </summary>
	public static SimpleKeyCode DShockPSButton 		= new SimpleKeyCode(KeyCode.JoystickButton12);
	public static SimpleKeyCode DShockTouchpadClick	= new SimpleKeyCode(KeyCode.JoystickButton13);

	/// <summary>
	/// The numbers match the Box set, so Get alone resolves them to the Box direction; KeyBindManager
	/// looks a saved pad code up among that pad's own defaults first.
	/// </summary>
	public static AxisKeyCode DShockDPadUp		= new AxisKeyCode(401, AxisKeyCode.AxisDirection.Positive,	"DSDPadVertical",		"D. PAD UP");
	public static AxisKeyCode DShockDPadDown	= new AxisKeyCode(402, AxisKeyCode.AxisDirection.Negative,	"DSDPadVertical",		"D. PAD DOWN");
	public static AxisKeyCode DShockDPadRight	= new AxisKeyCode(403, AxisKeyCode.AxisDirection.Positive,	"DSDPadHorizontal",		"D. PAD RIGHT");
	public static AxisKeyCode DShockDPadLeft	= new AxisKeyCode(404, AxisKeyCode.AxisDirection.Negative,	"DSDPadHorizontal",		"D. PAD LEFT");

	/// <summary>
	/// The DShock stick entries read DS-prefixed axes, so a Box entry and a DShock entry with the
	/// same code can report different states at the same moment.
	/// </summary>
	public static AxisKeyCode DShockLeftStickUp		= new AxisKeyCode(405, AxisKeyCode.AxisDirection.Positive,	"DSLeftStickVertical",		"L. STICK UP");
	public static AxisKeyCode DShockLeftStickDown	= new AxisKeyCode(406, AxisKeyCode.AxisDirection.Negative,	"DSLeftStickVertical",		"L. STICK DOWN");
	public static AxisKeyCode DShockLeftStickRight	= new AxisKeyCode(407, AxisKeyCode.AxisDirection.Positive,	"DSLeftStickHorizontal",	"L. STICK RIGHT");
	public static AxisKeyCode DShockLeftStickLeft	= new AxisKeyCode(408, AxisKeyCode.AxisDirection.Negative,	"DSLeftStickHorizontal",	"L. STICK LEFT");

	public static AxisKeyCode DShockRightStickUp	= new AxisKeyCode(409, AxisKeyCode.AxisDirection.Positive,	"DSRightStickVertical",		"R. STICK UP");
	public static AxisKeyCode DShockRightStickDown	= new AxisKeyCode(410, AxisKeyCode.AxisDirection.Negative,	"DSRightStickVertical",		"R. STICK DOWN");
	public static AxisKeyCode DShockRightStickRight	= new AxisKeyCode(411, AxisKeyCode.AxisDirection.Positive,	"DSRightStickHorizontal",	"R. STICK RIGHT");
	public static AxisKeyCode DShockRightStickLeft	= new AxisKeyCode(412, AxisKeyCode.AxisDirection.Negative,	"DSRightStickHorizontal",	"R. STICK LEFT");

	#endregion
}
