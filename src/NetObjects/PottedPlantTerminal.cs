/*
 * Turns a potted plant into a one-shot search point with the states NotSearched and Searched.
 * Using it while NotSearched raises TinkeringRequested. AuthPerformAfterTinkering then delivers
 * the search result and moves to Searched, after which CanBeUsedBy rejects further use. The
 * m_Bingo field fixes, per instance, whether the search finds the office key card.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Transport;
using UnityEngine;
using NewNetMsg;

namespace NetObjects
{
	[RequireComponent(typeof(TinkeringBehaviour))]
	public class PottedPlantTerminal : NewTerminal, ITinkerable
	{
		public class NotSearched : NewTerminalState<PottedPlantTerminal>
		{
			public NotSearched(PottedPlantTerminal terminal)
				: base(terminal)
			{
			}

			public override string Id
			{
				get
				{
					return "NotSearched";
				}
			}

			/// <summary>
			/// Only raises the event; the state changes later, in AuthPerformAfterTinkering.
			/// </summary>
			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				if (base.Terminal.TinkeringRequested != null)
				{
					base.Terminal.TinkeringRequested(sender);
				}
			}
		}

		public class Searched : NewTerminalState<PottedPlantTerminal>
		{
			public Searched(PottedPlantTerminal terminal)
				: base(terminal)
			{
			}

			public override string Id
			{
				get
				{
					return "Searched";
				}
			}
		}

		private const string NO_CARD_MIND = "PLACEHOLDER: No card found";

		private const string CARD_FOUND_MIND = "PLACEHOLDER: Key card! Here we go!";

		private const string CARD_ITEM_ID = "OfficeKeyCard";

		/// <summary>
		/// When true, the search yields the OfficeKeyCard; otherwise the player gets the no-card
		/// thought.
		/// </summary>
		[SerializeField]
		private bool m_Bingo;

		/// <summary>
		/// Raised with the using player's id when the plant is used while NotSearched.
		/// </summary>
		public event Action<KeyValueStorage.UID> TinkeringRequested;

		protected override Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState> StatesRegisterCreator
		{
			get
			{
				NewTerminalState<PottedPlantTerminal> value = new NotSearched(this);
				NewTerminalState<PottedPlantTerminal> value2 = new Searched(this);
				return new Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState>
				{
					{
						value.Id,
						value
					},
					{
						value2.Id,
						value2
					}
				};
			}
		}

		private NewTerminal<NewTerminalData>.INewTerminalState NotSearchedState
		{
			get
			{
				return this.GetStateById("NotSearched");
			}
		}

		private NewTerminal<NewTerminalData>.INewTerminalState SearchedState
		{
			get
			{
				return this.GetStateById("Searched");
			}
		}

		/// <summary>
		/// Adds one rule to the base checks: the plant must not have been searched yet.
		/// </summary>
		public override bool CanBeUsedBy(Player sender)
		{
			if (!base.CanBeUsedBy(sender))
			{
				return false;
			}
			return base.State.IsEqual(this.NotSearchedState);
		}

		/// <summary>
		/// The authority and NotSearched checks make a second call after the search do nothing. The
		/// result is sent before the switch to Searched, and the sound plays only if a Sound
		/// component exists.
		/// </summary>
		public void AuthPerformAfterTinkering(KeyValueStorage.UID sender)
		{
			if (base.HasAuthority && base.State.IsEqual(this.NotSearchedState))
			{
				this.AuthSearchResult(sender);
				this.AuthSetState(this.SearchedState);
				if (this.Sound != null)
				{
					this.Sound.CmdPlay("PottedPlantSearching", 10f, true, false);
				}
			}
		}

		/// <summary>
		/// With m_Bingo set, the card is added to the quest items, a pickup notice goes to the
		/// player and the found thought is shown once. Otherwise the no-card thought is sent with
		/// Once false.
		/// </summary>
		private void AuthSearchResult(KeyValueStorage.UID sender)
		{
			if (base.HasAuthority)
			{
				Player player = Locator.ObjectCreator.Get<Player>(sender);
				if (!(player == null))
				{
					if (this.m_Bingo)
					{
						Locator.QuestSystem.AddQuestItem(new Item("OfficeKeyCard", 1));
						player.SendCommand(new ItemPickupedNotifyCmd
						{
							Item = new Item("OfficeKeyCard", 1)
						});
						player.MindSystem.SendCommand(new ThinkCmdMsg
						{
							ThinkId = "PLACEHOLDER: Key card! Here we go!",
							Once = true
						});
					}
					else
					{
						player.MindSystem.SendCommand(new ThinkCmdMsg
						{
							ThinkId = "PLACEHOLDER: No card found",
							Once = false
						});
					}
				}
			}
		}
	}
}
