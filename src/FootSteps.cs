/*
 * Detects footfalls by tracking each foot's height relative to this object. A foot counts as
 * lifted once it is above rest height + 0.025, and as landed once it is below rest height + 0.02.
 * Each landing calls Step, which plays a surface sound and/or emits particles according to the
 * current StepType. Other components such as StepToggler set type, unless isConstantStepType locks
 * it to the value at Start. feet, isStepped and forms are parallel lists indexed together, which
 * the Search context command rebuilds.
 */
using System.Collections.Generic;
using UnityEngine;

public class FootSteps : MonoBehaviour
{
    private StepType StepType
    {
        get
        {
            // The locked value is the one type held when Start ran.
            if (isConstantStepType) return m_InitialStepType;
            return type;
        }
    }

    public StepType type;
    public bool isConstantStepType;
    public string searchName = "Platform";
    public List<Transform> feet = new List<Transform>();
    public List<bool> isStepped = new List<bool>();
    public List<StepForm> forms = new List<StepForm>();

    private IObjectModel m_Actor;
    private Animator m_Animator;
    private float m_OffsetAngle;
    private float m_StepY;
    private StepType m_InitialStepType;

    private const float m_ThreasholdDown = 0.02f;
    private const float m_ThreasholdUp = 0.025f;


    private void Start()
    {
        m_InitialStepType = type;
        m_Actor = GetComponentInParent<IObjectModel>();
        if (m_Actor == null)
        {
            Debug.LogError("Can't find actor component!", gameObject);
        }

        m_Animator = GetComponentInParent<Animator>();
        if (m_Animator == null)
        {
            Debug.LogError("Can't find animator component!", gameObject);
        }

        // Every foot starts as grounded, so no step fires until that foot has first risen.
        for (int i = 0; i < isStepped.Count; i++)
        {
            isStepped [i] = true;
        }

        // This yaw difference between body and first foot is added to each foot's yaw to orient
        // the prints; at least one foot must be assigned.
        m_OffsetAngle = transform.eulerAngles.y - feet [0].eulerAngles.y;

        // The highest foot at start is taken as the grounded height. For example, feet 0.05 and
        // 0.08 above this object give 0.08, so a foot lifts above 0.105 and lands below 0.10.
        m_StepY = float.NegativeInfinity;
        foreach (var f in feet)
        {
            if (f.position.y - transform.position.y > m_StepY)
            {
                m_StepY = f.position.y - transform.position.y;
            }
        }
    }

    [ContextMenu("Search")]
    private void Search()
    {
        feet.Clear();
        isStepped.Clear();
        foreach (Transform t in GetComponentsInChildren<Transform>())
        {
            if (t.name.Contains(searchName))
            {
                feet.Add(t);
                isStepped.Add(true);
            }
        }
        // Existing forms are kept and only the missing ones are appended, so forms is not shrunk
        // when fewer feet are found.
        int start = forms.Count;
        for (int i = start; i < feet.Count; ++i)
        {
            // start is fixed, so every new entry copies the same last existing form, or Small if
            // the list was empty.
            forms.Add(start > 0 ? forms [start - 1] : StepForm.Small);
        }
    }

    private void Update()
    {
        // Players inside a building make no footsteps.
        if (m_Actor is Player && (m_Actor as Player).Buildings.InBuilding)
            return;

        for (int i = 0; i < feet.Count; i++)
        {
            float y = feet [i].position.y - transform.position.y;

            // The gap between the two thresholds gives hysteresis, so jitter near the rest height
            // cannot fire repeated steps.
            if (isStepped [i])
            {
                if (y > m_StepY + m_ThreasholdUp)
                {
                    isStepped [i] = false;
                }
            }
            else
            {
                if (y < m_StepY + m_ThreasholdDown)
                {
                    isStepped [i] = true;

                    Step(i);
                }
            }
        }
    }

    public void Step(int i)
    {
        // Ghost only emits prints, with no sound; Snow and Water emit particles and also play a
        // sound.
        switch (StepType)
        {
            case StepType.Snow:
                StepParticles.Emit(forms [i], feet [i].position, feet [i].eulerAngles.y + m_OffsetAngle);
                // sound:
                if (m_Actor != null)
                {
                    m_Actor.Sound.CmdPlay(SoundType.Snow, 10, false, true);
                }

                break;
            case StepType.Concrete:
                m_Actor.Sound.CmdPlay(SoundType.Concrete, 10, false, true);
                break;
            case StepType.Metal:
                m_Actor.Sound.CmdPlay(SoundType.Metal, 10, false, true);
                break;
            case StepType.Wood:
                m_Actor.Sound.CmdPlay(SoundType.Wood, 10, false, true);
                break;
            case StepType.Water:
                StepParticles.EmitWater(feet [i].position, feet [i].eulerAngles.y + m_OffsetAngle);
                if (m_Actor != null)
                {
                    m_Actor.Sound.CmdPlay(SoundType.Puddle, 10, false, true);
                }

                break;
            case StepType.Earth:
                m_Actor.Sound.CmdPlay(SoundType.Dirt, 10, false, true);
                break;
            case StepType.Ghost:
                StepParticles.Emit(forms [i], feet [i].position, feet [i].eulerAngles.y + m_OffsetAngle);
                break;
        }
    }
}
