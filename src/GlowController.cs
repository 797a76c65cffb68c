/*
 * Outlines registered objects with a glow. Each frame the camera command buffer is rebuilt to draw
 * their renderers with a glow material into a screen-size prepass texture. That texture is
 * downsampled into a half-size texture, blurred with four ping-pong pass pairs, and both are
 * published as global shader textures. OnRenderImage then composites the frame with a material
 * scaled by Intensity. Register and Unregister only set flags; the per-frame rebuild fades entries
 * in and out and removes finished or destroyed ones.
 */
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;
using UnityEngine.Rendering;


public class GlowController : PlayerUIBehaviour
{
    /// <summary>
    /// Transition goes from 0 to 1 as the glow fades in. Delete marks a pending fade-out. Renderers
    /// are captured once, at registration.
    /// </summary>
    private class GlowObject
    {
        public GameObject Object;

        public Renderer[] Renderers;

        public float Transition;

        public bool Delete;
    }

    [SerializeField]
    [Range(0f, 10f)]
    private float Intensity = 2;

    [SerializeField]
    private Color GlowColor = new Color(0.90588236f, 0.6509804f, 0.24705882f, 1f);

    [SerializeField]
    private float TransitionDuration = 0.1f;

    private List<GlowObject> _glowableObjects = new List<GlowObject>();

    /// <summary>
    /// _renderersCache collects every renderer found during one recursive walk, while
    /// _renderersCache2 receives the components of the object currently being visited.
    /// </summary>
    private List<Renderer> _renderersCache = new List<Renderer>();

    private List<Renderer> _renderersCache2 = new List<Renderer>();

    private CommandBuffer _commandBuffer;

    private Camera _camera;

    private Material _glowMat;

    private Material _blurMaterial;

    private Material _compositeMat;

    private Vector2 _blurTexelSize;

    private RenderTexture _prePassRenderTex;

    private RenderTexture _blurPassRenderTex;

    private int _prePassRenderTexID;

    private int _blurPassRenderTexID;

    private int _tempRenderTexID;

    private int _blurSizeID;

    private int _glowColorID;

    /// <summary>
    /// OnRenderImage uses this material whenever a prepass texture exists.
    /// </summary>
    private void Awake()
    {
        _compositeMat = new Material(Shader.Find("Hidden/GlowComposite"));
    }

    /// <summary>
    /// Needs a Camera on the same GameObject; the buffer runs at BeforeImageEffects.
    /// RebuildCommandBuffer relies on the buffer, camera and property IDs set here.
    /// </summary>
    protected override void OnInit()
    {
        _glowMat = new Material(Shader.Find("Hidden/GlowCmdShader"));
        _blurMaterial = new Material(Shader.Find("Hidden/Blur"));
        _prePassRenderTexID = Shader.PropertyToID("_GlowPrePassTex");
        _blurPassRenderTexID = Shader.PropertyToID("_GlowBlurredTex");
        _tempRenderTexID = Shader.PropertyToID("_TempTex0");
        _blurSizeID = Shader.PropertyToID("_BlurSize");
        _glowColorID = Shader.PropertyToID("_GlowColor");
        _commandBuffer = new CommandBuffer();
        _commandBuffer.name = "Glowing Objects Buffer";
        _camera = GetComponent<Camera>();
        _camera.AddCommandBuffer(CameraEvent.BeforeImageEffects, _commandBuffer);
    }

    /// <summary>
    /// Visits obj and then its descendants depth-first. A NoOutline tag returns before the child
    /// loop, so the whole subtree is skipped.
    /// </summary>
    private void CollectRenderers(GameObject obj)
    {
        if (obj.CompareTag("NoOutline"))
        {
            return;
        }
        if (obj.GetComponent<ParticleSystem>() == null)
        {
            obj.GetComponents(_renderersCache2);
        }
        for (int i = 0; i < _renderersCache2.Count; i++)
        {
            _renderersCache.Add(_renderersCache2[i]);
        }
        for (int j = 0; j < obj.transform.childCount; j++)
        {
            CollectRenderers(obj.transform.GetChild(j).gameObject);
        }
    }

    /// <summary>
    /// If the object is already listed, clearing Delete lets it fade back in from its current
    /// Transition. Otherwise a new entry starts at 0. Renderers added to the hierarchy later are
    /// never picked up.
    /// </summary>
    public void RegisterObject(GameObject obj)
    {
        foreach (GlowObject item in _glowableObjects)
        {
            if (item.Object == obj)
            {
                item.Delete = false;
                return;
            }
        }
        // Cleared first because CollectRenderers only appends.
        _renderersCache.Clear();
        CollectRenderers(obj);
        _glowableObjects.Add(new GlowObject
        {
            Object = obj,
            Renderers = _renderersCache.ToArray(),
            Transition = 0f,
            Delete = false
        });
    }

    /// <summary>
    /// Only flags the first matching entry; unknown objects are ignored. The entry is removed in
    /// RebuildCommandBuffer once its fade-out reaches 0.
    /// </summary>
    public void UnregisterObject(GameObject obj)
    {
        for (int i = 0; i < _glowableObjects.Count; i++)
        {
            if (_glowableObjects[i].Object == obj)
            {
                _glowableObjects[i].Delete = true;
                break;
            }
        }
    }

    /// <summary>
    /// Converts the viewport's top-right corner to pixels; for a full-screen camera this equals the
    /// screen width and height.
    /// </summary>
    private Vector2Int GetScreenSize()
    {
        Vector3 vector = _camera.ViewportToScreenPoint(new Vector3(1f, 1f, 0f));
        return new Vector2Int((int)vector.x, (int)vector.y);
    }

    private void RebuildCommandBuffer()
    {
        // Commands are rebuilt from scratch every frame. With no entries the buffer stays empty
        // and the textures keep their last contents.
        _commandBuffer.Clear();
        if (_glowableObjects.Count == 0)
        {
            return;
        }
        // Outline option 0 drops every entry and, if the textures exist, queues one clear of both.
        // They are kept, so OnRenderImage still composites, now with nothing in them.
        if (OptionsMaster.Instance.OutlineOption.SelectedIndex == 0)
        {
            _glowableObjects.Clear();
            if (_prePassRenderTex != null)
            {
                _commandBuffer.SetRenderTarget(_prePassRenderTex);
                _commandBuffer.ClearRenderTarget(clearDepth: true, clearColor: true, Color.clear);
                _commandBuffer.SetRenderTarget(_blurPassRenderTex);
                _commandBuffer.ClearRenderTarget(clearDepth: true, clearColor: true, Color.clear);
            }
            return;
        }
        Vector2Int screenSize = GetScreenSize();
        // Textures are recreated only when missing or when the prepass size no longer matches the
        // viewport, with the old pair released and destroyed first. The blurred texture is half of
        // Screen, e.g. 1920x1080 gives 960x540.
        if (_prePassRenderTex == null || _prePassRenderTex.width != screenSize.x || _prePassRenderTex.height != screenSize.y)
        {
            if (_prePassRenderTex != null)
            {
                _prePassRenderTex.Release();
                Object.DestroyImmediate(_prePassRenderTex);
            }
            if (_blurPassRenderTex != null)
            {
                _blurPassRenderTex.Release();
                Object.DestroyImmediate(_blurPassRenderTex);
            }
            _prePassRenderTex = new RenderTexture(screenSize.x, screenSize.y, 0)
            {
                name = "_GlowPrePassTex",
                format = RenderTextureFormat.ARGB32,
                antiAliasing = 1
            };
            _blurPassRenderTex = new RenderTexture(Screen.width >> 1, Screen.height >> 1, 0)
            {
                name = "_GlowBlurredTex",
                format = RenderTextureFormat.ARGB32,
                antiAliasing = 1
            };
        }
        _commandBuffer.SetRenderTarget(_prePassRenderTex);
        _commandBuffer.ClearRenderTarget(clearDepth: true, clearColor: true, Color.clear);
        // Decrementing i after RemoveAt makes sure the entry that shifts into slot i is not
        // skipped.
        for (int i = 0; i < _glowableObjects.Count; i++)
        {
            if (_glowableObjects[i].Delete)
            {
                // Each frame the value moves by deltaTime/TransitionDuration. With the default 0.1
                // s at 60 fps that step is about 0.167, so a full fade takes six frames.
                _glowableObjects[i].Transition = Mathf.Clamp01(_glowableObjects[i].Transition - Time.deltaTime / TransitionDuration);
            }
            else
            {
                _glowableObjects[i].Transition = Mathf.Clamp01(_glowableObjects[i].Transition + Time.deltaTime / TransitionDuration);
            }
            // Destroyed objects compare equal to null under Unity's equality, so they are dropped
            // at once. Flagged entries are dropped only after fully fading out.
            if ((_glowableObjects[i].Object == null || (_glowableObjects[i].Delete && _glowableObjects[i].Transition <= 0f)))
            {
                _glowableObjects.RemoveAt(i);
                i--;
                continue;
            }
            // While the pause menu is active the colour stays black, the same as Transition 0, and
            // entries are kept.
            Color value = Color.black;
            if (!PlayerUIRoot.PauseMenu.IsActive)
            {
                value = Color.Lerp(Color.black, GlowColor, _glowableObjects[i].Transition);
            }
            // Set globally before this object's draws, so each object renders at its own fade
            // level.
            _commandBuffer.SetGlobalColor(_glowColorID, value);
            for (int j = 0; j < _glowableObjects[i].Renderers.Length; j++)
            {
                // Null, inactive or disabled renderers are skipped but stay in the array, so they
                // draw again once re-enabled.
                if (!(_glowableObjects[i].Renderers[j] == null) && _glowableObjects[i].Renderers[j].gameObject.activeInHierarchy && _glowableObjects[i].Renderers[j].enabled)
                {
                    // Draws once per material slot, so every submesh index gets the glow material.
                    for (int k = 0; k < _glowableObjects[i].Renderers[j].sharedMaterials.Length; k++)
                    {
                        _commandBuffer.DrawRenderer(_glowableObjects[i].Renderers[j], _glowMat, k);
                    }
                }
            }
        }
        // Half-size temporary target used for the ping-pong blur.
        _commandBuffer.GetTemporaryRT(_tempRenderTexID, Screen.width >> 1, Screen.height >> 1, 0, FilterMode.Bilinear);
        // Copying the full-size prepass into the half-size texture downsamples it.
        _commandBuffer.Blit(_prePassRenderTex, _blurPassRenderTex);
        // Blur offset of 1.5 texels of the half-size target, e.g. 1.5/960 horizontally at 1920
        // wide.
        _blurTexelSize = new Vector2(1.5f / (Screen.width >> 1), 1.5f / (Screen.height >> 1));
        _commandBuffer.SetGlobalVector(_blurSizeID, _blurTexelSize);
        // Blur pass 0 writes into the temp target and pass 1 writes back, so after four rounds the
        // result is in _blurPassRenderTex.
        for (int l = 0; l < 4; l++)
        {
            _commandBuffer.Blit(_blurPassRenderTex, _tempRenderTexID, _blurMaterial, 0);
            _commandBuffer.Blit(_tempRenderTexID, _blurPassRenderTex, _blurMaterial, 1);
        }
        _commandBuffer.SetGlobalTexture(_prePassRenderTexID, _prePassRenderTex);
        _commandBuffer.SetGlobalTexture(_blurPassRenderTexID, _blurPassRenderTex);
    }

    /// <summary>
    /// Detaches the buffer from the camera before releasing it.
    /// </summary>
    protected override void OnUninit()
    {
        if (_camera != null && _commandBuffer != null)
            _camera.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, _commandBuffer);
        if (_commandBuffer != null)
            _commandBuffer.Release();
    }

    protected override void OnUpdate()
    {
        RebuildCommandBuffer();
    }

    /// <summary>
    /// Before any prepass texture exists, the frame is copied through unchanged.
    /// </summary>
    private void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        if (_prePassRenderTex != null)
        {
            _compositeMat.SetFloat("_Intensity", Intensity);
            Graphics.Blit(src, dst, _compositeMat, 0);
        }
        else
        {
            Graphics.Blit(src, dst);
        }
    }
}
