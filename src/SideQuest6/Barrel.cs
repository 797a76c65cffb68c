/*
 * Drops a barrel that spills oil. Performing Active activates a separate torch trigger terminal,
 * then switches the barrel itself to NonActive and performs that state, so the fall animation
 * follows the oil-pouring effects.
 */
using Transport;
using UnityEngine;
using KeyValueStorage;

namespace SideQuest6
{
    /// <summary>
    /// Бочка.
    /// </summary>
    public class Barrel : Terminal
    {
        /// <summary>
        /// Анимация бочки
        /// </summary>
        [SerializeField,Header("this")]
        private Animator barrel;

        /// <summary>
        /// Анимация выпускания масла
        /// </summary>
        [SerializeField]
        private Animator oil;

        /// <summary>
        /// Партикл масла на полу
        /// </summary>
        [SerializeField]
        private ParticleSystem particle;

        /// <summary>
        /// Триггер для активации нажимной плиты в прихожей
        /// </summary>
        [SerializeField]
        private GameObject torchTrigger;

        protected override void AuthPerformActive(UID sender)
        {
            base.AuthPerformActive(sender);
            // The trigger object must carry a component that implements ITerminal; GetComponent
            // returns null if it has none.
            torchTrigger.GetComponent<ITerminal>().SendSetStateCmd(TerminalState.Active);
            AuthSetState(TerminalState.NonActive);
            AuthPerform();
        }

        protected override void VisualPerformActive(UID sender)
        {
            base.VisualPerformActive(sender);
            StartCoroutine(Drop());
        }

        /// <summary>
        /// Runs on the visual side. It waits 0.5 s, then starts the sound, the floor particles and
        /// the Pour trigger together, and stops the particles 3 s later, about 3.5 s after the use.
        /// </summary>
        private System.Collections.IEnumerator Drop()
        {
            yield return new WaitForSeconds(0.5f);
            Sound.CmdPlay("barrel", 10.0f, true);
            particle.Play();
            oil.SetTrigger("Pour");
            yield return new WaitForSeconds(3);
            particle.Stop();
        }

        protected override void VisualPerformNonActive(UID sender)
        {
            base.VisualPerformNonActive(sender);
            barrel.SetTrigger("Fall");
            // Once the barrel has fallen, its BoxCollider no longer takes part in collisions or
            // triggers.
            GetComponent<BoxCollider>().enabled = false;
        }
    }
}
