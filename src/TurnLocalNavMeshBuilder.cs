/// <summary>
/// Command "navMesh" that switches the LocalNavMeshBuilder component on the local player. "on" and
/// "off" set it explicitly, and no argument flips its current state. Each path that sets the
/// component prints the resulting state.
/// </summary>
public class TurnLocalNavMeshBuilder : ConsoleCommand
{
    public TurnLocalNavMeshBuilder(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "navMesh <OnOrOff> - turn LocalNavMeshBuilder on Player"; }
    }

    public override void Perform(string[] param)
    {
        var navMeshBuilder = console.LocalPlayer.GetComponent<LocalNavMeshBuilder>();

        if (param.Length > 1)
        {
            var command = param[1];
            // Any other argument leaves the component untouched and prints nothing.
            switch (command)
            {
                case "on":
                    navMeshBuilder.enabled = true;
                    console.Print("NavMesh: Activated");
                    break;
                case "off":
                    navMeshBuilder.enabled = false;
                    console.Print("NavMesh: Deactivated");
                    break;
            }
        }
        else
        {
            // The flipped value is read back from the component to choose which message to print.
            var oldValue = navMeshBuilder.enabled;
            navMeshBuilder.enabled = !oldValue;

            if (navMeshBuilder.enabled)
                console.Print("NavMesh: Activated");
            else
                console.Print("NavMesh: Deactivated");
        }
    }
}
