/*
 * Start calls BSonTest, whose body, like Update's, does nothing.
 */
using UnityEngine;

namespace WorldGeneration
{
    public class GenerateRegionTest : MonoBehaviour
    {
        void Start()
        {
            BSonTest();
        }

        void Update()
        {

        }

        void BSonTest()
        {

        }
    }
}
