/*
 * Clips a map view to this object's rectangle the way a RectMask2D does, and shows only the map
 * tiles whose cells overlap the visible area. While enabled it is registered with Unity's
 * ClipperRegistry, which calls PerformClipping on canvas updates. Each call converts this object's
 * rect into root-canvas space and applies that rect to the background, to the tiles in view and to
 * the map's current icons and marks. It also switches tile objects on or off. The tiles shown in
 * the previous call are kept in a list, so tiles that have left the view can be switched off
 * without scanning the whole grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrandNewUI
{
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public class MapRectMask : UIBehaviour, IClipper, ICanvasRaycastFilter
    {
        [SerializeField] private MaskableGraphic m_Background;
        [SerializeField] private RectTransform m_TilesRoot;
        
        private RectTransform m_RectTransform;
        private Canvas m_Canvas;
        private MainMapView m_Map;

        /// <summary>
        /// Tile images copied from the map view and indexed [x, y] like Map.Tiles. The grid is
        /// filled once, on the first clipping pass that finds tiles under the root.
        /// </summary>
        private MaskableGraphic[,] m_Tiles;
        private readonly RectangularVertexClipper m_VertexClipper = new RectangularVertexClipper();
        /// <summary>
        /// Cells made visible in the last pass; used to refresh their clip rects and to hide those
        /// no longer in range.
        /// </summary>
        private readonly List<Vector2Int> m_ClippedTiles = new List<Vector2Int>();

        /// <summary>
        /// Cached on first access; the component is looked up only while the field is null.
        /// </summary>
        private RectTransform RectTransform => m_RectTransform ?? (m_RectTransform = GetComponent<RectTransform>());

        private Canvas Canvas
        {
            get
            {
                if (m_Canvas == null)
                {
                    // GetComponentsInParent lists this object first and then its ancestors going
                    // up, so the last entry is the outermost Canvas. Clip rects are expressed in
                    // that canvas's space.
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

        private MainMapView Map => m_Map ?? (m_Map = GetComponentInParent<MainMapView>());

        /// <summary>
        /// Side of one tile cell in the tile root's local units; tile indices come from dividing
        /// local coordinates by it.
        /// </summary>
        private float TileSize => 50f;
        
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // An inactive mask accepts no raycasts; when active, only points inside this rect
            // pass.
            if (!isActiveAndEnabled)
                return false;

            return RectTransformUtility.RectangleContainsScreenPoint(RectTransform, sp, eventCamera);
        }

        public void PerformClipping()
        {
            // With no background or no canvas, nothing is clipped, tiles included.
            if (m_Background == null || Canvas == null)
            {
                return;
            }
            
            var canvasRect = m_VertexClipper.GetCanvasRect(RectTransform, Canvas);
            m_Background.SetClipRect(canvasRect, true);

            // Tiles are handled only once the tile root holds more than one child.
            if (m_TilesRoot.childCount > 1)
            {
                // On the first pass every tile image is copied, given the clip rect and
                // deactivated, so the loops below turn on only the cells in view.
                if (m_Tiles == null)
                {
                    m_Tiles = new MaskableGraphic[Map.Tiles.GetLength(0), Map.Tiles.GetLength(1)];

                    for (var i = 0; i < m_Tiles.GetLength(0); i++)
                    {
                        for (var j = 0; j < m_Tiles.GetLength(1); j++)
                        {
                            var rawImage = Map.Tiles[i, j].Image;
                            m_Tiles[i, j] = rawImage;
                            
                            rawImage.SetClipRect(canvasRect, true);
                            m_Tiles[i, j].gameObject.SetActive(false);
                        }
                    }
                }

                // The visible area expressed in the tile root's local space, from which the
                // covered cell range is derived.
                var rect = m_VertexClipper.GetRelativeRect2(RectTransform, m_TilesRoot);

                // Flooring the start and ceiling the end widen the range to every cell touched.
                // For example, with xMin 120, xMax 380 and size 50, startX is 2 and endX is 8, and
                // the inclusive loop visits columns 2 through 8.
                var startX = Mathf.FloorToInt(rect.xMin / TileSize);
                var startY = Mathf.FloorToInt(rect.yMin / TileSize);

                var endX = Mathf.CeilToInt(rect.xMax / TileSize);
                var endY = Mathf.CeilToInt(rect.yMax / TileSize);

                // Cells visible last pass get the new clip rect, and those outside the new range
                // are hidden. Cells still in range stay active and are added back below.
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
                        // Coordinates whose Index is not IsValid are skipped, so the range may
                        // reach past the grid without indexing it.
                        if (index.IsValid)
                        {
                            m_Tiles[x, y].SetClipRect(canvasRect, true);
                            
                            // The activeSelf check avoids calling SetActive on tiles that are
                            // already shown.
                            if (!m_Tiles[x, y].gameObject.activeSelf)
                            {
                                m_Tiles[x, y].gameObject.SetActive(true);
                            }
                            
                            m_ClippedTiles.Add(new Vector2Int(x, y));
                        }
                    }
                }
                
                // Icons and marks get the same clip rect on every pass; they are never hidden by
                // range.
                foreach (var icon in Map.CurrentIcons)
                {
                    icon.SetClipRect(canvasRect, true);
                }
                
                foreach (var icon in Map.CurrentMarks)
                {
                    icon.SetClipRect(canvasRect, true);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            ClipperRegistry.Register(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            ClipperRegistry.Unregister(this);
            
            // Clearing the clip on the background and on the last visible tiles lets them draw
            // unclipped while the mask is off; hidden tiles stay inactive.
            m_Background.SetClipRect(new Rect(), false);
            foreach (var t in m_ClippedTiles)
            {
                m_Tiles[t.x, t.y].SetClipRect(new Rect(), false);
            }
        }

        /// <summary>
        /// Converts a RectTransform's corners into another transform's local space and builds a
        /// Rect from them. The corner buffers are reused between calls instead of being allocated
        /// each time.
        /// </summary>
        private class RectangularVertexClipper
        {
            private readonly Vector3[] m_WorldCorners = new Vector3[4];
            private readonly Vector3[] m_CanvasCorners = new Vector3[4];

            public Rect GetCanvasRect(RectTransform t, Canvas c)
            {
                if (c == null)
                    return new Rect();

                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that
                // order, so corners 0 and 2 give the rect's minimum and its size.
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
            
            public Rect GetRelativeRect(RectTransform t, RectTransform c)
            {
                t.GetWorldCorners(m_WorldCorners);
                var canvasTransform = c.GetComponent<Transform>();
                for (var i = 0; i < 4; ++i)
                    m_CanvasCorners[i] = canvasTransform.InverseTransformPoint(m_WorldCorners[i]);

                // Shifts the position by half of c's width and height, so a point at c's pivot
                // maps to (width/2, height/2).
                var canvasRect = new Rect(m_CanvasCorners[0].x + c.rect.width / 2,
                    m_CanvasCorners[0].y + c.rect.height / 2,
                    m_CanvasCorners[2].x - m_CanvasCorners[0].x,
                    m_CanvasCorners[2].y - m_CanvasCorners[0].y);
                
                return canvasRect;
            }

            public Rect GetRelativeRect2(RectTransform t, RectTransform c)
            {
                // A null target gives an empty rect, which makes the cell range 0 to 0.
                if (c == null)
                    return new Rect();
                
                t.GetWorldCorners(m_WorldCorners);
                for (var i = 0; i < 4; ++i)
                    m_CanvasCorners[i] = c.InverseTransformPoint(m_WorldCorners[i]);

                var canvasRect = new Rect(m_CanvasCorners[0].x,
                    m_CanvasCorners[0].y,
                    m_CanvasCorners[2].x - m_CanvasCorners[0].x,
                    m_CanvasCorners[2].y - m_CanvasCorners[0].y);
                
                return canvasRect;
            }
        }
    }
}
