/*
 * Console command "nett" that attaches a NetTransformDebugger to networked objects carrying a
 * NetTransformBehaviour. Given a UID, it finds the object through the object creator and adds the
 * debugger there. Given "all", it flips m_All and subscribes or unsubscribes OnObjectInitialized
 * on the creator's ObjectInitialized event, so objects initialized afterwards get a debugger.
 * Objects that already exist are left alone.
 */
using NetObjects;
using UnityEngine;

public class NetTransformCommand : ConsoleCommand
{
    /// <summary>
    /// Records whether OnObjectInitialized is currently subscribed. It is flipped before each
    /// subscribe or unsubscribe, which keeps the two paired.
    /// </summary>
    private bool m_All;

    public NetTransformCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "nett <UID|\"all\"> - enable or disable debugging of net transform at UID or ALL new created objects"; }
    }

    public override void Perform(string[] param)
    {
        // Exactly one word must follow the command name, either a UID or "all".
        if (param.Length != 2)
        {
            console.Print("Should provide UID");
            return;
        }

        var str = param[1];
        if (str == "all")
        {
            m_All = !m_All;
            if (m_All)
            {
                console.Locator.ObjectCreator.ObjectInitialized += OnObjectInitialized;
                console.Print("All new objects will now have debugging enabled");
            }
            else
            {
                console.Locator.ObjectCreator.ObjectInitialized -= OnObjectInitialized;
                console.Print("New objects will not have debugging enabled");
            }
            return;
        }
        else
        {
            uint uid;
            if (!uint.TryParse(str, out uid))
            {
                console.Print("Can't parse uid: " + str);
                return;
            }

            var instance = console.Locator.ObjectCreator.FindInstance(uid);
            if (instance == null)
            {
                console.Print("Can't find object with UID " + uid);
                return;
            }
            if (instance.GetComponent<NetTransformBehaviour>() == null)
            {
                console.Print("Can't find net transform on object " + uid);
                return;
            }

            // A debugger already present is toggled instead of adding a second one, so repeating
            // the command on one UID switches it off and on.
            var old = instance.GetComponent<NetTransformDebugger>();
            if (old != null)
            {
                old.enabled = !old.enabled;
                return;
            }

            instance.gameObject.AddComponent<NetTransformDebugger>();
        }
    }

    private void OnObjectInitialized(NetIdentity obj)
    {
        var transform = obj.GetComponent<NetTransformBehaviour>();
        if (transform != null)
        {
            obj.gameObject.AddComponent<NetTransformDebugger>();
        }
    }
}
