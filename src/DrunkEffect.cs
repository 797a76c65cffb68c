/*
 * Full-screen distortion effect. On enable, distortion holds at 300; after 10 s it rises by 70 per
 * second, reaching 1000 after 10 more seconds. At 20 s it resets to 300 and disables itself.
 */
using UnityEngine;

public class DrunkEffect : MonoBehaviour
{
	public Material mat;
	private float value = 300f;
	private bool start;

	private void OnEnable()
	{
		Invoke("TurnOff", 20f);
		Invoke("FadeOut", 10f);
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		mat.SetFloat("_Distortion", value);
		if (start && value < 1000f)
			value += Time.deltaTime * 70f;
		Graphics.Blit(src, dest, mat);
	}

	private void FadeOut()
	{
		start = true;
	}

	private void TurnOff()
	{
		value = 300f;
		start = false;
		this.enabled = false;
	}
}
