using UnityEngine;

namespace BrandNewUI {
    /// <summary>
    /// A class for creating and updating UIHints for a given <see cref="ITerminal"/>.
    /// </summary>
    public class TerminalHintCreator : UIHintCreator<ITerminal> {
        /// <summary>
        /// Terminal hints show for both devices, one unit above; a null popup key falls back to the
        /// "Use" label.
        /// </summary>
        protected override ShowingType Type {
            get {
                return ShowingType.Both;
            }
        }

        protected override Vector3 HintOffset {
            get {
                return Vector3.up;
            }
        }

        protected override string HintText {
            get {
                if(Target.Popup == null)
                {
                    return "Options:Controls:Use".T().ToUpper();
                }
                return Target.Popup.T().ToUpper();
            }
        }
    }
}
