/*
 * Holds the networked experience entries, one per ExperienceType as long as they are created
 * through GetOrAdd, and writes them as a list. Deserialize replaces the whole set with the entries
 * read, so objects handed out earlier are no longer part of it.
 */
using System.Linq;
using Transport;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Данные опыта, выдаваемые игроку за перфомансы
/// </summary>
public class PlayerExperienceData : NetObjects.NetData, IEnumerable<ExperienceData>
{
  private HashSet<ExperienceData> m_Experiences = new HashSet<ExperienceData>();

  public override NetObjects.NetDataType DataType
  {
    get
    {
      return NetObjects.NetDataType.PlayerExperience;
    }
  }

  public ExperienceData GetOrAdd(ExperienceType type)
  {
    // Finds the entry by Type with a linear scan, and one-entry-per-type rests on this lookup
    // rather than on the set.
    ExperienceData data = m_Experiences.FirstOrDefault(v => v.Type == type);
    if (data != null)
      return data;

    data = new ExperienceData
    {
      Type = type,
    };

    m_Experiences.Add(data);
    return data;
  }

  public override void Serialize(NetworkWriter writer)
  {
    // Copies the set into a list for SerializeList, so the written order follows the set's
    // enumeration order.
    SerializeList(writer, m_Experiences.ToList(), (w, v) => v.Serialize(w));
  }

  public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
  {
    m_Experiences = new HashSet<ExperienceData>(DeserializeList(reader, r => ExperienceData.Deserialize(r)));
  }

    public void Clear()
    {
        m_Experiences.Clear();
    }

  public IEnumerator<ExperienceData> GetEnumerator()
  {
    return m_Experiences.GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator()
  {
    return m_Experiences.GetEnumerator();
  }
}
