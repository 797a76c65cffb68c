/*
 * A top-level toolbar menu whose child buttons are interactable only while it is active.
 */
namespace BrandNewUI
{

	public class RootToolUIMenu : AbstractToolUIMenu
	{
		protected override void OnActivate()
		{
			base.OnActivate();

			foreach (var menu in m_ChildMenus)
			{
				menu.Button.Interactable = true;
			}
		}

		protected override void OnDeactivated()
		{
			base.OnDeactivated();

			foreach (var menu in m_ChildMenus)
			{
				menu.Button.Interactable = false;
			}
		}
	}

}
