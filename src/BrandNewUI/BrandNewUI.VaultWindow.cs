/*
 * Runs the inventory window for a vault object. The title comes from the vault's localized
 * upper-case title. While the window is open, the player's rotation, movement and attack are
 * blocked under the InBuilding blockers. Closing the window lifts those blocks and clears every
 * slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class VaultWindow : InventoryUIController
	{
		public override void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			base.SetObjectUID(objectUID);
			this.m_Vault = Locator.ObjectCreator.Get<NetObjects.Vault>(objectUID);
			Text vaultName = this.m_VaultName;
			NetObjects.Vault vault = this.m_Vault;
			// With no vault found, the title text is set to null.
			vaultName.text = ((vault != null) ? vault.VaultWindowTitle.T().ToUpper() : null);
		}

		protected override void OnInit()
		{
			base.OnInit();
			foreach (KeyHint keyHint in this.m_KeyHints)
			{
				keyHint.Init(this.MappingController);
			}
		}

		protected override void OnWindowOpened()
		{
			base.OnWindowOpened();
			this.Player.Control.AuthSetBlockRotation(true);
			this.Player.Control.AuthSetCanMove(MoveBlocker.InBuilding, false);
			this.Player.Control.AuthSetCanAttack(AttackBlocker.InBuilding, false);
		}

		protected override void OnWindowClosed()
		{
			base.OnWindowClosed();
			this.Player.Control.AuthSetBlockRotation(false);
			this.Player.Control.AuthSetCanMove(MoveBlocker.InBuilding, true);
			this.Player.Control.AuthSetCanAttack(AttackBlocker.InBuilding, true);
			// Empties every slot display, so the next opening does not show stale items.
			foreach (InventorySlotUI inventorySlotUI in this.m_Slots)
			{
				inventorySlotUI.SetItem(null);
			}
		}

		[SerializeField]
		private Text m_VaultName;

		[SerializeField]
		private List<KeyHint> m_KeyHints;

		private NetObjects.Vault m_Vault;
	}
}
