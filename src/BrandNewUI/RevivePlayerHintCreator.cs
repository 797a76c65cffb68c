using UnityEngine;

namespace BrandNewUI {
    /// <summary>
    /// A class for creating and updating UIHints for a given <see cref="Player"/>.
    /// </summary>
    public class RevivePlayerHintCreator : UIHintCreator<Player> {
        /// <summary>
        /// Revive hints show for both devices, 1.3 units above the player.
        /// </summary>
        protected override ShowingType Type {
            get {
                return ShowingType.Both;
            }
        }
        protected override Vector3 HintOffset {
            get {
                return Vector3.up * 1.3f;
            }
        }
        protected override string HintText {
            get {
                return "Interface:Ressurect".T().ToUpper();
            }
        }
    }
}
