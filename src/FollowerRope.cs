/*
 * Draws a sagging rope between two transforms with a line renderer, also in edit mode. Every point
 * is rebuilt each frame.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class FollowerRope : MonoBehaviour
{
	[SerializeField]
	private Transform m_StartPosition;

	[SerializeField]
	private Vector3 m_StartPositionOffset;

	[SerializeField]
	private Transform m_EndPosition;

	[SerializeField]
	private Vector3 m_EndPositionOffset;

	[SerializeField]
	[Range(2f, 30f)]
	private int m_SegmetsCount = 5;

	[SerializeField]
	[Range(0.001f, 0.1f)]
	private float m_offsetMultipler = 0.01f;

	[SerializeField]
	private LineRenderer m_LineRenderer;

	private float m_TensionFactor;

	public Vector3 StartPosition
	{
		get
		{
			return m_StartPosition.TransformPoint(m_StartPositionOffset);
		}
	}

	public Vector3 EndPosition
	{
		get
		{
			return m_EndPosition.TransformPoint(m_EndPositionOffset);
		}
	}

	private LineRenderer Line
	{
		get
		{
			return m_LineRenderer ?? (m_LineRenderer = GetComponent<LineRenderer>());
		}
	}

	private void Update()
	{
		// The line is hidden while either end is missing or there are fewer than two points.
		bool flag = m_StartPosition == null || m_EndPosition == null || m_SegmetsCount < 2;
		Line.enabled = !flag;
		if (flag)
		{
			return;
		}
		Line.positionCount = m_SegmetsCount;
		// Sag is divided by the squared end distance, plus 0.01 so the divisor is never zero,
		// which makes longer ropes sag less.
		m_TensionFactor = (EndPosition - StartPosition).sqrMagnitude + 0.01f;
		for (int i = 0; i < m_SegmetsCount; i++)
		{
			float time = i / (m_SegmetsCount - 1f);
			// The sag is zero at both ends and largest in the middle. With 5 points, multiplier
			// 0.01 and ends 1 unit apart, point 2 drops 2*2*0.01/1.01, about 0.04.
			float num = i * (m_SegmetsCount - 1 - i) * m_offsetMultipler / m_TensionFactor;
			Vector3 position = Vector3.Lerp(StartPosition, EndPosition, time);
			position += Vector3.down * num;
			// Points never go below this object's own height.
			if (position.y < base.transform.position.y)
			{
				position.y = base.transform.position.y;
			}
			Line.SetPosition(i, position);
		}
	}

	public void SetEndTransform(Transform endTransform)
	{
		m_EndPosition = endTransform;
	}
}
