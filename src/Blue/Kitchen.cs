/*
 * A terminal that, on an authoritative use, asks the using player's client to open the
 * auto-kitchen window, with this terminal's UID as the window owner.
 */
using BrandNewUI;
using KeyValueStorage;
using UnityEngine;
using NetObjects;

namespace Blue
{
    class Kitchen : Terminal
    {
        /// <summary>
        /// Garden controller assigned in the inspector and exposed read-only through
        /// GardenController.
        /// </summary>
        [SerializeField, Header("this")]
        private GardenController m_GardenController;

        public GardenController GardenController { get { return m_GardenController; } }

        public override void AuthPerform(UID sender)
        {
            base.AuthPerform(sender);

            SendCommand(new Transport.OpenWindowCmd
            {
                Receiver = sender,
                WindowOwner = UID,
                WindowType = WindowType.AutoKitchen,
            });
        }
    }
}
