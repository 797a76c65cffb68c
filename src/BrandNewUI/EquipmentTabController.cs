/*
 * Defines the equipment tab, which hides itself on Awake and has empty init, uninit and update
 * hooks.
 */
namespace BrandNewUI
{
	public class EquipmentTabController : TabAbstractController
	{
		public override TabType TabType => TabType.Equipment;

		protected override void OnInit()
		{
		}

		protected override void OnUninit()
		{
		}

		protected override void OnUpdate()
		{
		}

		private void Awake()
		{
			SetActive(false);
		}
	}
}
