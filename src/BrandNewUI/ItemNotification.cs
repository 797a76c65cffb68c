/*
 * A notification row for gaining or losing an item. SetItem fills in the title, icon and signed
 * count, shows the localized "Interface:Full" text when the item is null, and tints quest items.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class ItemNotification : Notification
	{
		[SerializeField]
		private Text m_Count;

		[SerializeField]
		private Image m_Icon;

		[SerializeField]
		private Color m_QuestItemColor;

		public Item Item
		{
			get;
			private set;
		}

		public bool CanBeStacked
		{
			get;
			private set;
		}

		public NotificationType Type
		{
			get;
			private set;
		}

		public void SetItem(Item item, bool canBeStacked, NotificationType type)
		{
			Item = item;
			CanBeStacked = canBeStacked;
			Type = type;
			// With no item only the main text is shown, and Item stays null, so SetCount must not
			// be called afterwards.
			if (item == null)
			{
				m_Icon.gameObject.SetActive(false);
				m_Count.gameObject.SetActive(false);
				SetMainText("Interface:Full".T());
			}
			else
			{
				SetMainText(global::Item.Title(item.id, false));
				SetIcon(global::Item.Icon(item.id));
				SetCount(item.Count);
				if (item.type == ItemType.Quest)
				{
					m_Count.color = m_QuestItemColor;
					m_MainText.color = m_QuestItemColor;
				}
			}
		}

		public void SetCount(int count)
		{
			m_Count.gameObject.SetActive(true);
			// Example: a count of 3 shows "+3" for Add and "-3" for any other type; the count is
			// also written back to the item.
			if (Type == NotificationType.Add)
			{
				m_Count.text = "+" + count;
			}
			else
			{
				m_Count.text = "-" + count;
			}
			Item.Count = count;
		}

		private void SetIcon(Sprite sprite)
		{
			m_Icon.gameObject.SetActive(true);
			m_Icon.sprite = sprite;
		}
	}
}
