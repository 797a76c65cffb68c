// Stand-in for Unity's UI: IClipper and ClipperRegistry, the clippers that Unity asks to clip before it draws the
// canvases (UnityEngine.UI). Drawing does nothing here, so the registry only keeps them.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public interface IClipper
    {
        void PerformClipping();
    }

    public class ClipperRegistry
    {
        private static readonly List<IClipper> s_Clippers = new List<IClipper>();

        public static void Register(IClipper c)
        {
            if (c == null || s_Clippers.Contains(c))
                return;
            s_Clippers.Add(c);
        }

        public static void Unregister(IClipper c)
        {
            s_Clippers.Remove(c);
        }
    }
}
