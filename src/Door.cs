/*
 * A networked door terminal whose open flag is kept in DoorData and replayed on every client.
 * Authority handlers pick the next terminal state and play a sound. Visual handlers and state
 * reloads call Open or Close, which set the saved flag when this side has authority and fire the
 * matching Animator trigger. When enabled, Open and Close also hide or show the ceilings and fade
 * the roofs out or back in. Each roof runs at most one fade coroutine at a time.
 */
using System.Collections;
using UnityEngine;

public class DoorData : ActivatableTerminalData
{
    public bool IsOpened;

    public override NetObjects.NetDataType DataType
    {
        get
        {
            return NetObjects.NetDataType.DoorData;
        }
    }

    public override void Serialize(Transport.NetworkWriter writer)
    {
        base.Serialize(writer);
        // IsOpened follows the base data on the wire, matching the order in Deserialize.
        writer.Write(IsOpened);
    }

    public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        IsOpened = reader.ReadBoolean();
    }
}

public class Door : ActivatableTerminal<DoorData>
{
    /// <summary>
    /// A vector with X at -0.5 and the other axes at zero.
    /// </summary>
    public Vector3 HintOffset = Vector3.zero.WithX(-0.5f);
    [SerializeField, Space]
    private string m_CloseSoundID = "DoorOpen";
    [SerializeField]
    private string m_OpenSoundID = "DoorOpen";
    [SerializeField]
    private float m_SoundRadius = 15;
    [SerializeField]
    private bool m_Fade = true, m_Unfade = true;
    [SerializeField]
    private float m_ColliderSwitchTime = 1;
    [SerializeField]
    private Renderer[] m_Roofs;
    [SerializeField]
    private GameObject[] m_Ceilings;
    private Collider[] m_Colliders;
    private Animator m_Animator;
    private Coroutine[] m_RoofRoutines;
    
    public bool IsOpened
    {
        get
        {
            return Data.IsOpened;
        }
    }

    protected virtual Collider[] Colliders
    {
        get
        {
            // The collider list is found once from the children and then cached.
            return m_Colliders = m_Colliders ?? GetComponentsInChildren<Collider>();
        }
    }

    protected virtual Animator Animator
    {
        get
        {
            // The animator is looked up once. Unity's null check also repeats the lookup if the
            // cached animator was destroyed.
            return m_Animator == null ? m_Animator = GetComponentInChildren<Animator>() : m_Animator;
        }
    }

    /// <summary>
    /// This door maps the terminal's off state to Error and its on state to Broken.
    /// </summary>
    protected override TerminalState StateOFF
    {
        get
        {
            return TerminalState.Error;
        }
    }

    protected override TerminalState StateON
    {
        get
        {
            return TerminalState.Broken;
        }
    }

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);

        // Applies the saved flag as soon as the door is ready.
        UpdateState();
    }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();

        // Before initialization the state is left alone; OnEnabledAndInitialized applies it later.
        if (Initialized)
        {
            UpdateState();
        }
    }

    private void UpdateState()
    {
        if (Data.IsOpened)
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    private IEnumerator Fade(Renderer l_Renderer)
    {
        // The loop ends when the first material's alpha reaches exactly 0, which MoveTowards
        // guarantees. Alpha moves at 2 per second, so with a 0.02 s delta each step drops it by
        // 0.04 and a full fade takes 25 steps.
        while (l_Renderer.materials[0].color.a != 0)
        {
            foreach (Material itemMaterial in l_Renderer.materials)
            {
                Color newColor = itemMaterial.color;
                newColor.a = Mathf.MoveTowards(newColor.a, 0, Time.deltaTime * 2);
                itemMaterial.color = newColor;
            }
            yield return new WaitForFixedUpdate();
        }
        // The roof object is disabled only once it is fully transparent.
        l_Renderer.gameObject.SetActive(false);
    }

    private IEnumerator Unfade(Renderer l_Renderer)
    {
        // Enabled first, so the renderer is visible while its alpha rises.
        l_Renderer.gameObject.SetActive(true);
        while (l_Renderer.materials[0].color.a != 1)
        {
            foreach (Material itemMaterial in l_Renderer.materials)
            {
                Color newColor = itemMaterial.color;
                newColor.a = Mathf.MoveTowards(newColor.a, 1f, Time.deltaTime * 2);
                itemMaterial.color = newColor;
            }
            yield return new WaitForFixedUpdate();
        }
    }

    private void StartRoofRoutine(int index, IEnumerator routine)
    {
        // The array is rebuilt when it is missing or when the roof count has changed, which also
        // drops the old handles.
        if (m_RoofRoutines == null || m_RoofRoutines.Length != m_Roofs.Length)
        {
            m_RoofRoutines = new Coroutine[m_Roofs.Length];
        }
        if (m_RoofRoutines[index] != null)
        {
            // Stopping this roof's running routine keeps a fade and an unfade from fighting over
            // the same alpha.
            StopCoroutine(m_RoofRoutines[index]);
        }
        m_RoofRoutines[index] = StartCoroutine(routine);
    }

    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);
        // With authority, activation moves the terminal straight on to NonActive and plays the
        // open sound.
        AuthSetState(TerminalState.NonActive);
        AuthPlaySound(m_OpenSoundID);
    }

    protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformNonActive(sender);
        AuthSetState(TerminalState.Active);
        AuthPlaySound(m_CloseSoundID);
    }

    protected override void AuthPerformBroken(KeyValueStorage.UID sender)
    {
        base.AuthPerformBroken(sender);
        AuthPlaySound(m_CloseSoundID);
    }

    protected override void AuthPerformError(KeyValueStorage.UID sender)
    {
        base.AuthPerformError(sender);
        AuthPlaySound(m_OpenSoundID);
    }

    protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformNonActive(sender);
        Close();
    }

    protected override void VisualPerformActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformActive(sender);
        Open();
    }

    protected override void VisualPerformError(KeyValueStorage.UID sender)
    {
        base.VisualPerformError(sender);
        Open();
    }

    protected override void VisualPerformBroken(KeyValueStorage.UID sender)
    {
        // Only a door that is currently in Error reacts to Broken.
        if (this.State != TerminalState.Error)
        {
            return;
        }

        base.VisualPerformBroken(sender);
        Close();
    }

    private void AuthPlaySound(string sound)
    {
        Sound.CmdPlay(sound, m_SoundRadius, true, false);
    }

    private void Open()
    {
        if (HasAuthority)
        {
            Data.IsOpened = true;
            SetDirty("Door state changed to " + (Data.IsOpened ? "opened" : "closed")); // save instantly
        }

        // The opposite trigger is reset first, so a pending Close cannot fire after Open.
        Animator.ResetTrigger("Close");
        Animator.SetTrigger("Open");
        // m_Fade controls only the ceilings and roofs; the animation runs either way.
        if (m_Fade)
        {
            if (m_Ceilings != null)
            {
                for (int i = 0; i < m_Ceilings.Length; i++)
                {
                    m_Ceilings[i].SetActive(false);
                }
            }

            // m_Roofs must be assigned, because unlike m_Ceilings it is not null-checked.
            for (int i = 0; i < m_Roofs.Length; i++)
            {
                StartRoofRoutine(i, Fade(m_Roofs[i]));
            }
        }
    }

    private void Close()
    {
        if (HasAuthority)
        {
            Data.IsOpened = false;
            SetDirty("Door state changed to " + (Data.IsOpened ? "opened" : "closed")); // save instantly
        }

        Animator.ResetTrigger("Open");
        Animator.SetTrigger("Close");
        // Mirrors the fade branch: the ceilings are turned back on and the roofs return to full
        // alpha.
        if (m_Unfade)
        {
            if (m_Ceilings != null)
            {
                for (int i = 0; i < m_Ceilings.Length; i++)
                {
                    m_Ceilings[i].SetActive(true);
                }
            }

            for (int i = 0; i < m_Roofs.Length; i++)
            {
                StartRoofRoutine(i, Unfade(m_Roofs[i]));
            }
        }
    }
}
