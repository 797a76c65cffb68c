/*
 * Spoils the single item held by an ItemModel, starting suspended until a command allows spoiling.
 * When freshness runs out, it spawns a rot item model at the same pose and removes the original
 * once creation completes.
 */
using UnityEngine;
using Transport;
using NetObjects;

[RequireComponent(typeof(ItemModel))]
public class ItemModelSpoilageController : SpoilageControllerAbstract
{
	private ItemModel m_ItemModel;
	private ItemModel ItemModel
	{
		get { if (m_ItemModel == null) return m_ItemModel = GetComponent<ItemModel>(); return m_ItemModel; }
	}

	public override void CreateInitialData()
	{
		base.CreateInitialData();

		// New item models do not spoil until AllowSpoilingCmdHandler clears this flag.
		Data.IsSpoilingSuspended = true;
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);

		Identity.RegisterCommandHandler<SpoilageControllerAllowToSpoilingCmd>(AllowSpoilingCmdHandler);
	}

	protected override PeriodicUpdater GetSpecificSpoilageUpdater()
	{
		return new PeriodicUpdater(
			() => AuthUpdateItemStats(ItemModel.Item),
			UPDATE_PERIOD);
	}

	protected override void AuthTurnItemToRot(Item item)
	{
		if (!HasAuthority) return;

		var data = new ItemModelData
		{
			Item = new Item(ROT_ITEM_ID, ItemModel.Item.Count),
			Sender = KeyValueStorage.UID.Invalid
		};

		// скопируем все статы из настроек префаба (их может быть выставлено в инспекторе)
		foreach (var stat in item.prefab.gameObject.GetComponent<IStatHolder>().DesignersStats)
		{
			data.Add(stat);
		}

		// The rot object starts non-kinematic and motionless at the spoiled model's position and
		// rotation, and it can collide.
		var ld = NetData.ItemModelPrefabData(new NetTransformData
		{
			Kinematic = false,
			Position = ItemModel.transform.position,
			Rotation = ItemModel.transform.rotation,
			Velocity = Vector3.zero,
		}, data, new ThrowTriggerData { CanCollide = true });
		var bytes = NetData.SerializeObject(ld);

		Locator.ObjectCreator.RequestCreateWithData<IItemModel>(ROT_ITEM_ID, TileTemplate.GetIndex(ItemModel.transform.position).ToCode(), bytes, delegate(IItemModel created)
		{
			// The original is removed only inside the creation callback, so it stays in place if
			// that callback never runs.
			ItemModel.Remove();
		}, true);
	}

	private void AllowSpoilingCmdHandler(SpoilageControllerAllowToSpoilingCmd cmd)
	{
		Data.IsSpoilingSuspended = false;
		SetDirty("SpoilingSuspended state changed");
	}
}
