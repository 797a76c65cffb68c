/*
 * Holds the object UID for a simple window and forwards it to every other IObjectWindow component
 * on the same GameObject except itself.
 */
using KeyValueStorage;

namespace BrandNewUI
{
    public class ObjectWindow : SimpleWindow, IObjectWindow
    {
        public UID         ObjectUID   { get; private set; }
    
    
        public void SetObjectUID(UID objectUID)
        {
            ObjectUID = objectUID;
            foreach (var i in GetComponents<IObjectWindow>())
            {
                if (!i.Equals(this))
                    i.SetObjectUID(objectUID);
            }
        }
    }
}
