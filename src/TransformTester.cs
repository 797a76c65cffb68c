/*
 * Moves the object each fixed step while it has authority, either from the Horizontal and Vertical
 * input axes or toward random points on screen. Gaining authority in Control mode raises the
 * static LocalPlayerAuthority callback with this game object.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
///     Sets the gameobject to either being random or controlled by user input
/// </summary>
public class TransformTester : NetObjects.NetBehaviourWithoutData {
    static public Action<GameObject> LocalPlayerAuthority = delegate { };

    private enum MovementType {
        None,
        Random,
        Control
    }

    [SerializeField] private MovementType m_MovementType = MovementType.Control;

    private Vector3 m_CurrentTargetPosition = Vector3.up;

    [Range(0.1f, 1f)] [SerializeField] private float m_Speed = 0.25f;

    private float m_NextDirectionChangeTime;

    public override void OnAuthority(bool hasAuthority) {
        base.OnAuthority(hasAuthority);

        if (!hasAuthority || m_MovementType != MovementType.Control)
            return;

        LocalPlayerAuthority(gameObject);
    }

    private void FixedUpdate() {
        if (!HasAuthority)
            return;

        switch (m_MovementType) {
            case MovementType.Random:
                RandomMovement();
                break;

            case MovementType.Control:
                Control();
                break;

            default:
                break;
        }
    }

    private void Control() {
        var inputX = Input.GetAxis("Horizontal");
        var inputY = Input.GetAxis("Vertical");

        var inputVector = new Vector3(inputX, 0, inputY);
        // Normalizing keeps diagonal input from moving faster. With a fixed step of 0.02 and speed
        // 0.25, each step moves 0.02 × 100 × 0.25 = 0.5 units.
        transform.position += inputVector.normalized * Time.fixedDeltaTime * 100 * m_Speed;
    }

    private void RandomMovement() {
        var distance = m_CurrentTargetPosition - transform.position;
        var sqrDistance = distance.sqrMagnitude;

        // A new target is chosen once the 10-second deadline passes or the object is closer than 1
        // unit, since sqrDistance < 1 means distance < 1. The deadline starts at 0, so the first
        // step after time zero picks a target.
        if (Time.fixedTime > m_NextDirectionChangeTime || sqrDistance < 1) {
            m_CurrentTargetPosition = RandomPosintInScreen();
            m_NextDirectionChangeTime = Time.fixedTime + 10;
        }

        // The object moves a fixed m_Speed units per step, not scaled by time, and turns 5 degrees
        // about z per step.
        transform.position += distance.normalized * m_Speed;

        transform.rotation *= Quaternion.AngleAxis(5, Vector3.forward);
    }

    /// <summary>
    /// Viewport x and y in the range 0 to 1 map to world space through the main camera; returning a
    /// Vector2 sets the world z to 0.
    /// </summary>
    private Vector3 RandomPosintInScreen() {
        var random = new Vector3(Random.value, Random.value);

        var result = Camera.main.ViewportToWorldPoint(random);
        return new Vector2(result.x, result.y);
    }
}
