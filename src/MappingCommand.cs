/*
 * Reports controller mapping details. With no argument it prints the controller's debug summary,
 * and "debugwin" toggles its debug window. Any other word is parsed as an InputAction name,
 * ignoring case, and the names of the mappings bound to that action are printed.
 */
using System;
using BrandNewUI;

internal class MappingCommand : ConsoleCommand
{
    public override string Description => "mapping [action] - displays information about current controller mapping";

    public MappingCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        MappingController mappingController = console.Locator.MappingController;
        if (param.Length <= 1)
        {
            console.Print(mappingController.DebugInfo);
            return;
        }
        if (param[1] == "debugwin")
        {
            mappingController.ToggleDebugWindow();
            return;
        }
        try
        {
            // Enum.Parse throws ArgumentException for a name that matches no member, which leads
            // to the catch block below. It also accepts numeric text such as "3" and converts it
            // to that underlying value.
            InputAction key = (InputAction)Enum.Parse(typeof(InputAction), param[1], ignoreCase: true);
            var mappings = mappingController.GetMappingsOnAction(key);
            console.Print("Mappings on " + key);
            foreach (Mapping item in mappings)
            {
                console.Print(item.Name);
            }
        }
        catch (ArgumentException)
        {
            console.Print("Unknown input action: " + param[1]);
            console.Print("Defined input actions:");
            string[] names = Enum.GetNames(typeof(InputAction));
            foreach (string message in names)
            {
                console.Print(message);
            }
        }
    }
}
