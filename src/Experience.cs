/*
 * Tracks experience per ExperienceType, with ExperienceData as its flat network record. Experience
 * stores the raw amount in m_RealValue, and Value and Next scale it by Bonus for display. Setting
 * RealValue runs CheckPoints, which turns each threshold reached in Levels into a level and a
 * skill point. RestoreFromData and StoreToData copy state between the two types, and StoreToData
 * reports whether anything changed.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Transport;
using UnityEngine;

public class ExperienceData
{
	public ExperienceType Type;

	public float RealValue;

	public int Level;

	public int Points;

	/// <summary>
	/// Level and Points are written as one byte each, and Deserialize reads the fields back in this
	/// same order.
	/// </summary>
	public void Serialize(NetworkWriter writer)
	{
		writer.Write((byte)Type);
		writer.Write(RealValue);
		writer.Write((byte)Level);
		writer.Write((byte)Points);
	}

	public static ExperienceData Deserialize(NetworkReader reader)
	{
		return new ExperienceData
		{
			Type = (ExperienceType)reader.ReadByte(),
			RealValue = reader.ReadSingle(),
			Level = reader.ReadByte(),
			Points = reader.ReadByte()
		};
	}
}
public class Experience
{
	public Action<Experience> OnChange = delegate
	{
	};

	public readonly int[] Levels;

	private float m_Bonus = 1f;

	public ObscuredInt Level { get; private set; }

	public ObscuredInt Points { get; private set; }

	public string Name { get; private set; }

	public readonly ExperienceType Type;

	private float m_RealValue;

	public float Bonus
	{
		get
		{
			return m_Bonus;
		}
		set
		{
			if (value > 0f)
			{
				m_Bonus = value;
			}
			else
			{
				Debug.LogErrorFormat("Bonus can't be {0}. Must be > 0f", new object[] { value });
			}
		}
	}

	public ObscuredFloat Value
	{
		get
		{
			return m_RealValue * Bonus;
		}
		set
		{
			// Divides out the bonus so the raw value stays unscaled: with Bonus 2, setting Value
			// to 50 stores 25.
			RealValue = value / Bonus;
		}
	}

	public ObscuredFloat RealValue
	{
		get
		{
			return m_RealValue;
		}
		private set
		{
			m_RealValue = value;
			CheckPoints();
		}
	}

	public float Progress => Value / Next;

	public float Next => RealNext * Bonus;

	private float RealNext => RequiredToReach(Level + 1);

	public event Action<ExperienceType> SkillPointAdded = delegate
	{
	};

	/// <summary>
	/// Levels holds the cost of each level, counted from 1, so level 1 costs Levels[0]; out of
	/// range, including past the last level, returns 0, which stops CheckPoints.
	/// </summary>
	public float RequiredToReach(int level)
	{
		if (level <= Levels.Length && level > 0)
		{
			return Levels[level - 1];
		}
		return 0f;
	}

	public void RemovePoint()
	{
		Points--;
		OnChange(this);
	}

	public Experience(ExperienceType type, int[] levels, float bonus)
	{
		Bonus = bonus;
		Type = type;
		Levels = levels;
	}

	private void CheckPoints()
	{
		// Loops so one large gain can cross several levels: with Levels {10, 20} and 35 raw, it
		// levels twice and keeps 5, then RequiredToReach(3) is 0 and the loop ends.
		while (RealNext > 0f && m_RealValue >= RealNext)
		{
			this.SkillPointAdded(Type);
			m_RealValue -= RealNext;
			Level++;
			Points++;
			Debug.Log((Type.ToString() + " exp level up, lvl:" + (int)Level + " points:" + (int)Points + " real exp:" + m_RealValue + " ui exp:" + (float)Value));
		}
		OnChange(this);
	}

	public void Clear()
	{
		RealValue = 0f;
		Level = 0;
		Points = 0;
		OnChange(this);
	}

	public override string ToString()
	{
		switch (Type)
		{
		case ExperienceType.Attack:
			return StringExtention.T("Experience:Attack");
		case ExperienceType.Defence:
			return StringExtention.T("Experience:Defence");
		case ExperienceType.Economics:
			return StringExtention.T("Experience:Economics");
		case ExperienceType.Hunt:
			return StringExtention.T("Experience:Hunt");
		case ExperienceType.Mobility:
			return StringExtention.T("Experience:Mobility");
		default:
			return "";
		}
	}

	public void RestoreFromData(ExperienceData data)
	{
		// Writes the field directly, then CheckPoints settles any surplus and fires OnChange.
		m_RealValue = data.RealValue;
		Level = data.Level;
		Points = data.Points;
		CheckPoints();
	}

	public bool StoreToData(ExperienceData e)
	{
		if ((float)RealValue != e.RealValue || (int)Level != e.Level || (int)Points != e.Points)
		{
			e.RealValue = RealValue;
			e.Level = Level;
			e.Points = Points;
			return true;
		}
		return false;
	}
}
