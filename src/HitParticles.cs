/*
 * Keeps one ParticleSystem per HitType, taken from a child named exactly like each enum value, so
 * every value needs such a child. The string Emit maps unknown names to Default, then moves that
 * system to the hit position and plays it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HitParticles : MonoBehaviour 
{
	static HitParticles instance;

    List<string> types;

	Dictionary<HitType, ParticleSystem> hits;
	
	void Awake()
	{
		types = new List<string>();

		hits = new Dictionary<HitType, ParticleSystem>();
        foreach (HitType type in Enum.GetValues(typeof(HitType)))
        {
            types.Add(type.ToString());
			// types mirrors the enum names so string lookups can be checked before Enum.Parse.
			hits.Add(type, transform.Find(type.ToString()).GetComponent<ParticleSystem>());
		}

		instance = this;
	}

	static void Emit(HitType type, Vector3 position)
	{
		if(instance == null)
			return;

		ParticleSystem p = instance.hits[type];
		// Each type shares one system, so a new hit moves an effect that may still be playing.
		p.transform.position = position;
		p.Play();
	}

    public static void Emit(string type, Vector3 position)
    {
        if (instance == null)
            return;

        if (!instance.types.Contains(type))
        {
            type = HitType.Default.ToString();
        }

        Emit((HitType)Enum.Parse(typeof(HitType), type), position);
	}
}
