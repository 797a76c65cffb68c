/*
 * Has only empty Start and Update hooks and performs no work.
 */
using UnityEngine;

namespace BrandNewUI
{
    public class TabContainerController : MonoBehaviour
    {
        private void Start()
        {
        }

        void Update()
        {
        }
    }
}
