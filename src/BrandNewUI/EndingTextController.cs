/*
 * Shows a window that hides itself five seconds after it opens. The timer coroutine runs on the
 * shared JobMaker instead of on this object, so Close has to stop it there explicitly.
 */
using System.Collections;
using UnityEngine;

namespace BrandNewUI
{
    public class EndingTextController : MovementableSimpleWindow
    {
        private Coroutine m_Coroutine;

        public override void Open()
        {
            base.gameObject.SetActive(true);
            // The handle is kept so that Close can stop this coroutine; turning off this object
            // does not stop a coroutine hosted on another MonoBehaviour.
            m_Coroutine = JobMaker.jobMaker.StartCoroutine(Showing());
        }

        public override void Close()
        {
            base.gameObject.SetActive(false);
            if (m_Coroutine != null)
            {
                JobMaker.jobMaker.StopCoroutine(m_Coroutine);
            }
            // The handle is cleared so a later Close does not try to stop a coroutine that has
            // already ended.
            m_Coroutine = null;
        }

        private IEnumerator Showing()
        {
            yield return new WaitForSeconds(5f);
            Close();
        }
    }
}
