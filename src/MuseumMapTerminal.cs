/*
 * Terminal that, when the sender may use it, asks that player's client to open the museum map
 * window owned by this terminal.
 */
using UnityEngine;

public class MuseumMapTerminal : Terminal
{
	[SerializeField] private string title = "";
	[SerializeField] private Sprite m_Photo = null;

	public string Title => title;
	public Sprite Photo => m_Photo;

	public override bool Use(Player sender)
	{
		if (CanBeUsedBy(sender))
		{
			Transport.OpenWindowCmd msg = new Transport.OpenWindowCmd {WindowOwner = UID, WindowType = BrandNewUI.WindowType.MuseumMap};
			sender.SendCommand(msg);
			return true;
		}

		return false;
	}
}
