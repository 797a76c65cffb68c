/*
 * Plays out the hub entrance explosion. The child objects are toggled as a group. On activation
 * the Animator's Destroy trigger fires, a MindTrigger child is shown, the ceiling object is hidden
 * and the entrance collider is disabled. OnInit rebuilds the same look when the object starts in
 * an Active state, and hides the children when it starts Broken.
 */
using KeyValueStorage;
using Transport;
using UnityEngine;

public class HubEntraceExplTerminal : Terminal
{
    [SerializeField]
    private GameObject _entraceCeiling;

    [SerializeField]
    private Collider _effectEntrance;

    private Animator _animator;

    private Animator Animator
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
            return _animator;
        }
    }

    /// <summary>
    /// Toggles only direct children; deeper descendants keep their own active flags.
    /// </summary>
    private void Activate(bool active)
    {
        foreach (Transform item in transform)
        {
            item.gameObject.SetActive(active);
        }
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        switch (State)
        {
            case TerminalState.Broken:
                Activate(active: false);
                break;
            case TerminalState.Active:
                {
                    Activate(active: true);
                    // On this init path the MindTrigger, ceiling and collider are changed even
                    // without an Animator, unlike in VisualPerformActive.
                    if (Animator != null)
                    {
                        Animator.SetTrigger("Destroy");
                    }
                    MindTrigger componentInChildren = GetComponentInChildren<MindTrigger>();
                    if (componentInChildren != null)
                    {
                        componentInChildren.gameObject.SetActive(value: true);
                    }
                    _entraceCeiling.SetActive(value: false);
                    _effectEntrance.enabled = false;
                    break;
                }
        }
    }

    protected override void VisualPerformActive(UID sender)
    {
        base.VisualPerformActive(sender);
        Activate(active: true);
        // Without an Animator only the children are shown; the MindTrigger, ceiling and collider
        // stay as they are.
        if (!(Animator == null))
        {
            MindTrigger componentInChildren = GetComponentInChildren<MindTrigger>();
            if (componentInChildren != null)
            {
                componentInChildren.gameObject.SetActive(value: true);
            }
            Animator.SetTrigger("Destroy");
            _entraceCeiling.SetActive(value: false);
            _effectEntrance.enabled = false;
        }
    }
}
