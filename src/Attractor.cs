/*
 * Gives each attractor per-enemy detection radii and a target type, found by matching the hash of
 * an enemy id string against a serialized list in a linear scan. Ids with no entry get the default
 * radius or a Neutral target. The target roll is seeded from the two object uids, so a given pair
 * always gets the same answer. AttractorEnemy is one inspector entry, and its chance is stored
 * inverted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Attractor : MonoBehaviour
{
    [Range(0.1f, 50)]
    [SerializeField]
    private float _defaultRadius = 10;

    private IObjectModel _model;
    public IObjectModel Model { get { return _model ?? (_model = GetComponent<IObjectModel>()); } }

    [SerializeField]
    private List<AttractorEnemy> Enemies;

    public bool Domesticate;
    public bool CanBeEaten;
    [SerializeField]
    private bool m_CheckTheWall;

    public bool CheckTheWall {get {return m_CheckTheWall;}}

    private AttractorEnemy m_LastCashedEnemy;

    public float GetRadiusForEnemy(AIDetectionType enemyDetection, string enemyId)
    {
        // A disabled attractor reports radius 0, so no detection range covers it.
        if (!enabled)
        {
            return 0;
        }
        // The cached entry is overwritten by every lookup, so it only holds the result of the
        // current call.
        m_LastCashedEnemy = null;
        var count = Enemies.Count;
        // Only hash codes are compared, so of two ids sharing a hash, the first entry in list
        // order wins.
        var hash = enemyId.GetHashCode();
        for (int i = 0; i < count; i++)
        {
            if (Enemies[i].HashID == hash)
            {
                m_LastCashedEnemy = Enemies[i];
                break;
            }
        }

        if (m_LastCashedEnemy == null)
        {
            return _defaultRadius;
        }

        switch (enemyDetection)
        {
            case AIDetectionType.Vision:
                return m_LastCashedEnemy.VisionRadius;
            case AIDetectionType.Smell:
                return m_LastCashedEnemy.SmellRadius;
            case AIDetectionType.Touch:
                return m_LastCashedEnemy.TouchRadius;
            default:
                Debug.LogError("Unknonwn detection type: " + enemyDetection);
                return 0;
        }
    }

    public TargetType GetTargetTypeForEnemy<T>(ObjectModel<T> enemy)
        where T : ObjectModelData, new()
    {
        m_LastCashedEnemy = null;
        var hash = enemy.id.GetHashCode();
        var count = Enemies.Count;
        for (int i = 0; i < count; i++)
        {
            if (Enemies[i].HashID == hash)
            {
                m_LastCashedEnemy = Enemies[i];
                break;
            }
        }

        if (m_LastCashedEnemy == null)
        {
            return TargetType.Neutral;
        }

        // The global generator is seeded with the sum of both uids, and its previous state is put
        // back afterwards, so other code using Random sees no change. Because addition commutes,
        // uids 5 and 7 give seed 12 whichever object asks.
        var state = UnityEngine.Random.state;
        UnityEngine.Random.InitState((int)(uint)Model.uid + (int)(uint)enemy.uid);
        var val = UnityEngine.Random.value;
        UnityEngine.Random.state = state;

        // Probability is 1 - InverseProbability; for example, InverseProbability 0.3 gives 0.7, so
        // a roll of 0.5 returns the entry's Type and a roll of 0.8 returns Neutral.
        if (val < m_LastCashedEnemy.Probability)
        {
            return m_LastCashedEnemy.Type;
        }
        else
        {
            return TargetType.Neutral;
        }
    }
}

[Serializable]
public class AttractorEnemy
{
    public string ID;
    public TargetType Type;
    [Range(0.1f, 50)]
    public float VisionRadius;
    [Range(0.1f, 50)]
    public float SmellRadius;
    [Range(0.1f, 50)]
    public float TouchRadius = 2.5f;
    [Range(0f, 1f)]
    [Header("This is INVERSE probability; actual probability is 1 - InverseProbability")]
    [Tooltip("This is INVERSE probability; actual probability is 1 - InverseProbability")]
    public float InverseProbability;
    /// <summary>
    /// The setter writes the inverse, so the serialized field and this property always agree.
    /// </summary>
    public float Probability
    {
        get { return 1f - InverseProbability; }
        set { InverseProbability = 1f - value; }
    }

    private Int32 m_HashID;
    public Int32 HashID
    {
        get
        {
            // The hash is computed lazily and kept; an ID whose hash is 0 is simply recomputed on
            // each read.
            if (m_HashID == 0)
            {
                m_HashID = ID.GetHashCode();
            }

            return m_HashID;
        }
    }
}
