/*
 * Plays car animations at random. After Start, a loop waits 5 to 10 seconds and picks one
 * animator. If that car is not busy, the loop fires its Move trigger and marks it busy for 18
 * seconds. m_Active holds one busy flag per car and is sized in Start, so Spawning must start
 * after it. Performing the terminal as NonActive stops every coroutine and hides the object.
 */
using System.Collections;
using UnityEngine;

namespace SideQuest11
{
    public class AnimatedCars : Terminal
    {
        [SerializeField]
        private Animator[] cars;

        private bool[] m_Active;


        protected override void Start()
        {
            base.Start();
            m_Active = new bool[cars.Length];
            StartCoroutine(Spawning());
        }


        private IEnumerator Spawning()
        {
            while (true)
            {
                var timer = Random.Range(5f, 10f);
                yield return new WaitForSeconds(timer);
                // The int overload of Random.Range excludes the upper bound, so the index runs
                // from 0 to cars.Length - 1. Picking a busy car just skips that round.
                var index = Random.Range(0, cars.Length);

                if (m_Active[index] == false)
                {
                    StartCoroutine(Wait(index));
                    m_Active[index] = true;
                    // Clears any unconsumed Move trigger before setting it again.
                    cars[index].ResetTrigger("Move");
                    cars[index].SetTrigger("Move");
                }
            }
            
        }

        private IEnumerator Wait(int index)
        {
            yield return new WaitForSeconds(18);
            m_Active[index] = false;
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            StopAllCoroutines();
            gameObject.SetActive(false);
        }
    }

}
