// Stand-in for the Unity engine's Shader. Nothing is compiled or drawn: Find gives the one shader of that name,
// property names get stable ids, and global values are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly Dictionary<int, Vector4> globalVectors = new Dictionary<int, Vector4>();

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader shader))
                shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                    propertyIds[name] = id = propertyIds.Count + 1;
                return id;
            }
        }

        public static void SetGlobalVector(int nameID, Vector4 value) => globalVectors[nameID] = value;
    }
}
