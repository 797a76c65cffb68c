/*
 * Turns one direction of an analog input axis into held, newly pressed and released answers, so it
 * can stand wherever a VirtualKeyCode is used. A direction counts as held once the axis reading
 * passes 0.5 that way. Press and release are edges, found by comparing the current reading with
 * the one kept from the previous call.
 */
using UnityEngine;

public class AxisKeyCode : VirtualKeyCode
{
	public enum AxisDirection
	{
		Positive,
		Negative
	}

	private readonly AxisDirection m_Direction;
	private readonly string m_AxisName;
	/// <summary>
	/// GetKeyUp and GetKeyDown each keep their own last reading, so each edge is measured against
	/// that method's own previous call. Both start at 0, so a stick already past 0.5 reports a
	/// press on the first GetKeyDown.
	/// </summary>
	private float m_LastAxisUp;
	private float m_LastAxisDown;
	private const float Theshold = 0.5f;
	private readonly string m_Hint;

	public AxisKeyCode(int code, AxisDirection direction, string axisName, string hint) : base(code)
	{
		m_Direction = direction;
		m_AxisName = axisName;
		m_Hint = hint;
	}

	public override string Hint
	{
		get { return m_Hint; }
	}

	public override bool GetKeyUp()
	{
		float axis = Input.GetAxis(m_AxisName);
		bool up = false;
		switch (m_Direction)
		{
			case AxisDirection.Positive:
				if (axis <= Theshold && m_LastAxisUp > Theshold)
				{
					up = true;
				}
				break;
			case AxisDirection.Negative:
				if (axis >= -Theshold && m_LastAxisUp < -Theshold)
				{
					up = true;
				}
				break;
		}

		m_LastAxisUp = axis;
		return up;
	}

	public override bool GetKey()
	{
		float axis = Input.GetAxis(m_AxisName);
		switch (m_Direction)
		{
			case AxisDirection.Positive:
				if (axis > Theshold)
				{
					return true;
				}
				break;
			case AxisDirection.Negative:
				if (axis < -Theshold)
				{
					return true;
				}
				break;
		}
		return false;
	}

	public override bool GetKeyDown()
	{
		float axis = Input.GetAxis(m_AxisName);
		bool down = false;
		switch (m_Direction)
		{
			case AxisDirection.Positive:
				if (axis > Theshold && m_LastAxisDown <= Theshold)
				{
					down = true;
				}
				break;
			case AxisDirection.Negative:
				if (axis < -Theshold && m_LastAxisDown >= -Theshold)
				{
					down = true;
				}
				break;
		}

		m_LastAxisDown = axis;
		return down;
	}
}
