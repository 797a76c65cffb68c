using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    /// <summary>
    /// RequireComponent keeps a ThirdPersonCharacter on this object, so the GetComponent call in
    /// Start does not return null.
    /// </summary>
    [RequireComponent(typeof (ThirdPersonCharacter))]
    public class ThirdPersonUserControl : MonoBehaviour
    {
        private ThirdPersonCharacter m_Character; // A reference to the ThirdPersonCharacter on the object
        private Transform m_Cam;                  // A reference to the main camera in the scenes transform
        private Vector3 m_CamForward;             // The current forward direction of the camera
        private Vector3 m_Move;                   // the world-relative desired move direction, calculated from the camForward and user input.
        private bool m_Jump;


        private void Start()
        {
            // get the transform of the main camera
            if (Camera.main != null)
            {
                m_Cam = Camera.main.transform;
            }
            else
            {
                Debug.LogWarning(
                    "Warning: no main camera found. Third person character needs a Camera tagged \"MainCamera\", for camera-relative controls.");
                // we use self-relative controls in this case, which probably isn't what the user wants, but hey, we warned them!
            }

            // get the third person character ( this should never be null due to require component )
            m_Character = GetComponent<ThirdPersonCharacter>();
        }


        /// <summary>
        /// GetButtonDown is true only in the frame the button goes down. FixedUpdate may not run in
        /// that frame, so the press is latched here.
        /// </summary>
        private void Update()
        {
            // Once latched, the flag is not read again. Otherwise a later Update would overwrite
            // it with false before FixedUpdate sees it.
            if (!m_Jump)
            {
                m_Jump = CrossPlatformInputManager.GetButtonDown("Jump");
            }
        }


        // Fixed update is called in sync with physics
        private void FixedUpdate()
        {
            // read inputs
            float h = CrossPlatformInputManager.GetAxis("Horizontal");
            float v = CrossPlatformInputManager.GetAxis("Vertical");
            // Crouch reads the C key directly while it is held, not through
            // CrossPlatformInputManager.
            bool crouch = Input.GetKey(KeyCode.C);


            // calculate move direction to pass to character
            if (m_Cam != null)
            {
                // calculate camera relative direction to move:
                m_CamForward = Vector3.Scale(m_Cam.forward, new Vector3(1, 0, 1)).normalized;
                // Forward is flattened to the ground plane and normalized. Example: v=1, h=0 moves
                // along the camera's horizontal facing, even when the camera looks down.
                m_Move = v*m_CamForward + h*m_Cam.right;
            }
            else
            {
                // we use world-relative directions in the case of no main camera
                m_Move = v*Vector3.forward + h*Vector3.right;
            }

            // Holding Shift halves the move vector. Example: a full-length input of 1 becomes 0.5.
            if (Input.GetKey(KeyCode.LeftShift)) {
                m_Move *= 0.5f; // walking
            }
            // pass all parameters to the character control script
            m_Character.Move(m_Move, crouch, m_Jump);
            // The latch is cleared after being passed on, so one press gives one jump.
            m_Jump = false;
        }
    }
}
