// Stand-in for the Unity engine's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer,
// LineRenderer, TrailRenderer, ParticleSystemRenderer). Nothing is drawn: they keep their materials and
// settings. As in Unity, material and materials give this renderer its own copies of the shared materials.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];

        // Which renderer made its own copies of the materials; a copy of the renderer makes its own again.
        sealed class Instancing
        {
            internal Renderer owner;
        }

        Instancing m_Instanced;

        bool Instanced => m_Instanced != null && m_Instanced.owner == this;

        // Replaced, never changed in place, so a copy of the renderer may share it.
        MaterialPropertyBlock m_PropertyBlock = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        // No mesh is kept: the bounds are a point at the transform.
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = null; }
        }

        public Material[] materials
        {
            get { InstanceMaterials(); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; m_Instanced = new Instancing { owner = this }; }
        }

        public Material material
        {
            get { InstanceMaterials(); return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                var materials = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
                materials[0] = value;
                m_Materials = materials;
            }
        }

        void InstanceMaterials()
        {
            if (Instanced)
                return;
            var copies = new Material[m_Materials.Length];
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null)
                    copies[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_Materials = copies;
            m_Instanced = new Instancing { owner = this };
        }

        public void GetSharedMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(m_Materials);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            var block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
            m_PropertyBlock = block;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(m_PropertyBlock);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, value); }
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;

        public Vector3 GetPosition(int index) => m_Positions[index];
    }

    public class TrailRenderer : Renderer
    {
        // No trail is drawn, so there are no trail points to clear.
        public void Clear() { }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
