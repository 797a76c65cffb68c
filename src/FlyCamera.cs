/*
 * Drives a free-flying debug camera from keyboard and mouse input each frame. Mouse movement since
 * the last frame rotates the camera when rotation is on. WASD, R and F give a local direction.
 * That direction is scaled either by speed or by a boost that grows while Shift is held, then by
 * frame time. Keypad keys tune sensitivity and speed, and F5 toggles rotation.
 */
using UnityEngine;







public class FlyCamera : MonoBehaviour
{
    float speed = 10.0f;
    float boost = 25.0f;
    float maxBoost = 100f;
    public float sensitivity = 0.35f;
    Vector3 lastMouse = new Vector3(Screen.width / 2, Screen.height / 2, 0);
    /// <summary>
    /// Boost multiplier that rises by frame time while Shift is held.
    /// </summary>
    float totalRun = 1.0f;
    bool isRotate = true;
    public float mouseMulti = 1f;

    void Start() {
        //Make it not be flipped...
        transform.localEulerAngles = Vector3.zero;
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Keypad3)) sensitivity -= .01f;
        if (Input.GetKeyDown(KeyCode.Keypad6)) sensitivity += .01f;

        if (Input.GetKeyDown(KeyCode.KeypadPlus)) speed += 0.3f;
        if (Input.GetKeyDown(KeyCode.KeypadMinus)) speed -= 0.3f;
        if (Input.GetKeyDown(KeyCode.Keypad0)) speed = 0;

        if (Input.GetKeyDown(KeyCode.F5)) isRotate = !isRotate;

        if (isRotate) {
            // lastMouse is reused: first as the mouse delta, then as the scaled pitch/yaw change,
            // then as the new angles, and finally reset to the current mouse position for the next
            // frame.
            lastMouse = Input.mousePosition - lastMouse;
            // Vertical mouse movement becomes pitch (negated, so moving up looks up) and
            // horizontal movement becomes yaw.
            lastMouse = new Vector3(-lastMouse.y * sensitivity, lastMouse.x * sensitivity, 0);
            lastMouse = new Vector3(transform.eulerAngles.x + lastMouse.x, transform.eulerAngles.y + lastMouse.y, 0);
            transform.eulerAngles = lastMouse;
            lastMouse = Input.mousePosition;
        }

        Vector3 direction = getDirection();

        if (Input.GetKey(KeyCode.LeftShift)) {
            totalRun += Time.deltaTime;
            // After one second of Shift, totalRun is 2, so W gives z = 1·2·25 = 50 before the
            // per-axis clamp to ±100.
            direction = direction * totalRun * boost;
            direction.x = Mathf.Clamp(direction.x, -maxBoost, maxBoost);
            direction.y = Mathf.Clamp(direction.y, -maxBoost, maxBoost);
            direction.z = Mathf.Clamp(direction.z, -maxBoost, maxBoost);
        }
        else {
            // Releasing Shift halves totalRun each frame, with a floor of 1, so the boost decays
            // quickly.
            totalRun = Mathf.Clamp(totalRun * 0.5f, 1f, 1000f);
            direction *= speed;
        }

        direction *= Time.deltaTime;

        Vector3 newPosition = transform.position;
        // With V held, x and z come from the moved position but y is kept from before, so the
        // camera slides on a horizontal plane.
        if (Input.GetKey(KeyCode.V)) {

            transform.Translate(direction);
            newPosition.x = transform.position.x;
            newPosition.z = transform.position.z;
            transform.position = newPosition;
        }
        else {
            transform.Translate(direction);
        }
    }

    /// <summary>
    /// Returns direction for WASD, R and F.
    /// </summary>
    private Vector3 getDirection() {
        // Opposite keys cancel, and diagonals are not normalized, so W+D has length √2.
        Vector3 dir = new Vector3();
        if (Input.GetKey(KeyCode.W)) {
            dir += new Vector3(0, 0, 1);
        }
        if (Input.GetKey(KeyCode.S)) {
            dir += new Vector3(0, 0, -1);
        }
        if (Input.GetKey(KeyCode.A)) {
            dir += new Vector3(-1, 0, 0);
        }
        if (Input.GetKey(KeyCode.D)) {
            dir += new Vector3(1, 0, 0);
        }
        if (Input.GetKey(KeyCode.R)) {
            dir += new Vector3(0, 1, 0);
        }
        if (Input.GetKey(KeyCode.F)) {
            dir += new Vector3(0, -1, 0);
        }

        return dir;
    }

    /// <summary>
    /// Turns the camera to face a world-space point.
    /// </summary>
    public void resetRotation(Vector3 lookAt) {
        transform.LookAt(lookAt);
    }
}
