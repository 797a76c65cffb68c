/*
 * A trigger that sets itself as the static Instance on Awake and holds a list of path points. When
 * a Usable-layer collider with an IObjectModel on itself or a parent enters, that model is passed
 * to Isaac.Instance.AwakeIsaac.
 */
using UnityEngine;



public class IsaacStairs : MonoBehaviour
{
    public Transform[] Path;
   
    public static IsaacStairs Instance { get; private set; }

    void Awake() => Instance = this;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("Usable")) return;

        IObjectModel _objModel = other.GetComponentInParent<IObjectModel>();
        if (_objModel == null) return;

        Isaac.Instance.AwakeIsaac(_objModel);
    }

    private void OnDrawGizmos()
    {
        foreach (var point in Path)
            Gizmos.DrawCube(point.position, Vector3.one * 0.1f);
    }
}
