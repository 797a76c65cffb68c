/*
 * Explosive behaviour that uses the item's health as a fuse. An attack throw or an activation
 * starts the countdown, and the model, inventory or equipment update drains health until it
 * reaches zero; an explode command jumps straight there. On the ground the item then damages,
 * pushes and optionally cooks whatever lies in range, sets off other explosives and deletes
 * itself. In an inventory or equipment slot it is first released as a world object at its holder's
 * position. Only the countdown flag is serialized by this component.
 */
using System;
using System.Runtime.CompilerServices;
using NetObjects;
using Transport;
using UnityEngine;

[Serializable]
	public class ExplosiveItemComponent : ItemComponent, ItemComponentInternals.ICommandHandler<ObjectExplodeCmd>, ItemComponentInternals.ICommandHandler<InvEatResourceCmd>, ItemComponentInternals.IEventHandler<ItemComponentInternals.ItemActivatedEvent>, ItemComponentInternals.ICommandHandler<ItemModelThrowCmd>
	{
		[SerializeField]
		private float m_ExplosionDelay = 8f;

		[SerializeField]
		private float m_Damage = 200f;

		[SerializeField]
		private float m_DamageRange = 6f;

		[SerializeField]
		private float m_ExplosionForce = 1000f;

		[SerializeField]
		private float m_ExplosionForceRadius = 15f;

		[SerializeField]
		private string m_FuseSound = "DynamiteFuse";

		[SerializeField]
		private VisualEffectType m_VisualEffect = VisualEffectType.DynamiteExplosion;

		/// <summary>
		/// A value of -1 sets every bit, so the sphere check hits all layers.
		/// </summary>
		[SerializeField]
		private LayerMask m_LayerMask = -1;

		[SerializeField]
		private bool m_CanCookFood;

		/// <summary>
		/// Keeps the fuse sound from being started again on every update.
		/// </summary>
		private bool m_SoundStarted;

		private bool m_Exploded;

		public float Damage
		{
			get
			{
				return m_Damage;
			}
		}

		public float DamageRange
		{
			get
			{
				return m_DamageRange;
			}
		}

		public float ExplosionForce
		{
			get
			{
				return m_ExplosionForce;
			}
		}

		public float ExplosionForceRadius
		{
			get
			{
				return m_ExplosionForceRadius;
			}
		}

		public float ExplosionDelay
		{
			get
			{
				return m_ExplosionDelay;
			}
		}

		public VisualEffectType VisualEffect
		{
			get
			{
				return m_VisualEffect;
			}
		}

		public bool CanCookFood
		{
			get
			{
				return m_CanCookFood;
			}
		}

		public bool CountdownInProgress { get; private set; }

		public bool ShouldExplodeNow
		{
			get
			{
				// The exact comparison works because UpdateTimer clamps health to 0 with
				// Mathf.Max.
				return Item.health == 0f;
			}
		}

		public override ItemComponentInternals.ItemComponentType Type
		{
			get
			{
				return ItemComponentInternals.ItemComponentType.Explosive;
			}
		}

		public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
		{
			CountdownInProgress = reader.ReadBoolean();
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(CountdownInProgress);
		}

		private void UpdateTimer(float dt)
		{
			if (CountdownInProgress)
			{
				// A full fuse lasts m_ExplosionDelay seconds. With healthMax 100 and the default 8
				// seconds, health drops 12.5 per second, or 0.25 in a 0.02 second frame. A partly
				// spent item explodes sooner.
				Item.health = Mathf.Max(0f, Item.health - Item.healthMax / m_ExplosionDelay * dt);
				SetDirty();
			}
		}

		public override void ModelUpdate(IItemModel model, float dt)
		{
			UpdateTimer(dt);
			if (CountdownInProgress && !m_SoundStarted)
			{
				m_SoundStarted = true;
				model.gameObject.GetComponent<Sound>().CmdLoop(m_FuseSound, 15f);
			}
			if (ShouldExplodeNow && !m_Exploded)
			{
				// The countdown is cleared and the item marked as exploded so this branch runs
				// once before the delete request.
				m_Exploded = true;
				CountdownInProgress = false;
				SetDirty();
				Collider[] array = UnityEngine.Physics.OverlapSphere(model.gameObject.transform.position, DamageRange, m_LayerMask);
				foreach (Collider collider in array)
				{
					if (!(collider != null))
					{
						continue;
					}
					IExplosive explosive = model.gameObject.GetComponent<IExplosive>();
					IExplosive componentInParent = collider.GetComponentInParent<IExplosive>();
					// Other explosives are set off rather than damaged, and the item's own
					// collider is skipped the same way.
					if (componentInParent != null)
					{
						if (componentInParent != explosive)
						{
							componentInParent.CmdExplode();
						}
						continue;
					}
					IObjectModel componentInParent2 = collider.GetComponentInParent<IObjectModel>();
					if (componentInParent2 != null)
					{
						componentInParent2.CmdGetHit(model.UID, model.gameObject.transform.position, Damage);
					}
					Rigidbody componentInParent3 = collider.GetComponentInParent<Rigidbody>();
					if (componentInParent3 != null)
					{
						componentInParent3.AddExplosionForce(ExplosionForce, model.gameObject.transform.position, ExplosionForceRadius, 0f);
					}
					// Cooking only happens when it is enabled, and it comes after damage and force
					// have been applied.
					if (!m_CanCookFood)
					{
						continue;
					}
					ICookable componentInParent4 = collider.GetComponentInParent<ICookable>();
					if (componentInParent4 != null)
					{
						componentInParent4.CmdCook();
					}
				}
				// The effect and sound play at the item's position before the delete is requested.
				model.Locator.ObjectCreator.VisualEffectCenter.CmdPlayAtPosition(VisualEffect, model.gameObject.transform.position);
				model.gameObject.GetComponent<Sound>().CmdPlay("Explosion", 20f, true);
				model.Locator.ObjectCreator.RequestDelete(model.UID);
			}
		}

		public override void InventoryUpdate(IInventory inventory, float dt)
		{
			UpdateTimer(dt);
			if (ShouldExplodeNow)
			{
				// When the fuse ends in an inventory, the item is written, still at zero health,
				// into a new non-colliding world object at the holder's position, and its slot is
				// emptied.
				IObjectModel model = inventory.Model;
				byte[] objectData = NetData.SerializeObject(NetData.ItemModelPrefabData(new NetTransformData
				{
					Position = model.Position
				}, new ItemModelData
				{
					Item = Item
				}, new ThrowTriggerData
				{
					CanCollide = false
				}));
				model.Locator.ObjectCreator.RequestCreateWithData(Item.id, model.Identity.TileCode, objectData, delegate
				{
				});
				inventory.AuthRemoveFullSlot(inventory.IndexOf(Item));
			}
		}

		public override void EquipmentUpdate(Equipment equipment, float dt)
		{
			// The slot is read before the timer runs out, as an item at zero health leaves its slot at once.
			DoubleSlotType itemSlot = equipment.GetItemSpecificSlot(Item);
			UpdateTimer(dt);
			if (ShouldExplodeNow)
			{
				byte[] objectData = NetData.SerializeObject(NetData.ItemModelPrefabData(new NetTransformData
				{
					Position = equipment.transform.position
				}, new ItemModelData
				{
					Item = Item
				}, new ThrowTriggerData
				{
					CanCollide = false
				}));
				equipment.Locator.ObjectCreator.RequestCreateWithData(Item.id, equipment.Identity.TileCode, objectData, delegate
				{
				});
				// As in the inventory case, the item is removed from the slot that was read before
				// the timer ran.
				equipment.AuthPop(Item.type, itemSlot);
			}
		}

		void ItemComponentInternals.ICommandHandler<ObjectExplodeCmd>.Handle(IItemModel model, ObjectExplodeCmd cmd)
		{
			// Setting health to zero makes the next update detonate the item, which is how chain
			// reactions reach it.
			Item.health = 0f;
			SetDirty();
		}

		void ItemComponentInternals.ICommandHandler<InvEatResourceCmd>.Handle(IItemModel model, InvEatResourceCmd cmd)
		{
			// Zero or negative amounts throw nothing. Otherwise the resource is thrown as an item
			// named after its type, with the extracted count.
			if (cmd.Extracted > 0)
			{
				Item itemToThrow = new Item(cmd.ResourceType.ToString(), cmd.Extracted);
				ItemModel<ItemModelData>.Throw(model.Locator.ObjectCreator, itemToThrow, Vector3.zero, Vector3.up, (NetBehaviour)model);
			}
		}

		void ItemComponentInternals.ICommandHandler<ItemModelThrowCmd>.Handle(IItemModel model, ItemModelThrowCmd cmd)
		{
			// Only attack throws light the fuse; other throws leave the countdown unchanged.
			if (cmd.Attack)
			{
				CountdownInProgress = true;
			}
			SetDirty();
		}

		public void Handle(ItemComponentInternals.ItemActivatedEvent evt)
		{
			// Deactivation stops the countdown while health stays where it was, so a later
			// activation resumes the fuse from there.
			CountdownInProgress = evt.Active;
			SetDirty();
		}
	}
