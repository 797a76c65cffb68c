using UnityEngine;

namespace BrandNewUI {
    /// <summary>
    /// A class for creating and updating UIHints for a given <see cref="ScrapSourceTerminal"/>.
    /// </summary>
    public class ScrapTerminalHintCreator : UIHintCreator<ScrapSourceTerminal> {
        /// <summary>
        /// Scrap terminal hints show for both devices, 1.5 units above the terminal.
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
                return "Dialog:ScrapTerminal:SalvageScrap".T().ToUpper();
            }
        }
    }
}
