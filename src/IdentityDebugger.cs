/*
 * Provides a console command that shows or hides on-screen debug windows for networked objects.
 * With `all`, it toggles a hook that attaches a debugger to every newly initialised creature. With
 * a numeric UID, it toggles or adds the debugger on that object. It then enables debug output for
 * every behaviour name, or only for the names given as extra parameters. The debugger component
 * draws a scrollable window above its object, showing the identity's debug text.
 */
using System.Linq;
using UnityEngine;

public class IdnentityInfoCommand : ConsoleCommand
{
    /// <summary>
    /// Tracks whether the object-initialised hook is currently subscribed, so each `all` call flips
    /// it.
    /// </summary>
    private bool m_All;
    
    public override string Description
    {
        get { return "dd <UID\\all||Behaviours names (if needed)> - enable or disable debugging of NetBehaviours at UID or ALL new created objects. \nRegister doesn't matter"; }
    }
    
    public IdnentityInfoCommand(IConsole console) : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        // `param[0]` is the command word itself, and the UID or `all` is expected at index 1.
        var uidStr = param[1];

        if (uidStr.ToLower() == "all")
        {
            // Assigns the toggled flag and branches on the new value in one expression.
            if (m_All = !m_All)
            {
                console.Print("All new object will have Identity debugger");
                console.Locator.ObjectCreator.ObjectInitialized += OnObjectInitialized;
            }
            else
            {
                console.Print("All new object will not have Identity debugger");
                console.Locator.ObjectCreator.ObjectInitialized -= OnObjectInitialized;
            }
        }

        uint uid;
        if (!uint.TryParse(uidStr, out uid))
        {
            console.Print("Can't parse uid: " + uidStr);
            return;
        }

        var objectIdentity = console.Locator.ObjectCreator.FindInstance((KeyValueStorage.UID)uid);
        if (objectIdentity == null)
        {
            console.Print("Can't find object with UID " + uid);
            return;
        }

        var netIdentity = objectIdentity.GetComponent<NetObjects.NetIdentity>();

        if (netIdentity == null)
        {
            console.Print("Can't find creature on object " + uid);
            return;
        }

        var debugInfo = netIdentity.DebugInfo;
        var debugger = objectIdentity.GetComponent<IdentityDebugger>();
        if (debugger != null)
        {
            // Repeating the command on the same object toggles its existing debugger instead of
            // adding a second one.
            debugger.enabled = !debugger.enabled;
        }
        else
            debugger = objectIdentity.gameObject.AddComponent<IdentityDebugger>();

        // Behaviour names and their display flags are accessed statically on `NetIdentity`, not on
        // this object.
        var names = NetObjects.NetIdentity.BehaviourNames.ToList();
        if (names.Count <= 0)
        {
            console.Print("No behaviours on object (!?)");
            return;
        }

        // With no extra names, debug output is turned on for every behaviour.
        if (param.Length <= 2)
        {
            foreach (var name in names)
            {
                NetObjects.NetIdentity.DisplayBehaviourDebugInfo(name, true);
            }
        }
        else
            EnableComponents(param, names);
    }

    /// <summary>
    /// Turns every behaviour off first, then re-enables those whose names match any parameter,
    /// ignoring case.
    /// </summary>
    private void EnableComponents(string[] components, System.Collections.Generic.List<string> names)
    {
        foreach (var name in names)
        {
            NetObjects.NetIdentity.DisplayBehaviourDebugInfo(name, false);
            if (components.FirstOrDefault(c => c.ToLower() == name.ToLower()) != null)
            {
                NetObjects.NetIdentity.DisplayBehaviourDebugInfo(name, true);
            }
        }
    }

    private void OnObjectInitialized(NetObjects.NetIdentity obj)
    {
        // Only objects with a `Creature` component get a debugger automatically.
        if (obj.GetComponent<Creature>() != null)
        {
            obj.gameObject.AddComponent<IdentityDebugger>();
        }
    }
}

[RequireComponent(typeof(NetObjects.NetIdentity))]
public class IdentityDebugger : MonoBehaviour
{
    private Vector2 scrollPosition;
    NetObjects.NetIdentity m_Identity;
    /// <summary>
    /// Fetches the identity on first access and caches it; `RequireComponent` keeps one present.
    /// </summary>
    protected NetObjects.NetIdentity Identity
    {
        get
        {
            return m_Identity ?? (m_Identity = GetComponent<NetObjects.NetIdentity>());
        }
    }

    protected virtual string Info
    {
        get
        {
            return Identity.DebugInfo;
        }
    }
    
    void OnGUI()
    {
        // `WorldToScreenPoint` measures y from the bottom while GUI rectangles measure it from the
        // top, so y is flipped when placing the window.
        var point = Camera.main.WorldToScreenPoint(transform.position);
        // The window id comes from the UID, so each object's window is distinct.
        GUILayout.Window((int)(uint)Identity.UID, 
            new Rect(new Vector2(point.x, Screen.height - point.y), new Vector2(300, 300)), 
            WindowContent, 
            Identity.UID.ToString() + " info", GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
    }

    void WindowContent(int wID)
    {
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        
        GUILayout.Label(Info);
        
        GUILayout.EndScrollView();
    }
}
