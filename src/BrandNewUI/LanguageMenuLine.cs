/*
 * Menu line that exposes its selection mark, flag image and inspector-set language number as
 * read-only properties.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI 
{
	//Widgets
	public class LanguageMenuLine : OutlineSelectable 
	{
		[SerializeField]
		private Image m_SelectedMark;
		[SerializeField]
        private Image m_FlagIcon;
        [SerializeField]
        private int m_LanguageID;

		public Image SelectedMark => m_SelectedMark;
        public Image FlagIcon => m_FlagIcon;
        public int LanguageID => m_LanguageID;
    }
}
