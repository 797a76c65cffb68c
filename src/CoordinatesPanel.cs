/*
 * Builds row and column number labels along the map edges and keeps them matched to the map grid's
 * zoom and scroll. Start spawns one label per world column and row, then ResizeCoords sizes each
 * to the grid cell size times the content scale and records the strip totals in m_fullSizeX and
 * m_fullSizeY. CalcHorizontal and CalcVertical read those totals with the scrollbars to slide the
 * strips, so they depend on a prior resize. The public ResizeCoords also steps the label font size
 * with the scroll wheel between the configured bounds.
 */
using UnityEngine;
using UnityEngine.UI;
using WildMap;

public class CoordinatesPanel : MonoBehaviour
{
    /// <summary>
    /// Font size bounds that clamp the wheel-driven changes in the public ResizeCoords.
    /// </summary>
    [SerializeField]
    private int m_minFontSize = 14;

    [SerializeField]
    private int m_maxFontSize = 30;

    [SerializeField]
    private Scrollbar m_horizontalScrollbar;
    [SerializeField]
    private Scrollbar m_verticalScrollbar;

    [SerializeField]
    private Coordinate m_horizontalCoordPrefab;
    [SerializeField]
    private Coordinate m_verticalCoordPrefab;

    private VerticalLayoutGroup m_verticalLayoutGroup;
    private HorizontalLayoutGroup m_horizontalLayoutGroup;

    private MapFocus m_mapFocus;

    private Coordinate[] m_horizontalCoordinates;
    private Coordinate[] m_verticalCoordinates;

    private float m_baseSpacing;
    /// <summary>
    /// Unscaled cell width from the grid, used for both the column widths and the row heights.
    /// </summary>
    private float m_baseCellSize;

    private float m_xFactor;
    private float m_yFactor;

    /// <summary>
    /// Total strip lengths including spacing, recomputed by each ResizeCoords and read by
    /// CalcHorizontal and CalcVertical.
    /// </summary>
    private float m_fullSizeX;
    private float m_fullSizeY;

    private void Awake()
    {
        // MapFocus must sit on the same object; its grid and content scale drive every size
        // computed here.
        m_mapFocus = GetComponent<MapFocus>();

        m_horizontalLayoutGroup = GetComponentInChildren<HorizontalLayoutGroup>();
        m_verticalLayoutGroup = GetComponentInChildren<VerticalLayoutGroup>();
    }

    private void Start()
    {
        for (int i = 0; i < World.current.Width; i++)
        {
            Coordinate coord = GameObject.Instantiate<Coordinate>(m_horizontalCoordPrefab, m_horizontalLayoutGroup.transform);
            // Scale is reset to one so the label keeps its prefab size whatever the parent's scale
            // is when it is instantiated.
            coord.transform.localScale = Vector3.one;
            coord.CoordText.text = i.ToString();
        }

        // Rows are added from Height - 1 down to 0, so row 0 ends up last in the vertical layout.
        for (int i = World.current.Height - 1; i >= 0; i--)
        {
            Coordinate coord = GameObject.Instantiate<Coordinate>(m_verticalCoordPrefab, m_verticalLayoutGroup.transform);
            coord.transform.localScale = Vector3.one;
            coord.CoordText.text = i.ToString();
        }

        m_baseSpacing = m_mapFocus.GridLayoutGroup.spacing.x * m_mapFocus.content.localScale.x;
        m_baseCellSize = m_mapFocus.GridLayoutGroup.cellSize.x;
        m_horizontalLayoutGroup.spacing = m_baseSpacing;
        m_verticalLayoutGroup.spacing = m_baseSpacing;

        // Gathered after spawning so the arrays hold every label; any Coordinate already under the
        // groups is included too.
        m_horizontalCoordinates = m_horizontalLayoutGroup.GetComponentsInChildren<Coordinate>();
        m_verticalCoordinates = m_verticalLayoutGroup.GetComponentsInChildren<Coordinate>();

        ResizeCoords(m_mapFocus.content.localScale);
    }

    /// <summary>
    /// Example: cell size 100, scale.x 0.5, Width 10 and grid spacing.x 4 give labels 50 wide, a
    /// sum of 500, spacing 2, and m_fullSizeX 500 + 2 * 10 = 520.
    /// </summary>
    private void ResizeCoords(Vector2 scale)
    {
        m_fullSizeX = 0;
        foreach (var horCoord in m_horizontalCoordinates)
        {
            horCoord.CoordRectTransform.sizeDelta = new Vector2(m_baseCellSize * scale.x, horCoord.CoordRectTransform.sizeDelta.y);
            m_fullSizeX += horCoord.CoordRectTransform.sizeDelta.x;
        }

        m_fullSizeY = 0;
        foreach (var vertCoord in m_verticalCoordinates)
        {
            // Only the height changes for row labels, and it uses the width-based base cell size.
            vertCoord.CoordRectTransform.sizeDelta = new Vector2(vertCoord.CoordRectTransform.sizeDelta.x, m_baseCellSize * scale.y);
            m_fullSizeY += vertCoord.CoordRectTransform.sizeDelta.y;
        }

        m_horizontalLayoutGroup.spacing = m_mapFocus.GridLayoutGroup.spacing.x * scale.x;
        m_verticalLayoutGroup.spacing = m_mapFocus.GridLayoutGroup.spacing.y * scale.y;
        // Spacing is added once per label, Width and Height times respectively.
        m_fullSizeX += m_horizontalLayoutGroup.spacing * World.current.Width;
        m_fullSizeY += m_verticalLayoutGroup.spacing * World.current.Height;
    }

    public void CalcHorizontal()
    {
        // The scale divided out here is multiplied back on the next line, so the shift is value *
        // fullSize * (1 - size). Example: m_fullSizeX 520, size 0.25 and value 0.5 give 0.5 * 390
        // = 195, placed at x -195, so the strip moves left as the map scrolls right.
        m_xFactor = (m_fullSizeX - m_fullSizeX * m_horizontalScrollbar.size) / m_mapFocus.content.localScale.x;
        var xShift = m_horizontalScrollbar.value * m_xFactor * m_mapFocus.content.localScale.x;
        xShift = -xShift;
        m_horizontalLayoutGroup.transform.localPosition = new Vector3(xShift, 0f, 0f);
    }

    public void CalcVertical()
    {
        m_yFactor = (m_fullSizeY - m_fullSizeY * m_verticalScrollbar.size) / m_mapFocus.content.localScale.y;
        // Abs(value - 1) is 1 - value for values in 0..1, so value 1 leaves the strip at 0 and
        // value 0 raises it by the whole hidden length; with m_fullSizeY 400 and size 0.5 that is
        // y 200.
        var yShift = Mathf.Abs(m_verticalScrollbar.value-1) * m_yFactor * m_mapFocus.content.localScale.y;
        m_verticalLayoutGroup.transform.localPosition = new Vector3(0f, yShift, 0f);
    }

    public void ResizeCoords(Vector2 scrollDelta, Vector2 scale)
    {
        // The wheel delta is truncated to an int, so a magnitude below 1 changes no font size; a
        // delta of -3 lowers every label by 3 points, stopping at m_minFontSize.
        if (scrollDelta.y < 0)
        {
            foreach (var horCoord in m_horizontalCoordinates)
            {
                horCoord.CoordText.fontSize -= (int)Mathf.Abs(scrollDelta.y);
                if (horCoord.CoordText.fontSize < m_minFontSize)
                {
                    horCoord.CoordText.fontSize = m_minFontSize;
                }
            }

            foreach (var vertCoord in m_verticalCoordinates)
            {
                vertCoord.CoordText.fontSize -= (int)Mathf.Abs(scrollDelta.y);
                if (vertCoord.CoordText.fontSize < m_minFontSize)
                {
                    vertCoord.CoordText.fontSize = m_minFontSize;
                }
            }
        }

        // Positive deltas raise every label the same way, capped at m_maxFontSize; a zero delta
        // skips both branches.
        if (scrollDelta.y > 0)
        {
            foreach (var horCoord in m_horizontalCoordinates)
            {
                horCoord.CoordText.fontSize += (int)Mathf.Abs(scrollDelta.y);
                if(horCoord.CoordText.fontSize > m_maxFontSize)
                {
                    horCoord.CoordText.fontSize = m_maxFontSize;
                }
            }

            foreach (var vertCoord in m_verticalCoordinates)
            {
                vertCoord.CoordText.fontSize += (int)Mathf.Abs(scrollDelta.y);
                if (vertCoord.CoordText.fontSize > m_maxFontSize)
                {
                    vertCoord.CoordText.fontSize = m_maxFontSize;
                }
            }
        }

        // The geometry is recomputed for the new scale whatever the wheel did to the fonts.
        ResizeCoords(scale);
    }
}
