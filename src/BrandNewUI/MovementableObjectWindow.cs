/*
 * Stores the object UID for a movable window and forwards it to every other IObjectWindow
 * component on the same GameObject, skipping itself.
 */
using KeyValueStorage;

namespace BrandNewUI
{
    public class MovementableObjectWindow : MovementableSimpleWindow, IObjectWindow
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
