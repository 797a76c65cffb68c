/*
 * On use, opens each configured map tile for the sender, one OpenTile call per id resolved through
 * the world's tile index, and then sends that player a map-updated notification.
 */
using System.Collections.Generic;
using UnityEngine;
using Transport;
using KeyValueStorage;

namespace NetObjects
{
    public class WendigoTileOpener : UsableBehaviour
    {
        [SerializeField] private List<string> m_TilesForOpen;
        
        public override void Perform(UID sender)
        {
            base.Perform(sender);

            foreach (var tileId in m_TilesForOpen)
            {
                Locator.ObjectCreator.MapController.OpenTile(sender, new[] { Locator.World.GetIndexByTileId(tileId) });
            }

            SendCommand(new CustomTextNotifyCmd()
            {
                Receiver = sender,
                Type = BrandNewUI.CustomTextNotificationType.MapUpdated
            });
        }
    }
}
