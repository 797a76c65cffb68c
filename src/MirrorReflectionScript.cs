/*
 * Finds a MirrorCameraScript under this object's parent and asks it to render the mirror each time
 * Unity is about to render this object.
 */
using UnityEngine;

public class MirrorReflectionScript : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		childScript = gameObject.transform.parent.gameObject.GetComponentInChildren<MirrorCameraScript>();
		if (childScript == null)
			Debug.LogError("Child script (MirrorCameraScript) should be in sibling object");
	}

	private void OnWillRenderObject() 
	{
		childScript.RenderMirror();
	}

	private MirrorCameraScript childScript;
}
