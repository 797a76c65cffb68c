/*
 * Builds one cylinder mesh object between two transforms. CreateCable reads their positions when
 * it is called and places a new Cable object at PointA, under the optional parent. It assigns the
 * mesh from MeshBuilder.CurveCylinder, sized by Radius, RadialSegmentCount and the distance from A
 * to B, then turns the object toward PointB. Each call creates a new object, so a single builder
 * can be called again after its points move.
 */
using System;
using UnityEngine;

public class CableBuilder
{
    private Transform m_PointA;
    private Transform m_PointB;
    private Material m_Material;
    private float m_CableLength;
    private int m_CableSegmentCount;
    private MeshBuilder m_MeshBuilder;
    private GameObject m_Parent;

    

    #region Constructor
    /// <summary>
    /// Without a material, CreateCable still builds the cable but logs an error. Without a parent,
    /// the cable is created at the scene root.
    /// </summary>
    public CableBuilder(Transform p_PointA, Transform p_PointB)
    {
        this.PointA = p_PointA;
        this.PointB = p_PointB;
    }
    public CableBuilder(Transform p_PointA, Transform p_PointB, Material p_Material)
    {
        this.PointA = p_PointA;
        this.PointB = p_PointB;
        this.Material = p_Material;
    }
    public CableBuilder(GameObject p_Parent, Transform p_PointA, Transform p_PointB, Material p_Material)
    {
        this.PointA = p_PointA;
        this.PointB = p_PointB;
        this.Material = p_Material;
        this.m_Parent = p_Parent;
    }
    #endregion

    #region Properties

    public Transform PointA
    {
        get { return m_PointA; }
        set { m_PointA = value; }
    }
    public Transform PointB
    {
        get { return m_PointB; }
        set { m_PointB = value; }   
    }
    /// <summary>
    /// Radius 0.1 and eight radial segments apply unless they are changed before CreateCable.
    /// </summary>
    private float m_Radius = 0.1f;
    public float Radius
    {
        get { return m_Radius; }
        set { m_Radius = value; }
    }
    private int m_RadialSegmentCount = 8;
    public int RadialSegmentCount
    {
        get { return m_RadialSegmentCount; }
        set { m_RadialSegmentCount = value; }
    }
    public Material Material
    {
        get { return m_Material; }
        set { m_Material = value; }
    }
    #endregion


    public void CreateCable()
    {
        // A missing endpoint stops the call after a log, and nothing is created.
        if (PointA == null || PointB == null)
        {
            Debug.Log("CABLE: CAN NOT FIND POINTS");
            return;
        }
        m_MeshBuilder = new MeshBuilder();
        m_CableLength = Vector3.Distance(PointA.position, PointB.position);
        m_CableSegmentCount = Convert.ToInt32(m_CableLength);

        Quaternion rotation = new Quaternion();
        // The direction B minus A becomes the object's forward axis. For example, A at (0,0,0) and
        // B at (0,0,5) give the identity rotation and a length of 5.
        rotation = Quaternion.LookRotation(new Vector3(PointB.position.x - PointA.position.x, PointB.position.y - PointA.position.y,
            PointB.position.z - PointA.position.z));

        Vector3 newPos = new Vector3(PointA.position.x, PointA.position.y, PointA.position.z);

        GameObject newCable = new GameObject("Cable");
        // The parent is assigned first, so the position set next is still taken as exact world
        // coordinates.
        newCable.transform.parent = m_Parent != null ? m_Parent.transform : null;
        newCable.transform.position = newPos;

        newCable.AddComponent<MeshRenderer>();
        newCable.AddComponent<MeshFilter>();


        MeshFilter meshFilter = newCable.GetComponent<MeshFilter>();

        if (Material != null)
        {
            newCable.GetComponent<MeshRenderer>().material = Material;
        }
        else
        {
            Debug.LogError("Cannot find material for cable");
        }
        Mesh mesh = m_MeshBuilder.CurveCylinder(m_MeshBuilder, Radius, m_CableLength, 0, RadialSegmentCount, 1);
        meshFilter.mesh = mesh;

        newCable.transform.rotation = rotation;
    }

    /// <summary>
    /// Same straight-line distance as the Vector3.Distance call in CreateCable, computed from the
    /// squared component differences.
    /// </summary>
    private float Distance(Transform p_PointA, Transform p_PointB)
    {
        return Mathf.Sqrt(
            Mathf.Pow(p_PointB.position.x - p_PointA.position.x, 2) +
            Mathf.Pow(p_PointB.position.y - p_PointA.position.y, 2) +
            Mathf.Pow(p_PointB.position.z - p_PointA.position.z, 2)
        );
    }

}
