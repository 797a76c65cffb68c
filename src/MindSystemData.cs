/*
 * Keeps the think and speech tables parsed from JSON and syncs which entries have been used. Load
 * acts only on its first call with non-empty text. Serialize writes the used entries as two lists
 * of id hashes, thinks then speeches, and Deserialize reads them back in that order and marks the
 * matching entries.
 */
using System.Collections.Generic;
using System.Linq;
using Transport;
using NetObjects;
using KeyValueStorage;
using UnityEngine;

public class MindSystemData : NetData
{
	public override NetDataType DataType { get { return NetDataType.MindSystem; } }
	
	public Dictionary<string, Think> Thinks { get; private set; }
	public Dictionary<string, Speech> Speeches { get; private set; }

	public bool IsLoaded { get; private set; }

	public void Load(string text)
	{
		if (IsLoaded || string.IsNullOrEmpty(text))
			return;

		IsLoaded = true;

		Thinks = new Dictionary<string, Think>();
		Speeches = new Dictionary<string, Speech>();

		var minds = JsonUtility.FromJson<Minds>(text);
		foreach (var think in minds.think)
		{
			// A repeated id keeps its first entry.
			if (Thinks.ContainsKey(think.id))
				continue;
			Thinks.Add(think.id, think);
		}

		foreach (var speech in minds.speech)
		{
			if (Speeches.ContainsKey(speech.id))
				continue;
			Speeches.Add(speech.id, speech);
		}
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		// Both lists are read before the loaded check, so the reader always moves past this data.
		var usedThinks = DeserializeList(reader, r => r.ReadInt32());
		var usedSpeeches = DeserializeList(reader, r => r.ReadInt32());

		if (!IsLoaded)
			return;

		foreach (var hash in usedThinks)
		{
			// If two ids share a hash, only the first match is marked.
			var think = Thinks.Where(t => StableHash(t.Key) == hash).Take(1).ToList();
			if (think.Count > 0)
				think[0].Value.used = true;
		}

		foreach (var hash in usedSpeeches)
		{
			var speech = Speeches.Where(t => StableHash(t.Key) == hash).Take(1).ToList();
			if (speech.Count > 0)
				speech[0].Value.used = true;
		}
	}

	public override void Serialize(NetworkWriter writer)
	{
		if (!IsLoaded)
		{
			// Nothing is written in this case.
			Debug.LogError("Dont serialize MindSystem coz its not loaded");
			return;
		}
		
		var usedThinks = Thinks.Where(t => t.Value.used).Select(t => StableHash(t.Key)).ToList();
		SerializeList(writer, usedThinks, (w, t) => { w.Write(t); });

		var usedSpeeches = Speeches.Where(s => s.Value.used).Select(s => StableHash(s.Key)).ToList();
		SerializeList(writer, usedSpeeches, (w, s) => { w.Write(s); });
	}

	// The same in every process, unlike string.GetHashCode, so that used lines stay used after a load.
	static int StableHash(string id)
	{
		// For id "AB": 17*31+65=592, then 592*31+66=18418; overflow wraps instead of throwing.
		int hash = 17;
		foreach (char c in id)
			hash = unchecked(hash * 31 + c);
		return hash;
	}
}
