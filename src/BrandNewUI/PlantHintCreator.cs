/*
 * Configures the collect hint for a plant. The hint is shown for every input device, one unit
 * above the plant, and is only offered once the garden reports the plant grown.
 */
using UnityEngine;

namespace BrandNewUI {
    /// <summary>
    /// A class for creating and updating UIHints for a given <see cref="Plants"/>.
    /// </summary>
    public class PlantHintCreator : UIHintCreator<Plants> {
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
                return "Interface:Plants:Collect".T().ToUpper();
            }
        }

        public override void ActivateHint(bool active, OwnerType owner = OwnerType.None) {
            // Hiding always passes through, so a hint shown earlier can still be removed after the
            // plant's status changes.
            if (Target.GardenController.GetStatus(Target.placeId) == VegetableStatus.Growed || !active) {
                base.ActivateHint(active, owner);
            }            
        }
    }
}
