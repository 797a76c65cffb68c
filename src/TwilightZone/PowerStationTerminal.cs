/*
 * Power station terminal that advances a three-part quest chain. LastIncompleteTask finds the
 * first of the TwilightZone tasks M3Purpose4 to M3Purpose6 that is not yet completed. The
 * authority step reports the matching M3FindPowerstation event and moves to NonActive. The Active
 * visual makes the performing player think a line chosen by the same level. The NonActive visual
 * starts steam, sparks, a looping generator sound and flickering light fade-ins.
 */
using System.Collections;
using UnityEngine;

namespace TwilightZone
{
    public class PowerStationTerminal : Terminal
    {
        
        [SerializeField] [Header("Power station terminal")]
        private ParticleSystem[] steam;
        [SerializeField] private ParticleSystem[] sparks;
        [SerializeField] private GameObject soundSource;
        [SerializeField] private Light[] lights;

        /// <summary>
        /// Returns 4, 5 or 6 for the first incomplete task, checked in that order, or 0 once all
        /// three are completed.
        /// </summary>
        private static int LastIncompleteTask()
        {
            for (var level = 4; level <= 6; level++)
                if (!QuestSystem.GetInstance().IsTaskCompleted("TwilightZone", "M3Purpose" + level))
                    return level;

            return 0;
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);

            var level = LastIncompleteTask();
            // When all three tasks are done, the terminal stays Active and nothing is reported.
            if (level > 0)
            {
                QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent,
                    "M3FindPowerstation" + (level - 3));
                AuthSetState(TerminalState.NonActive);
                AuthPerform();
            }
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);

            var player = Locator.ObjectCreator.Get<Player>(sender);

            // An unknown sender gets no thought.
            if (player == null)
                return;

            // Level 0 matches no case, so no thought is shown.
            switch (LastIncompleteTask())
            {
                case 4:
                {
                    player.MindSystem.Think("M3FirstPS");
                    break;
                }

                case 5:
                {
                    player.MindSystem.Think("M3OneMorePS");
                    break;
                }

                case 6:
                {
                    player.MindSystem.Think("M3AllPS");
                    break;
                }
            }
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubble("Dialog:M3MilitaryTown:Powerstation_text", -1f);
            
            foreach (var steamFX in steam)
            {
                steamFX.Play();
            }

            foreach (var sparkFX in sparks)
            {
                sparkFX.Play();

                // The spark sound plays on each spark effect's own object.
                Sound.LocalPlay(sparkFX.gameObject, "electric1.5", 20f);
            }

            Sound.LocalLoop(soundSource, "GeneratorSmallWork",25);

            foreach (var light in lights)
            {
                StartCoroutine(Light(light));
            }
        }
        
        /// <summary>
        /// Raises the intensity from 0 toward the light's starting value in steps of 0.15, each
        /// step lasting 0.1 s. Midway through each step, Random.Range(1, 100) returns an int from 1
        /// to 99, so a result of 50 or more (50 of the 99 values) blanks the light until the step
        /// value is restored. The final value is the last step not above the start; e.g. a start of
        /// 1.0 ends at about 0.9.
        /// </summary>
        IEnumerator Light(Light light)
        {
            light.enabled = true;
            var intensity = light.intensity;
            for (var time = 0f; time <= intensity; time = time + 0.15f)
            {
                light.intensity = time;
                yield return new WaitForSeconds(0.05f);
                if (Random.Range(1, 100) >= 50)
                {
                    light.intensity = 0;
                }

                yield return new WaitForSeconds(0.05f);
                light.intensity = time;
            }
        }
    }
}
