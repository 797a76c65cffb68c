/*
 * Skill description panel states; None is -1, which leaves Skill at 0.
 */
namespace BrandNewUI
{
	public enum SkillDescriptionState
	{
		None = -1,
		Skill,
		BranchHeader,
		UpgradeInfo,
		SleepNotActivated,
		SleepActivated,
		Packup
	}
}
