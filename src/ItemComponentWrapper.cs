/*
 * Prefab component holding template data of type T; CreateData hands out clones of that template.
 */
using NetObjects;
using UnityEngine;
using Transport;

[RequireComponent(typeof(IItemModel))]
public abstract class ItemComponentWrapper<T> : NetBehaviourWithoutData, IItemComponentWrapper where T : ItemComponent, new()
{
	[SerializeField]
	private T m_Data;

	ItemComponent IItemComponentWrapper.CreateData()
	{
		return m_Data.Clone();
	}

	private IItemModel m_ItemModel;

	private IItemModel ItemModel
	{
		get
		{
			if (m_ItemModel == null)
				m_ItemModel = GetComponent<IItemModel>();

			return m_ItemModel;
		}
	}

	protected void RouteCommand<TCmd>(TCmd cmd) where TCmd : CmdMsgBase
	{
		// Forwards the command to the item of the model on the same object, which dispatches it to
		// its handlers.
		ItemModel.Item.ReceiveCommand(ItemModel, cmd);
	}
}
