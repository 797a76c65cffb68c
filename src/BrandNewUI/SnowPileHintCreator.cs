using UnityEngine;

namespace BrandNewUI {
    /// <summary>
    /// A class for creating and updating UIHints for a given <see cref="SnowPileTerminal"/>.
    /// </summary>
    public class SnowPileHintCreator : UIHintCreator<SnowPileTerminal> {
        /// <summary>
        /// Snow pile hints show for both devices, 1.5 units above the pile.
        /// </summary>
        protected override ShowingType Type {
            get {
                return ShowingType.Both;
            }
        }
        protected override Vector3 HintOffset {
            get {
                return Vector3.up * 1.5f;
            }
        }
        protected override string HintText {
            get {
                return "Dialog:Snowpile:Breaksnowpile".T().ToUpper();
            }
        }
    }
}
