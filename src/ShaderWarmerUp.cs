/*
 * Prewarms every assigned shader variant collection once, in Awake.
 */
using UnityEngine;

public class ShaderWarmerUp : MonoBehaviour
{
    [SerializeField] private ShaderVariantCollection[] shaderVariantCollections;

    private void Awake()
    {
        foreach (var svc in shaderVariantCollections)
        {
            svc.WarmUp();
        }
    }
}
