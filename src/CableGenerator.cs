/*
 * Builds cable meshes on start between placement points read from JSON resources. The Order file
 * lists lines, and each line is an ordered array of entries. An entry names a tile and the edge
 * and direction where cables enter and leave it. SetStatesData turns each entry into a Cable
 * struct. For every consecutive pair of entries in a line, both tiles' point files are loaded and
 * six cables are drawn, each joining the i-th exit point of the first tile to the i-th entry point
 * of the next. Every cable is shifted by offset and built with CableBuilder under this object.
 */
using System;
using System.Globalization;
using UnityEngine;


public class CableGenerator : MonoBehaviour
{
    #region Cable Struct

    /// <summary>
    /// Tile names the point resource file. The In fields select the points that receive the cable
    /// from the previous entry, and the Out fields the points that send it to the next entry.
    /// </summary>
    struct Cable //각 케이블의 정보 값을 저장
    {
        private string m_Tile;
        public string Tile
        {
            get { return m_Tile; }
            set { m_Tile = value; }
        }

        public Edge InEdge;
        public Edge OutEdge;
        public Ward InWard;
        public Ward OutWard;

        /// <summary>
        /// None comes first, so it is the zero value and stays in place for any field SetStatesData
        /// does not match.
        /// </summary>
        public enum Edge
        {
            None,
            Up,
            Down
        }
        public enum Ward
        {
            None,
            Forward,
            Backward
        }
    }
    #endregion

    /// <summary>
    /// Its names match the Type strings that the decode methods compare against.
    /// </summary>
    enum LepType
    {
        Mid,
        Cross
    }

    public Material material;
    /// <summary>
    /// Passed as Radius to every CableBuilder, replacing the builder's 0.1 default.
    /// </summary>
    public float cableRadius = 0.03f;
    public Vector3 offset;

    
    private void Start()
    {
        JSONObject m_Order = GetOrders();
        // Number of lines in the Order array. Each line becomes one row of m_Cables, and its entry
        // count is kept in _ConnectedLineOrder.
        int _ConnectedLine = m_Order["Cable"].Count;
        int[] _ConnectedLineOrder = new int[_ConnectedLine];
        Cable[][] m_Cables = new Cable[_ConnectedLine][];

        //각 케이블 정보 입력 로직
        for(int i = 0; i < _ConnectedLine; i++)
        {
            _ConnectedLineOrder[i] = m_Order["Cable"][i].Count;
            m_Cables[i] = new Cable[_ConnectedLineOrder[i]];
            for(int j = 0; j < _ConnectedLineOrder[i]; j++)
            {
                // Cable is a struct, so SetStatesData fills a copy and the result has to be stored
                // back here.
                m_Cables[i][j] = SetStatesData(m_Order, m_Cables[i][j], i, j);
            }
        }

        //각 Construct Points의 좌표를 가져오는 로직
        JSONObject m_FirstPointPosition = new JSONObject();
        JSONObject m_SecondPointPosition = new JSONObject();
        for (int LeadSeq = 0; LeadSeq < _ConnectedLine; LeadSeq++)
        {
            // The loop stops one short of the end because each step pairs entry CableSeq with
            // CableSeq+1. A line of 3 entries gives 2 pairs and 12 cables; a line of 1 entry gives
            // none.
            for(int CableSeq = 0; CableSeq <_ConnectedLineOrder[LeadSeq] -1 ; CableSeq++)
            {
                // Both tile files are loaded for every pair, so an inner entry's file is read once
                // as the second point and again as the first point of the next pair.
                m_FirstPointPosition = GetPositions(m_Cables[LeadSeq][CableSeq].Tile);
                m_SecondPointPosition = GetPositions(m_Cables[LeadSeq][CableSeq+1].Tile);

                // Six cables per pair, one for each point index 0 through 5, so each tile file
                // needs at least six points under the chosen edge and direction.
                for(int i = 0; i < 6; i++)
                {
                    Vector3 _FirstPointPosition = new Vector3();
                    Vector3 _SecondPointPosition = new Vector3();

                    // The first end uses the leaving side of the current entry, and the second end
                    // uses the entering side of the next entry.
                    _FirstPointPosition = DecodeJsonToPosition(m_FirstPointPosition, m_Cables[LeadSeq][CableSeq].OutEdge, m_Cables[LeadSeq][CableSeq].OutWard, i);
                    _SecondPointPosition = DecodeJsonToPosition(m_SecondPointPosition, m_Cables[LeadSeq][CableSeq+1].InEdge, m_Cables[LeadSeq][CableSeq+1].InWard, i);
                    
                    // These temporary objects exist because CableBuilder takes Transforms.
                    // Parenting them before setting position keeps their world coordinates as
                    // decoded.
                    GameObject _FirstPoint = new GameObject();
                    GameObject _SecondPoint = new GameObject();

                    _FirstPoint.transform.parent = this.gameObject.transform;
                    _SecondPoint.transform.parent = this.gameObject.transform;
                    _FirstPoint.transform.position = new Vector3(_FirstPointPosition.x, _FirstPointPosition.y, _FirstPointPosition.z);
                    _SecondPoint.transform.position = new Vector3(_SecondPointPosition.x, _SecondPointPosition.y, _SecondPointPosition.z);

                    _FirstPoint.transform.position += offset;
                    _SecondPoint.transform.position += offset;
                   
                    // The cable is parented to this object and takes the points' positions and
                    // rotation during CreateCable, so destroying the points afterwards does not
                    // move it.
                    CableBuilder m_CableBuilder = new CableBuilder(this.gameObject, _FirstPoint.transform, _SecondPoint.transform, material);
                    m_CableBuilder.Radius = cableRadius;
                    m_CableBuilder.CreateCable();
                   
                    Destroy(_FirstPoint);
                    Destroy(_SecondPoint);
                }
            }
        }
    }


    #region JSON Decoder

    private JSONObject GetOrders()
    {
        JSONObject order = null;
        string orderText = Resources.Load<TextAsset>("Data/LEPPointsPosition/Order").text;
        try
        {
            order = new JSONObject(orderText);
        }
        catch
        {
            Debug.LogError("Cannot parse Order.json");
        }
        
        return order;
    }
    /// <summary>
    /// Loading and parsing are caught separately, and each failure logs the tile name. A failed
    /// parse leaves the result null.
    /// </summary>
    private JSONObject GetPositions(string p_FileName)
    {
        JSONObject points = null;
        string pointsText = null;
        try
        {
            pointsText = Resources.Load<TextAsset>("Data/LEPPointsPosition/" + p_FileName).text;
        }
        catch
        {
            Debug.LogError("LEP Parse Error: Cannot parse " + p_FileName);
        }
        try
        {
            points = new JSONObject(pointsText);
        }
        catch
        {
            Debug.LogError("LEP Parse Error: Cannot parse " + p_FileName);
        }
        return points;
    }
    private Vector3 DecodeJsonToPosition(JSONObject p_Json, Cable.Edge p_Edge, Cable.Ward p_Ward, int p_Index)
    {
        Vector3 _LeadPoint = new Vector3(0,0,0);
        
        // The serialized string keeps its quote marks, which Substring strips; for example "Cross"
        // becomes Cross.
        string _Type = p_Json["Type"].ToString();
        _Type = _Type.Substring(1, _Type.Length - 2);

        string _PositionX = null;
        string _PositionY = null;
        string _PositionZ = null;
        // Mid points are stored per direction, and Cross points per edge and then per direction.
        // p_Index picks one point from that array, and enum ToString supplies the member name as
        // the key.
        if(_Type == "Mid")
        {
            _PositionX = p_Json[p_Ward.ToString()][p_Index]["Position"]["x"].ToString();
            _PositionY = p_Json[p_Ward.ToString()][p_Index]["Position"]["y"].ToString();
            _PositionZ = p_Json[p_Ward.ToString()][p_Index]["Position"]["z"].ToString();
        }
        if(_Type == "Cross")
        {
            _PositionX = p_Json[p_Edge.ToString()][p_Ward.ToString()][p_Index]["Position"]["x"].ToString();
            _PositionY = p_Json[p_Edge.ToString()][p_Ward.ToString()][p_Index]["Position"]["y"].ToString();
            _PositionZ = p_Json[p_Edge.ToString()][p_Ward.ToString()][p_Index]["Position"]["z"].ToString();
        }
        
        // Convert.ToSingle parses with the invariant culture. For any other Type the strings stay
        // null, and null converts to 0, which yields (0,0,0).
        _LeadPoint = new Vector3(Convert.ToSingle(_PositionX, CultureInfo.InvariantCulture), Convert.ToSingle(_PositionY, CultureInfo.InvariantCulture), Convert.ToSingle(_PositionZ, CultureInfo.InvariantCulture));

        return _LeadPoint;
    }
    /// <summary>
    /// Same lookup as DecodeJsonToPosition, but it reads the Rotation object and treats x, y and z
    /// as Euler angles in degrees. An unknown Type gives Euler(0,0,0), the identity rotation.
    /// </summary>
    private Quaternion DecodeJsonToRotation(JSONObject p_Json, Cable.Edge p_Edge, Cable.Ward p_Ward, int p_Index)
    { 
        Quaternion _LeadRotation = new Quaternion(0,0,0,0);

        string _Type = p_Json["Type"].ToString();
        _Type = _Type.Substring(1, _Type.Length - 2);

        string _RotationX = null;
        string _RotationY = null;
        string _RotationZ = null;
        if(_Type == "Mid")
        {
            _RotationX = p_Json[p_Ward.ToString()][p_Index]["Rotation"]["x"].ToString();
            _RotationY = p_Json[p_Ward.ToString()][p_Index]["Rotation"]["y"].ToString();       
            _RotationZ = p_Json[p_Ward.ToString()][p_Index]["Rotation"]["z"].ToString();       
        }
        if(_Type == "Cross")
        {
            _RotationX = p_Json[p_Edge.ToString()][p_Ward.ToString()][p_Index]["Rotation"]["x"].ToString();
            _RotationY = p_Json[p_Edge.ToString()][p_Ward.ToString()][p_Index]["Rotation"]["y"].ToString();       
            _RotationZ = p_Json[p_Edge.ToString()][p_Ward.ToString()][p_Index]["Rotation"]["z"].ToString();       
        }

        _LeadRotation = Quaternion.Euler(Convert.ToSingle(_RotationX, CultureInfo.InvariantCulture),Convert.ToSingle(_RotationY, CultureInfo.InvariantCulture),Convert.ToSingle(_RotationZ, CultureInfo.InvariantCulture));

        return _LeadRotation;
    }
    #endregion

    #region  Set Cable Struct
    /// <summary>
    /// Reads entry j of line i from the Order JSON. Each string field is unquoted and matched to an
    /// enum member; text that matches no case leaves that field as it was.
    /// </summary>
    private Cable SetStatesData(JSONObject p_JsonOrder, Cable p_Cable, int i, int j)
    {
        
        p_Cable.Tile = p_JsonOrder["Cable"][i][j]["Tile"].ToString();
        p_Cable.Tile = p_Cable.Tile.Substring(1, p_Cable.Tile.Length - 2);
        string _EdgeSign = p_JsonOrder["Cable"][i][j]["InEdge"].ToString();
        _EdgeSign = _EdgeSign.Substring(1, _EdgeSign.Length - 2);
        switch(_EdgeSign){
            case "Up":
            p_Cable.InEdge = Cable.Edge.Up;
            break;
            case "Down":
            p_Cable.InEdge = Cable.Edge.Down;
            break;
            case "None":
            p_Cable.InEdge = Cable.Edge.None;
            break;
        }
        _EdgeSign = p_JsonOrder["Cable"][i][j]["OutEdge"].ToString();
        _EdgeSign = _EdgeSign.Substring(1, _EdgeSign.Length - 2);
        switch(_EdgeSign){
            case "Up":
            p_Cable.OutEdge = Cable.Edge.Up;
            break;
            case "Down":
            p_Cable.OutEdge = Cable.Edge.Down;
            break;
            case "None":
            p_Cable.OutEdge = Cable.Edge.None;
            break; 
        }
        _EdgeSign = p_JsonOrder["Cable"][i][j]["InWard"].ToString();
        _EdgeSign = _EdgeSign.Substring(1, _EdgeSign.Length - 2);
        switch(_EdgeSign){
            case "Forward":
            p_Cable.InWard = Cable.Ward.Forward;
            break;
            case "Backward":
            p_Cable.InWard = Cable.Ward.Backward;
            break;
            case "None":
            p_Cable.InWard = Cable.Ward.None;
            break; 
        }
        _EdgeSign = p_JsonOrder["Cable"][i][j]["OutWard"].ToString();
        _EdgeSign = _EdgeSign.Substring(1, _EdgeSign.Length - 2);
        switch(_EdgeSign){
            case "Forward":
            p_Cable.OutWard = Cable.Ward.Forward;
            break;
            case "Backward":
            p_Cable.OutWard = Cable.Ward.Backward;
            break;
            case "None":
            p_Cable.OutWard = Cable.Ward.None;
            break; 
        }
        return p_Cable;
        
    }
    #endregion
    
}
