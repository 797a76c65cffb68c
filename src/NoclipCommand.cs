/*
 * Command that toggles camera noclip through the CameraMovement singleton. It acts only when
 * param[1] is "volante". It then reads "on" or "off" from param[2] and ignores any other value.
 */
using BrandNewUI;

public class NoclipCommand : ConsoleCommand
{
    public NoclipCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "chingiale volante <on/off> - fa decollare il maiale"; }
    }

    public override void Perform(string[] param)
    {
        if (param[1] != "volante")
        {
            return;
        }

        var command = param[2];
        switch (command)
        {
            case "on": CameraMovement.instance.SetNoclip(true);
                break;
                
            case "off": CameraMovement.instance.SetNoclip(false);
                break;
        }
    }
}
