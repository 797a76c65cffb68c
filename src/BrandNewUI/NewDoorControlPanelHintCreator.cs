using UnityEngine;

namespace BrandNewUI {
    /// <summary>
    /// A class for creating and updating UIHints for a given <see cref="NetObjects.NewDoorControlPanel"/>.
    /// </summary>
    public class NewDoorControlPanelHintCreator : UIHintCreator<NetObjects.NewDoorControlPanel> {
        /// <summary>
        /// Door panel hints show for both devices, half a unit above the panel, with the generic
        /// "Use" label.
        /// </summary>
        protected override ShowingType Type {
            get {
                return ShowingType.Both;
            }
        }
        protected override Vector3 HintOffset {
            get {
                return Vector3.up * 0.5f;
            }
        }
        protected override string HintText {
            get {
                return "Options:Controls:Use".T().ToUpper();
            }
        }
    }
}
