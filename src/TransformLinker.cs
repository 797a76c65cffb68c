/*
 * Keeps a UI element's screen position pinned to a world-space transform each frame. Link adds
 * this component to the UI object, snaps it once and records it in a static map keyed by target.
 * Update then follows the target, smoothed if requested, and destroys the UI object when the
 * target is gone and autoDestroy is set. RemoveLink destroys the linked UI object and drops the
 * map entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class TransformLinker : MonoBehaviour
{
    private Transform m_Target;
    private Vector3 m_Offset;
    private bool m_AutoDestroy;
    private bool m_Smooth;

    private RectTransform m_RectTransform;

    private RectTransform RectTransform
    {
        get { return m_RectTransform ?? (m_RectTransform = ComponentHelper.GetOrAddComponent<RectTransform>(this)); }
    }

    private Transform m_MainCameraTransform;

    private Transform MainCameraTransform
    {
        get { return m_MainCameraTransform ?? Camera.main.transform; }
    }

    private const float SMOOTH_VALUE = 10f;

    private void Update()
    {
        if (m_Target == null && m_AutoDestroy) Destroy(gameObject);
        if (m_Target == null) return;

        UpdatePosition(m_Smooth);
    }

    public static void Link(Component ui, Transform target, Vector3 offset, bool autoDestroy = true, bool smooth = true)
    {
        // Only one link is allowed per target; later calls for the same target are ignored.
        if (_links.ContainsKey(target)) return;

        var linker = ComponentHelper.GetOrAddComponent<TransformLinker>(ui);
        linker.m_Target = target;
        linker.m_Offset = offset;
        linker.m_AutoDestroy = autoDestroy;
        linker.m_Smooth = smooth;
        linker.UpdatePosition(false);
        _links.Add(target, linker);
    }
    private Vector3 _targetPosition;
    private void UpdatePosition(bool smooth)
    {
        // A target more than 75 units ahead of or behind the camera along its view axis is placed
        // at the world origin instead of being followed.
        if (Mathf.Abs(MainCameraTransform.InverseTransformPoint(m_Target.position).z) > 75f)
        {
            _targetPosition = Vector3.zero;
        }
        else
        {
            // With smoothing, each frame closes a deltaTime × 10 share of the remaining gap, which
            // is about a sixth at 60 fps.
            _targetPosition = smooth ? Vector3.Lerp(_targetPosition, m_Target.position + m_Offset, Time.deltaTime * SMOOTH_VALUE) : m_Target.position + m_Offset;
        }
        
        RectTransform.position = Camera.main.WorldToScreenPoint(_targetPosition);
    }

    private static Dictionary<Transform, TransformLinker> _links = new Dictionary<Transform, TransformLinker>();

    public static void RemoveLink(Transform target)
    {
        if (!_links.ContainsKey(target)) return;

        Destroy(_links[target].gameObject);
        _links.Remove(target);
    }
}
