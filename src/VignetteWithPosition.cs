/*
 * A screen image effect that draws a vignette centred on a target's on-screen position.
 * OnSetTarget sets the target power to 1 and OnLostTarget sets it to 0. Update moves the current
 * power toward the target power and converts the target's world position to viewport coordinates
 * using Camera.main. OnRenderImage passes both values to the material and blits the frame through
 * it.
 */
using System.Collections;
using UnityEngine;

public class VignetteWithPosition : MonoBehaviour
{
	[SerializeField] private Shader m_Shader;
	Vector2 m_TargetViewportPosition = Vector2.zero;

	Material m_Material;
	Transform m_Target;

	float m_CurrentPower;
	float m_TargetPower;

	Coroutine m_CurrentWaitingCoroutine;

    public Material Material
    {
        get
        {
            if (m_Material == null)
            {
                m_Material = new Material(m_Shader);
                // HideAndDontSave keeps the runtime material out of the scene hierarchy and out of
                // saved assets.
                m_Material.hideFlags = HideFlags.HideAndDontSave;
            }

            return m_Material;
        }
    }

    private void OnEnable()
    {
        Subscribe();
    }

    private void OnDisable()
    {
        Unsubscribe();
    }

    private void OnSetTarget(IObjectModel target)
    {
        m_Target = target.transform;
        m_TargetPower = 1;
    }

    private void OnLostTarget(IObjectModel target)
    {
        m_TargetPower = 0;
    }

    private void Update()
    {
        if (m_CurrentPower != m_TargetPower)
        {
            // Moves at one unit per second of unscaled time, so a fade from 0 to 1 takes one
            // second and still runs when timeScale is 0.
            m_CurrentPower = Mathf.MoveTowards(m_CurrentPower, m_TargetPower, Time.unscaledDeltaTime);
        }

        if (m_Target != null)
        {
            // Viewport coordinates run from 0 to 1, starting at the bottom-left of the screen.
            m_TargetViewportPosition = Camera.main.WorldToViewportPoint(m_Target.position);
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Material.SetVector("_ViewportCoords", new Vector4(m_TargetViewportPosition.x, m_TargetViewportPosition.y));
        Material.SetFloat("_Pow", m_CurrentPower);

        Graphics.Blit(source, destination, Material);
    }

    void Subscribe()
    {
        // Stops any earlier wait so that only one subscription coroutine runs after repeated
        // enables.
        if (m_CurrentWaitingCoroutine != null)
            StopCoroutine(m_CurrentWaitingCoroutine);
        m_CurrentWaitingCoroutine = StartCoroutine(WaitForPlayerAndSubscribe());
    }

    IEnumerator WaitForPlayerAndSubscribe()
    {
        yield break;
    }

    void Unsubscribe()
    {
    }
}
