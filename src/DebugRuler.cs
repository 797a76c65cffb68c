/*
 * Draws a wire sphere of the chosen color and radius around the object in the Scene view, either
 * always or only while selected.
 */
using UnityEngine;

public class DebugRuler : MonoBehaviour
{
    public Color color;
    public float radius;
    public bool selectedOnly;

    void OnDrawGizmosSelected()
    {
        if (selectedOnly)
        {
            Draw();
        }
    }

    void OnDrawGizmos()
    {
        if (!selectedOnly)
        {
            Draw();
        }
    }

    void Draw()
    {
        Gizmos.color = color;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
