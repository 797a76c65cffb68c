/*
 * One clickable dialog choice that shows text from its localization id and reports its own id to
 * the parent chat window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TwilightZone
{
	public class LauraChatOption : MonoBehaviour
	{
		public void SetData(string _id, string _locid)
		{
			this.id = _id;
			this.myText.text = _locid.T();
		}

		public void OnClick()
		{
			// Requires a LauraChatWindow somewhere above this option.
			base.GetComponentInParent<LauraChatWindow>().OptionClicked(this.id);
		}

		public Text myText;

		private string id = "";
	}
}
