/*
 * Serializable dialog entry: an id with its list of dialog strings.
 */
using System;

namespace TwilightZone
{
	[Serializable]
	public class LauraDialogPart
	{
		public string id;

		public string[] dialogs;
	}
}
