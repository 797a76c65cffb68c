/*
 * Keeps its object hidden until the player has learned the "Map" skill. If the skill is not
 * learned at init, it listens for SkillLearned, shows itself when that skill arrives and then
 * stops listening.
 */
namespace BrandNewUI
{
    public class ToolbarButtonHider : PlayerUIBehaviour
    {
        protected override void OnInit()
        {
            var learned = Player.Skills.Learned("Map");
            gameObject.SetActive(learned);
            if (!learned)
                Player.Skills.SkillLearned += OnSkillLearned;
        }

        protected override void OnUninit()
        {
            Player.Skills.SkillLearned -= OnSkillLearned;
        }

        protected override void OnUpdate()
        {

        }

        private void OnSkillLearned(Skill skill)
        {
            if (skill.id == "Map")
            {
                gameObject.SetActive(true);
                Player.Skills.SkillLearned -= OnSkillLearned;
            }
        }
    }
}
