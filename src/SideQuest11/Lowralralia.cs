/*
 * Defines a terminal with a replicated CanTakePicture flag and its own camera. LowralraliaData
 * adds the flag to the base terminal data. Lowralralia disables its camera in Start and exposes it
 * together with a ScreenCapture reference. When performed as Active on the authority, it sends the
 * sender an OpenWindowCmd for the Lowralralia window, owned by this terminal. NonActive loops a
 * photo-enough bubble.
 */
using BrandNewUI;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest11
{
    public sealed class LowralraliaData : TerminalData
    {
        public override NetDataType DataType => NetDataType.Lowralralia;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // The flag is written after the base fields, and Deserialize reads it back from the
            // same position, so the two orders must match.
            writer.Write(CanTakePicture);
        }

        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            CanTakePicture = reader.ReadBoolean();
        }

        /// <summary>
        /// Starts true, so a fresh terminal allows a picture until the setter turns it off.
        /// </summary>
        public bool CanTakePicture = true;
    }
    public class Lowralralia : Terminal<LowralraliaData>
    {
        #region Members

        [SerializeField]
        private ScreenCapture screenCapture;
        private Camera m_PolyCamera;

        #endregion
        #region Base class overrides

        protected override void Start()
        {
            base.Start();
            // GetComponentInChildren also checks this object itself. The camera then stays off
            // until other code enables it.
            m_PolyCamera = GetComponentInChildren<Camera>();
            m_PolyCamera.enabled = false;
        }

        #endregion

        public ScreenCapture ScreenCapture => screenCapture;
        public Camera PolyCamera => m_PolyCamera;

        public bool CanTakePicture
        {
            set
            {
                Data.CanTakePicture = value;
                // Marks this one field as changed by name after the value is written into Data.
                SetDirty(nameof(CanTakePicture));
            }
            get => Data.CanTakePicture;
        }

        #region Visual

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            SendCommand(new OpenWindowCmd { Receiver = sender, WindowOwner = UID, WindowType = BrandNewUI.WindowType.Lowralralia });
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);

            LoopBubble("Dialog:S11TheDoor:PhotoEnough");
        }

        #endregion
    }
}
