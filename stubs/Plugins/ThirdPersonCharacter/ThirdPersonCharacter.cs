// Stand-in for Unity Standard Assets' ThirdPersonCharacter: its movement is animation and physics,
// which are not simulated here, so Move does nothing.
using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    public class ThirdPersonCharacter : MonoBehaviour
    {
        public void Move(Vector3 move, bool crouch, bool jump)
        {
        }
    }
}
