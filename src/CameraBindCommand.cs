/*
 * Console command that retargets the shared CameraMovement instance: "me" returns it to the
 * player, "off" detaches it from any target, and a numeric UID binds it to that object's
 * Transform.
 */
using UnityEngine;

public class CameraBindCommand : ConsoleCommand
{
    public CameraBindCommand(IConsole console) : base(console)
    {

    }

    public override string Description
    {
        get { return "camerabinding <me/off/[UID]> - changes camera binding target"; }

    }

    public override void Perform(string[] param)
    {
        var newTargetTag = param[1];
        switch (newTargetTag)
        {
            case "me":
                BrandNewUI.CameraMovement.instance.targetNotPlayer = false;
                break;
            case "off":
                BrandNewUI.CameraMovement.instance.targetNotPlayer = true;
                BrandNewUI.CameraMovement.instance.targetTransform = null;
                break;
            default:
                uint uId;
                // Input that is not a valid uint, or a UID with no Transform found, leaves the
                // camera binding unchanged and prints nothing.
                if (uint.TryParse(param[1], out uId))
                {
                    var targetTransform = console.Locator.ObjectCreator.Get<Transform>((KeyValueStorage.UID)uId);
                    if (targetTransform != null)
                    {
                        BrandNewUI.CameraMovement.instance.targetNotPlayer = true;
                        BrandNewUI.CameraMovement.instance.targetTransform = targetTransform;
                    }
                }
                break;
        }
    }
}
