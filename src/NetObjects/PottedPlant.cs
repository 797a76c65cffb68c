/*
 * When the attached Vault is searched, sends the searching player a thought that depends on
 * whether the vault holds an OfficeKeyCard item.
 */
using System.Runtime.CompilerServices;
using Transport;
using UnityEngine;

namespace NetObjects
{
	[RequireComponent(typeof(Vault))]
	public class PottedPlant : NetBehaviourWithoutData
	{
		private const string NO_CARD_MIND = "PLACEHOLDER: No card found";

		private const string CARD_FOUND_MIND = "PLACEHOLDER: Key card! Here we go!";

		private const string CARD_ITEM_ID = "OfficeKeyCard";

		private Vault m_Vault;

		private Vault Vault
		{
			get
			{
				PottedPlant pottedPlant = this;
				Vault vault = this.m_Vault ?? this.GetComponent<Vault>();
				Vault result = vault;
				pottedPlant.m_Vault = vault;
				return result;
			}
		}

		/// <summary>
		/// Subscribes to VaultSearched here and unsubscribes in OnUninit; keeping the pair matched
		/// stops the handler from being attached twice.
		/// </summary>
		public override void OnInit(bool hasAuthority)
		{
			base.OnInit(hasAuthority);
			this.Vault.VaultSearched += AuthOnVaultSearched;
		}

		public override void OnUninit()
		{
			base.OnUninit();
			this.Vault.VaultSearched -= AuthOnVaultSearched;
		}

		/// <summary>
		/// Acts only with authority and only for senders that resolve to a Player. A card count
		/// above zero selects the card-found thought with Once set. The card is only counted, not
		/// removed.
		/// </summary>
		private void AuthOnVaultSearched(KeyValueStorage.UID sender)
		{
			if (base.HasAuthority)
			{
				Player player = Locator.ObjectCreator.Get<Player>(sender);
				if (!(player == null))
				{
					bool flag;
					string thinkId;
					if (this.Vault.Inventory.CountTotal("OfficeKeyCard") > 0)
					{
						flag = true;
						thinkId = "PLACEHOLDER: Key card! Here we go!";
					}
					else
					{
						flag = false;
						thinkId = "PLACEHOLDER: No card found";
					}
					player.MindSystem.SendCommand(new ThinkCmdMsg
					{
						ThinkId = thinkId,
						Once = flag
					});
				}
			}
		}
	}
}
