/*
 * Configures the interaction hint for a LauraSpeaker. The hint is shown for every input device,
 * one unit above the target, with upper-cased text taken from the target's popup string.
 */
using UnityEngine;
using SideQuest4;

namespace BrandNewUI {
    /// <summary>
    /// A class for creating and updating UIHints for a given <see cref="LauraSpeaker"/>.
    /// </summary>
    public class LauraSpeakerHintCreator : UIHintCreator<LauraSpeaker> {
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
                // Without a popup string, the generic use label is shown.
                if (Target.Popup == null) {
                    return "Options:Controls:Use".T().ToUpper();
                }
                return Target.Popup.T().ToUpper();
            }
        }
    }
}
