/*
 * Console command that parses a TaskDependency.DependencyType name and an id string, then notifies
 * the singleton quest system of that event; Enum.Parse throws on an unknown name.
 */
using System;

using UnityEngine;


internal class CompleteTaskCommand : ConsoleCommand
{
    public CompleteTaskCommand(IConsole console) : base(console)
    {
    }

    public override string Description
    {
        get { return "ct <dependecy> <id> - complete task <dependecy> <id>"; }
    }
    public override void Perform(string[] param)
    {
        var qs = QuestSystem.GetInstance();
        var dep = (TaskDependency.DependencyType)Enum.Parse(typeof(TaskDependency.DependencyType), param[1]);
        var idstr = param[2];
        qs.NotifyEvent(dep, idstr);
    }
}
