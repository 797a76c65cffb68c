/*
 * Wraps one Unity KeyCode and passes each press query straight to Input. The enum value becomes
 * IntCode, so two wrappers of the same key compare equal.
 */
using UnityEngine;

public partial class SimpleKeyCode : VirtualKeyCode
{
	public readonly KeyCode KeyCode;
	private string m_Hint;

	public SimpleKeyCode(KeyCode code) : base((int)code)
	{
		KeyCode = code;
	}

	#region VirtualKeyCode members

	public override bool GetKeyUp()
	{
		return Input.GetKeyUp(KeyCode);
	}

	public override bool GetKey()
	{
		return Input.GetKey(KeyCode);
	}

	public override bool GetKeyDown()
	{
		return Input.GetKeyDown(KeyCode);
	}

	/// <summary>
	/// The key's name, made once and kept.
	/// </summary>
	public override string Hint
	{
		get { return m_Hint ?? (m_Hint = KeyCode.ToString()); }
	}

	#endregion
}
