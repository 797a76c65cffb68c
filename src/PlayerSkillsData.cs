/*
 * Networked list of learned skills, one id-and-level entry per skill, found or created through
 * GetOrAdd and written as a list. Deserialize replaces the list with the entries read.
 */
using System.Collections.Generic;
using Transport;
using System.Linq;
using System.Collections;
using KeyValueStorage;

public class SkillData
{
  public string Id;
  public int    Level;

  public void Serialize(NetworkWriter writer)
  {
    writer.Write(Id);
    // Level is written as a single byte, so only 0 to 255 come back as written, and 300 would read
    // back as 44.
    writer.Write((byte)Level);
  }

  public static SkillData Deserialize(NetworkReader reader)
  {
    return new SkillData
           {
             Id    = reader.ReadString(),
             Level = reader.ReadByte()
           };
  }
}

/// <summary>
/// Данные умений игрока
/// </summary>
public class PlayerSkillsData : NetObjects.NetData, IEnumerable<SkillData>
{
  private List<SkillData> m_SkillsData = new List<SkillData>();

  public override NetObjects.NetDataType DataType
  {
    get
    {
      return NetObjects.NetDataType.PlayerSkills;
    }
  }

  public SkillData GetOrAdd(string id)
  {
    // Linear search by id, and the first entry with that id is the one returned.
    SkillData data = m_SkillsData.FirstOrDefault(v => v.Id == id);
    if (data != null)
      return data;

    data = new SkillData
           {
             Id = id,
           };

    m_SkillsData.Add(data);
    return data;
  }

  public override void Serialize(NetworkWriter writer)
  {
    SerializeList(writer, m_SkillsData, (w, v) => v.Serialize(w));
  }

  public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
  {
    // Replaces the list rather than merging into it, so entries missing from the received data
    // disappear.
    m_SkillsData = DeserializeList(reader, r => SkillData.Deserialize(r)).ToList();
  }

  public void Clear()
  {
    m_SkillsData.Clear();
  }

  public IEnumerator<SkillData> GetEnumerator()
  {
    return m_SkillsData.GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator()
  {
    return m_SkillsData.GetEnumerator();
  }
}
