/*
 * A usable command that, the first time it is performed, opens map tiles within m_Radius around
 * this object's tile for the sender. It then sets Opened and marks the data dirty, so repeat uses
 * do nothing.
 */
using UnityEngine;

namespace WildBunker
{
    public class OpenMap : UsableCmd<OpenMapData>
    {
        [SerializeField]
        int m_Radius = 4;

        public override void AuthPerform(KeyValueStorage.UID sender)
        {
            base.AuthPerform(sender);
            if (!Data.Opened)
            {
                Locator.ObjectCreator.MapController.OpenTilesByRadius(sender, TileTemplate.GetIndex(transform.position), m_Radius);
                Data.Opened = true;
                SetDirty(null);
            }
        }
    }
}
