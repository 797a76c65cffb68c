/*
 * Records a short history of the player's grounded positions and derives an item drop point from
 * it. Every samplingRate seconds, if the player is alive, grounded and sampling is on, the
 * position is pushed into a circular buffer. Start and OnResurrect fill every slot with the
 * current position. GetItemDropPosition takes buffer entry 1, moves it 2.5 units horizontally away
 * from the player, snaps it to Ground unless Underground, then raises it one unit.
 */
using System.Collections.Generic;
using UnityEngine;

public class HoleEdgeItemDropper : MonoBehaviour
{
    [SerializeField]
    private int bufferSize = 5;

    [SerializeField]
    private float samplingRate = 0.1f;

    [SerializeField]
    private float fallingThreshold = -0.1f;

    private float timeLeft;

    private CircularBuffer<Vector3> buffer;

    private Player player;

    private CharacterController playerControl;

    public bool SamplingEnabled = true;

    public bool DropOnEdge;

    public bool Underground;

    public IEnumerable<Vector3> LastPositions => buffer;

    /// <summary>
    /// Pushing Size copies overwrites every slot, discarding all older samples.
    /// </summary>
    private void InitBuffer()
    {
        for (int i = 0; i < buffer.Size; i++)
        {
            buffer.Push(transform.position);
        }
    }

    public void Start()
    {
        buffer = new CircularBuffer<Vector3>(bufferSize);
        playerControl = GetComponent<CharacterController>();
        player = GetComponent<Player>();
        SamplingEnabled = true;
        InitBuffer();
    }

    public void Update()
    {
        if (player.Dead)
        {
            return;
        }
        // Each frame the timer counts down. When it runs out, a sample is taken (skipped while
        // airborne or disabled) and the timer resets, so at most one sample is taken per
        // samplingRate seconds.
        if (timeLeft <= 0f)
        {
            if (playerControl.isGrounded && SamplingEnabled)
            {
                buffer.Push(transform.position);
            }
            timeLeft = samplingRate;
        }
        else
        {
            timeLeft -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Casts 500 units down from 100 above the point against the Ground layer only. With no hit,
    /// hitInfo stays default and its point is the world origin.
    /// </summary>
    private Vector3 PlacePointAboveTerrain(Vector3 point)
    {
        Vector3 origin = point.WithY(point.y + 100f);
        Physics.Raycast(origin, Vector3.down, out var hitInfo, 500f, 1 << LayerMask.NameToLayer("Ground"));
        return hitInfo.point;
    }

    public Vector3 GetItemDropPosition()
    {
        // This is the same entry OnDrawGizmos draws in magenta.
        Vector3 vector = buffer[1];
        // This is the horizontal direction from the player to the sample. Example: a sample at
        // (3,y,0) with the player at the origin gives (1,0,0), moving the point to (5.5,y,0). If
        // the two coincide, Normalize leaves a zero vector and no offset is added.
        Vector3 normalized = vector.WithY(0f) - transform.position.WithY(0f);
        normalized.Normalize();
        vector += normalized * 2.5f;
        if (!Underground)
        {
            vector = PlacePointAboveTerrain(vector);
        }
        vector += Vector3.up;
        return vector;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        int num = 0;
        // The buffer is only created in Start, so in edit mode nothing is drawn.
        if (buffer == null)
        {
            return;
        }
        foreach (Vector3 item in buffer)
        {
            if (num == 1)
            {
                Gizmos.color = Color.magenta;
            }
            Gizmos.DrawSphere(item, 0.1f);
            if (num == 1)
            {
                Gizmos.color = Color.cyan;
            }
            num++;
        }
    }

    public void OnResurrect()
    {
        DropOnEdge = false;
        SamplingEnabled = true;
        InitBuffer();
    }
}
