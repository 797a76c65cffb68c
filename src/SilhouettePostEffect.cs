/*
 * Draws silhouettes of the player and registered creatures into private color and depth render
 * textures, then composites them over the frame in OnRenderImage. The drawing uses a command
 * buffer that the camera runs before image effects. OnInit creates the draw material, texture ids
 * and buffer and attaches the buffer; OnUninit detaches it and frees the buffer, textures and draw
 * material. OnUpdate relies on those and re-records the whole buffer each call. Creatures are
 * registered through the static ShowSilhouette and HideSilhouette, which route to the most
 * recently awakened instance. Compositing is skipped while the pause menu is active.
 */
using System;
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;
using UnityEngine.Rendering;

public class SilhouettePostEffect : PlayerUIBehaviour
{
    [SerializeField] private Color m_PlayerColor = Color.white;
    [SerializeField] private Color m_CreatureColor = Color.red;
    private Camera m_Camera;
    private CommandBuffer m_CommandBuffer;
    private RenderTexture m_ColorTex;
    private RenderTexture m_DepthTex;
    private Material m_DrawMat;
    private Material m_ComposeMat;
    private int m_SilhouetteColorTexID;
    private int m_SilhouetteDepthTexID;
    private int m_ColorID;
    
    /// <summary>
    /// Player renderers are re-collected every OnUpdate. Each creature's list is a snapshot taken
    /// when it is added.
    /// </summary>
    private List<Renderer> m_PlayerRenderers = new List<Renderer>();
    private Dictionary<GameObject, List<Renderer>> m_CreatureRenderers = new Dictionary<GameObject, List<Renderer>>();
    
    /// <summary>
    /// A reused list for reading shared materials without a new list per renderer.
    /// </summary>
    private readonly List<Material> m_MaterialsCache = new List<Material>();

    private void CollectRenderers(Transform obj, List<Renderer> result)
    {
        obj.GetComponentsInChildren( result );
        int i = 0;
        // Particle renderers are removed in place. The index advances only when nothing was
        // removed, so consecutive particle renderers are all caught.
        while( i < result.Count )
        {
            if( result[i] is ParticleSystemRenderer )
            {
                result.RemoveAt( i );
            }
            else
            {
                ++i;
            }
        }
    }

    private void Awake()
    {
        // Set unconditionally, so the most recently awakened instance receives the static calls.
        s_Instance = this;
        m_ColorID = Shader.PropertyToID( "_Color" );

        m_ComposeMat = new Material( Shader.Find( "Hidden/SilhouetteCompositor" ) );
    }

    protected override void OnInit()
    {
        m_DrawMat = new Material( Shader.Find( "Hidden/SilhouetteCmdShader" ) );
        m_SilhouetteColorTexID = Shader.PropertyToID( "_SilhouetteColorTex" );
        m_SilhouetteDepthTexID = Shader.PropertyToID( "_SilhouetteDepthTex" );
        
        m_Camera = GetComponent<Camera>();
        m_CommandBuffer = new CommandBuffer {name = "Silhouette Buffer"};
        // Running before image effects means the silhouette textures are filled before
        // OnRenderImage composites them.
        m_Camera.AddCommandBuffer( CameraEvent.BeforeImageEffects, m_CommandBuffer );
    }

    protected override void OnUninit()
    {
        if( m_Camera != null && m_CommandBuffer != null )
        {
            m_Camera.RemoveCommandBuffer( CameraEvent.BeforeImageEffects, m_CommandBuffer );
        }
        if( m_CommandBuffer != null )
        {
            m_CommandBuffer.Release();
        }
        if( m_ColorTex != null )
        {
            m_ColorTex.Release();
            DestroyImmediate( m_ColorTex );
            m_ColorTex = null;
        }
        if( m_DepthTex != null )
        {
            m_DepthTex.Release();
            DestroyImmediate( m_DepthTex );
            m_DepthTex = null;
        }
        if( m_DrawMat != null )
        {
            Destroy( m_DrawMat );
            m_DrawMat = null;
        }
    }

    public void AddCreature( GameObject creature )
    {
        // A repeated add is ignored and keeps the first renderer snapshot.
        if( m_CreatureRenderers.ContainsKey( creature ) )
        {
            return;
        }
        var cache = new List<Renderer>();
        CollectRenderers( creature.transform, cache );
        m_CreatureRenderers[creature] = cache;
    }
    
    public void RemoveCreature( GameObject creature )
    {
        m_CreatureRenderers.Remove( creature );
    }

    private void DrawRenderers( List<Renderer> renderers, Color color )
    {
        // The colour is set once per list as global _Color, so every renderer in the list draws
        // with it.
        m_CommandBuffer.SetGlobalColor( m_ColorID, color );

        for( var i = 0; i < renderers.Count; i++ )
        {
            // Destroyed, inactive or disabled renderers are skipped. This is checked when the
            // buffer is recorded, not when it executes.
            if( renderers[i] != null && renderers[i].gameObject.activeInHierarchy && renderers[i].enabled )
            {
                m_MaterialsCache.Clear();
                renderers[i].GetSharedMaterials( m_MaterialsCache );
                for( var j = 0; j < m_MaterialsCache.Count; j++ )
                {
                    // One draw per submesh index, all with the silhouette material. The renderer's
                    // own materials only supply the count.
                    m_CommandBuffer.DrawRenderer( renderers[i], m_DrawMat, j );
                }
            }
        }
    }

    private Vector2Int GetScreenSize()
    {
        // Viewport (1,1) maps to the top-right of the camera's pixel rect. For example, a
        // full-screen 1920x1080 camera gives (1920, 1080); the casts then truncate.
        Vector3 pos = m_Camera.ViewportToScreenPoint( new Vector3( 1, 1, 0 ) );
        return new Vector2Int( ( int ) pos.x, ( int ) pos.y );
    }

    protected override void OnUpdate()
    {
        // Commands are rebuilt from scratch each update, so no draws from the previous frame
        // remain.
        m_CommandBuffer.Clear();
        
        var screenSize = GetScreenSize();
        // Both textures are recreated only when the size changes. The color texture has no depth
        // buffer; the separate 24-bit depth texture provides it.
        if (m_ColorTex == null || m_ColorTex.width != screenSize.x || m_ColorTex.height != screenSize.y)
        {
            if (m_ColorTex != null)
            {
                m_ColorTex.Release();
                DestroyImmediate(m_ColorTex);
            }
            if (m_DepthTex != null)
            {
                m_DepthTex.Release();
                DestroyImmediate(m_DepthTex);
            }

            m_ColorTex = new RenderTexture( screenSize.x, screenSize.y, 0 ) {name = "_SilhouetteColorTex", format = RenderTextureFormat.ARGB32, antiAliasing = 1};
            m_DepthTex = new RenderTexture( screenSize.x, screenSize.y, 24 ) {name = "_SilhouetteDepthTex", format = RenderTextureFormat.Depth, antiAliasing = 1};
        }

        m_PlayerRenderers.Clear();
        CollectRenderers( Player.transform, m_PlayerRenderers );

        m_CommandBuffer.SetRenderTarget( m_ColorTex, m_DepthTex );
        // Clearing colour to transparent and resetting depth removes last frame's silhouettes.
        m_CommandBuffer.ClearRenderTarget( true, true, Color.clear );
        
        
        foreach( var creature in m_CreatureRenderers.Values )
        {
            DrawRenderers( creature, m_CreatureColor);
        }

        // The player is recorded after all creatures.
        DrawRenderers( m_PlayerRenderers, m_PlayerColor);
        
        // The textures are exposed globally under _SilhouetteColorTex and _SilhouetteDepthTex for
        // the compositing shader.
        m_CommandBuffer.SetGlobalTexture( m_SilhouetteColorTexID, m_ColorTex );
        m_CommandBuffer.SetGlobalTexture( m_SilhouetteDepthTexID, m_DepthTex );
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Pass 0 of the compose material runs only once textures exist and the pause menu is
        // closed; otherwise the frame is copied unchanged.
        if( m_ColorTex != null && !PlayerUIRoot.PauseMenu.IsActive )
        {
            Graphics.Blit( source, destination, m_ComposeMat , 0 );
        }
        else
        {
            Graphics.Blit( source, destination );
        }
    }

    private static SilhouettePostEffect s_Instance; 
	public static void ShowSilhouette( GameObject creature )
	{
	    // With no instance, the call does nothing.
	    s_Instance?.AddCreature( creature );
	}
	
	public static void HideSilhouette( GameObject creature )
	{
	    s_Instance?.RemoveCreature( creature );
	}
}
