/*
 * Labels a world item model with its item title, at the model's own offset. A stack larger than
 * one gets its count appended, so a title "Rope" with a Count of 5 gives "Rope (5)". Usable
 * fetches the ItemUsable component on first access and keeps it afterwards.
 */
using UnityEngine;
using BrandNewUI;

public class ItemModelHintCreator : UIHintCreator<IItemModel>
{
	private ItemUsable m_Usable;

	protected override ShowingType Type => ShowingType.Both;

	protected override Vector3 HintOffset => base.Target.HintOffset;

	private ItemUsable Usable
	{
		get
		{
			if (m_Usable == null)
			{
				m_Usable = GetComponent<ItemUsable>();
			}
			return m_Usable;
		}
	}

	protected override string HintText
	{
		get
		{
			string text = Item.Title(base.Target.Id, true);
			// A count of 1 or 0 leaves the bare title.
			if ((int)base.Target.Item.Count > 1)
			{
				text = text + " (" + base.Target.Item.Count + ")";
			}
			return text;
		}
	}
}
