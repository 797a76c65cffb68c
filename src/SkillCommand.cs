/// <summary>
/// Command "skill" that first grants the local player the "Build" skill at level 1. When param[1]
/// is "all", it then walks every tree, branch and skill in the skill storage. For each skill that
/// is unlearned or below skill.levels, it adds the branch's Next experience to its Value and calls
/// AuthUpgradeSkill once.
/// </summary>
class SkillCommand : ConsoleCommand
{
    public SkillCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "skill <all|clear|id> - learn all skills or clear learned or learn skill <id>"; }
    }

    public override void Perform(string[] param)
    {
        var pl = console.LocalPlayer;

        //Learn build skill
        pl.Skills.AuthAddSkill("Build", 1);

        if (param[1] == "all")
        {
            foreach (var skillTree in pl.Skills.SkillStorage.trees)
            {
                foreach (var skillBranch in skillTree.branches)
                {
                    foreach (var skill in skillBranch.skills)
                    {
                        if (!pl.Skills.Learned(skill.id) || pl.Skills.SkillLevel(skill) < skill.levels)
                        {
                            var xp = pl.Experience.Get(skillBranch.type);
                            xp.Value += xp.Next;

                            pl.Skills.AuthUpgradeSkill(skill.id, skillBranch.type);
                        }
                    }
                }
            }
        }
    }
}
