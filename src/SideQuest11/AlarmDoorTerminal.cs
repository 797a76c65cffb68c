/*
 * Runs an alarm sequence. When performed as Active on the authority, it puts the linked door into
 * Error and performs it for the sender, then switches itself to NonActive and performs again. On
 * the visual side, Active starts one blinking coroutine per light, fires the scientists' Move
 * trigger, loops a signaling sound and makes the sending player speak. NonActive shows a looping
 * door-opened bubble.
 */
using System.Collections;
using UnityEngine;

namespace SideQuest11
{
    public class AlarmDoorTerminal : Terminal
    {
        #region Members

        [Header("Alarm Door Terminal")]
        [SerializeField]
        private Door door;
        [SerializeField]
        private Light[] lights;
        [SerializeField]
        private Animator scientists;
        [SerializeField]
        private GameObject signalingSource;
        #endregion
        #region Base class overrides

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);

            door.SendSetStateCmd(TerminalState.Error);
            door.Perform(sender);

            // Performing once more after the switch runs the terminal again, now in its NonActive
            // state.
            AuthSetState(TerminalState.NonActive);
            AuthPerform();
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);

            foreach (var light in lights)
            {
                // Each light gets its own coroutine, which loops forever until the object is
                // deactivated or destroyed.
                StartCoroutine(StartSignaling(light));
            }

            scientists.SetTrigger("Move");
            Sound.LocalLoop(signalingSource.gameObject, "signaling", 25);

            Locator.ObjectCreator.Get<Player>(sender).MindSystem.Speech("S11Alarm", true);
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            
            LoopBubbles(new[] { "Dialog:Terminal:DoorOpened" });
        }

        private IEnumerator StartSignaling(Light light)
        {
            // The original intensity is kept so the blinking phase can climb back to it.
            var temp = light.intensity;
            // First the light fades to dark at 2 units per second while turning red. The exact !=
            // test ends because MoveTowards lands exactly on its target.
            while (light.intensity != 0)
            {
                light.intensity = Mathf.MoveTowards(light.intensity, 0, Time.deltaTime * 2);
                light.color = Color.red;

                yield return new WaitForFixedUpdate();
            }

            while (true)
            {
                // Then the light blinks forever between the original intensity and 0, moving
                // Time.deltaTime * 10 per step with a 0.04 s pause. For example, intensity 1 with
                // a 0.02 s frame gives 0.2 per step: five steps up, five down.
                while (light.intensity != temp)
                {
                    light.intensity = Mathf.MoveTowards(light.intensity, temp, Time.deltaTime * 10);
                    yield return new WaitForSeconds(0.04f);
                }

                while (light.intensity != 0)
                {
                    light.intensity = Mathf.MoveTowards(light.intensity, 0, Time.deltaTime * 10);
                    yield return new WaitForSeconds(0.04f);
                }
            }
        }

        #endregion
    }

}
