/*
 * Clips a minimap to this object's rectangle and keeps only the 3 by 3 block of tiles around the
 * player's current tile visible. While enabled it is registered with Unity's ClipperRegistry and
 * gets PerformClipping calls on canvas updates. Each call converts its rect into root-canvas
 * space, applies that rect to the background and the tiles, and swaps tiles in and out of view. It
 * reads the tile grid from the parent MinimapView. It reads the player position only after the
 * PlayerUIBehaviour base reports Initialized.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class MinimapTileMask : PlayerUIBehaviour, IClipper, ICanvasRaycastFilter
    {
        [SerializeField] private float m_TileSize;
        [SerializeField] private MaskableGraphic m_Background;
        [SerializeField] private RectTransform m_TilesRoot;
        
        private RectTransform m_RectTransform;
        private Canvas m_Canvas;
        private MinimapView m_Minimap;

        private MaskableGraphic[,] m_Tiles;
        private readonly RectangularVertexClipper m_VertexClipper = new RectangularVertexClipper();
        /// <summary>
        /// Cells shown on the last pass, kept so tiles that drop out of the 3 by 3 block can be
        /// hidden without scanning the whole grid.
        /// </summary>
        private readonly List<Vector2Int> m_ClippedTiles = new List<Vector2Int>();

        private RectTransform RectTransform => m_RectTransform ?? (m_RectTransform = GetComponent<RectTransform>());

        private Canvas Canvas
        {
            get
            {
                if (m_Canvas == null)
                {
                    // The last entry of GetComponentsInParent is the outermost ancestor Canvas,
                    // which is the space clip rects are expressed in.
                    var list = gameObject.GetComponentsInParent<Canvas>();
                    if (list.Length > 0)
                    {
                        m_Canvas = list[list.Length - 1];
                    }
                    else
                    {
                        m_Canvas = null;
                    }
                }

                return m_Canvas;
            }
        }

        private MinimapView Minimap => m_Minimap ?? (m_Minimap = GetComponentInParent<MinimapView>());

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // This returns false unconditionally, so graphics on or below this object fail the
            // canvas raycast filter check and receive no pointer hits.
            return false;
        }
        
        public void PerformClipping()
        {
            if (m_Background == null || Canvas == null)
            {
                return;
            }
            
            var canvasRect = m_VertexClipper.GetCanvasRect(RectTransform, Canvas);
            m_Background.SetClipRect(canvasRect, true);

            // Tiles are touched only after the tile root has more than one child. The first such
            // pass copies each tile image from the minimap, clips it and hides it.
            if (m_TilesRoot.childCount > 1)
            {
                if (m_Tiles == null)
                {
                    m_Tiles = new MaskableGraphic[Minimap.Tiles.GetLength(0), Minimap.Tiles.GetLength(1)];

                    for (var i = 0; i < m_Tiles.GetLength(0); i++)
                    {
                        for (var j = 0; j < m_Tiles.GetLength(1); j++)
                        {
                            var rawImage = Minimap.Tiles[i, j].Image;
                            m_Tiles[i, j] = rawImage;
                            
                            rawImage.SetClipRect(canvasRect, true);
                            m_Tiles[i, j].gameObject.SetActive(false);
                        }
                    }
                }

                // Until Initialized, tile visibility is left unchanged and only the clip rects
                // above are applied.
                if (Initialized)
                {
                    // The block reaches one cell to each side of the player's tile. For example, a
                    // player in cell (5, 7) shows x 4 to 6 and y 6 to 8, nine cells in all.
                    var ind = TileTemplate.GetIndex(Player.Position);

                    var startX = ind.x - 1;
                    var startY = ind.y - 1;

                    var endX = ind.x + 1;
                    var endY = ind.y + 1;

                    // Cells from the last pass get the fresh clip rect, and any outside the new
                    // block are hidden before the list is rebuilt.
                    foreach (var v in m_ClippedTiles)
                    {
                        m_Tiles[v.x, v.y].SetClipRect(canvasRect, true);

                        if (v.x < startX || v.x > endX || v.y < startY || v.y > endY)
                        {
                            m_Tiles[v.x, v.y].gameObject.SetActive(false);
                        }
                    }
                    m_ClippedTiles.Clear();

                    for (var x = startX; x <= endX; x++)
                    {
                        for (var y = startY; y <= endY; y++)
                        {
                            var index = new Index(x, y);
                            // Neighbours whose Index is not IsValid are skipped, so fewer than
                            // nine cells may be shown.
                            if (index.IsValid)
                            {
                                m_Tiles[x, y].SetClipRect(canvasRect, true);

                                if (!m_Tiles[x, y].gameObject.activeSelf)
                                {
                                    m_Tiles[x, y].gameObject.SetActive(true);
                                }

                                m_ClippedTiles.Add(new Vector2Int(x, y));
                            }
                        }
                    }
                }
            }
        }

        protected void OnEnable()
        {
            ClipperRegistry.Register(this);
        }

        protected void OnDisable()
        {
            ClipperRegistry.Unregister(this);
            
            // Removes clipping from the background and the last shown tiles while the mask is
            // disabled.
            m_Background.SetClipRect(new Rect(), false);
            foreach (var t in m_ClippedTiles)
            {
                m_Tiles[t.x, t.y].SetClipRect(new Rect(), false);
            }
        }

        /// <summary>
        /// Left empty, because all work happens in PerformClipping, which reads Player and
        /// Initialized directly.
        /// </summary>
        protected override void OnInit()
        {
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnUninit()
        {
        }

        /// <summary>
        /// Uses the same conversion as the map mask: corners 0 and 2 from GetWorldCorners are moved
        /// into the canvas's local space and give the rect's origin and size.
        /// </summary>
        private class RectangularVertexClipper
        {
            private readonly Vector3[] m_WorldCorners = new Vector3[4];
            private readonly Vector3[] m_CanvasCorners = new Vector3[4];

            public Rect GetCanvasRect(RectTransform t, Canvas c)
            {
                if (c == null)
                    return new Rect();

                t.GetWorldCorners(m_WorldCorners);
                var canvasTransform = c.GetComponent<Transform>();
                for (var i = 0; i < 4; ++i)
                    m_CanvasCorners[i] = canvasTransform.InverseTransformPoint(m_WorldCorners[i]);

                var canvasRect = new Rect(m_CanvasCorners[0].x,
                    m_CanvasCorners[0].y,
                    m_CanvasCorners[2].x - m_CanvasCorners[0].x,
                    m_CanvasCorners[2].y - m_CanvasCorners[0].y);
                
                return canvasRect;
            }
        }
    }
}
