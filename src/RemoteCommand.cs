/*
 * Command "remote" with three forms. With no arguments, it lists the UID and nickname of each
 * player info whose client id is valid. With "reflect", it toggles the local player's
 * RemoteReflect flag. With a UID and command text, it sends a RemoteCommandCmd to that player,
 * marked to show in the console when "-print" appears anywhere.
 */
using System;
using System.Linq;
using UnityEngine;

class RemoteCommand : ConsoleCommand
{
    public override string Description
    {
        get { return "remote - list all remote players"; }
    }

    public RemoteCommand(IConsole console) : base(console) {}

    public override void Perform(string[] param)
    {
        if (param.Length == 1)
        {
            foreach (var info in console.Locator.ObjectCreator.DirectorReplica.PlayerInfos.Where(x => x.ClientId != Transport.ClientId.Invalid))
            {
                console.Print(string.Format("{0}: {1}", info.PlayerUID, info.PlayerId.ToNickname()));
            }
        }
        else if (param.Length == 2 && param[1] == "reflect")
        {
            console.LocalPlayer.RemoteReflect = !console.LocalPlayer.RemoteReflect;
        }

        // The list and reflect forms stop here; sending needs at least two words after the command
        // name.
        if (param.Length < 3)
            return;

        var print = param.Contains("-print");
        if (print)
        {
            param = param.Where(x => x != "-print").ToArray();
        }
        
        console.DeleteLastLine();
        console.LocalPlayer.SendCommand<Transport.RemoteCommandCmd>(new Transport.RemoteCommandCmd
        {
            Sender = console.LocalPlayer.UID,
            Receiver = uint.Parse(param[1]),
            CommandText = String.Join(" ", param.Skip(2)),
            ShowInConsole = print
        });
    }
}
