/*
 * Every frame, in edit mode as well, overwrites the attached camera's depth texture mode with
 * DepthMode.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Space Graphics Toolkit/SGT Depth Texture Mode")]
public class SgtDepthTextureMode : MonoBehaviour
{
	public DepthTextureMode DepthMode;

	private Camera thisCamera;

	protected virtual void Update()
	{
		// The camera is looked up once and then cached.
		if (thisCamera == null)
		{
			thisCamera = GetComponent<Camera>();
		}

		thisCamera.depthTextureMode = DepthMode;
	}
}
