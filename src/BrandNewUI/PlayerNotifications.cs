/*
 * Shows the local player's feedback above the player: item gain and loss entries, plain text
 * messages, skill-point and map-update messages, thought and speech bubbles, and stamina and
 * health bars. OnInit links m_MainContainer to the player's transform and subscribes handlers to
 * the player, its inventory, buildings, control, stamina controller, experience entries, mind
 * system and the chat controller. OnUninit undoes each of these. Handlers either append entries to
 * m_Notifications or replace the single bubble, and OnUpdate counts entry timers down, fades the
 * entries and destroys them when they expire.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
public class PlayerNotifications : PlayerUIBehaviour
{
	/// <summary>
	/// Passed to TransformLinker together with the main container; 2.5 units on Y.
	/// </summary>
	Vector3 m_PlayerLinkOffset = new( 0, 2.5f, 0 );

	[SerializeField]
	RectTransform m_MainContainer;
	[SerializeField]
	RectTransform m_BubblesRoot;
	[SerializeField]
	RectTransform m_NotificationsRoot;
	[SerializeField]
	RectTransform m_BarsRoot;

	[SerializeField]
	float m_NotificationDuration = 5.0f;
	[SerializeField]
	float m_AnimationSpeed = 1.0f;
	[SerializeField]
	Color m_SkillPointAddedColor;
	[SerializeField]
	string m_MapUpdatedNotification;
	[SerializeField]
	Color m_MapUpdatedColor;

	[SerializeField]
	Notification m_NotificationPrefab;
	[SerializeField]
	ItemNotification m_ItemNotificationPrefab;
	[SerializeField]
	Bubble m_SpeechPrefab;
	[SerializeField]
	Bubble m_MindPrefab;
  
	/// <summary>
	/// Ordered oldest first. Plain text and item notifications share this list and its three-entry
	/// limit.
	/// </summary>
	List<Notification> m_Notifications = new List<Notification>();

	Bubble m_LastBubble = null;
	const float DefaultTimeToDestroy = 5.0f;

	[SerializeField]
	StatBarController m_BarPrefab;
	StatBarController m_StaminaBar = null;
	StatBarController StaminaBar
	{
		get
		{
			if ( m_BarPrefab == null )
			{
				Debug.LogError( "BarPrefab is Null" );
				return null;
			}

			if ( m_StaminaBar == null )
			{
				m_StaminaBar = Instantiate( m_BarPrefab, m_BarsRoot );
				m_StaminaBar.Init( StatBarType.StaminaBar );
			}
      
			// Re-ordered on every access: stamina is moved to the first child and health to the
			// last, so their order holds whichever bar was created first.
			m_StaminaBar.Rect.SetAsFirstSibling();

			return m_StaminaBar;
		}
	}
	StatBarController m_HealthBar = null;
	StatBarController HealthBar
	{
		get
		{
			if ( m_BarPrefab == null )
			{
				Debug.LogError( "BarPrefab is Null" );
				return null;
			}

			if ( m_HealthBar == null )
			{
				m_HealthBar = Instantiate( m_BarPrefab, m_BarsRoot );
				m_HealthBar.Init( StatBarType.HealthBar );
			}
      
			m_HealthBar.Rect.SetAsLastSibling();

			return m_HealthBar;
		}
	}

	protected override void OnInit()
	{
		// OnUninit later calls RemoveLink with this same player transform.
		TransformLinker.Link( m_MainContainer, Player.transform, m_PlayerLinkOffset );

		Player.ItemPickUped += OnPickUped;
		// Eating a resource goes through the same handler as a pickup, so it appears as a
		// stackable Add entry.
		Player.Inventory.ResourceEaten += OnPickUped;
		Player.Buildings.BuildingPaid += OnBuildingPaid;
		Player.ItemRoasted += OnItemRoasted;
		Player.Control.NotificationCalled += OnNotificationCalled;
		Player.NotificationCalled += OnNotificationCalled;
		Player.CustomTextNotifyRecieved += OnCustomNotificationCalled;

		// Each experience entry is subscribed separately. OnUninit walks the same collection, so
		// it must hold the same entries then for every handler to be removed.
		foreach ( var exp in Player.Experience )
		{
			exp.SkillPointAdded += OnSkillPointAdded;
		}

		Player.MindSystem.Thinked += OnThinked;
		Player.MindSystem.Speeched += OnSpeeched;
		Locator.ChatController.MessageReceived += OnMessageReceived;

		Player.HealthChanged += OnHealthChanged;
		Player.Control.StaminaController.AllocateBarProgressChanged += OnAllocateBarProgressChanged;
		Player.Control.StaminaController.MainBarProgressChanged     += OnMainBarProgressChanged;
		Player.Control.StaminaController.FlashAllocateBarStarted    += OnFlashAllocateBarStarted;
		Player.Control.StaminaController.FlashMainBarStarted        += OnFlashMainBarStarted;
		Player.Control.StaminaController.FlashAllocateBarStopped    += OnFlashAllocateBarStopped;
		Player.Control.StaminaController.FlashMainBarStopped        += FlashMainBarStopped;
	}

	protected override void OnUninit()
	{
		// Removed before the null check because this event belongs to the Locator's chat
		// controller, not the player. The player subscriptions are skipped when Player is gone.
		Locator.ChatController.MessageReceived -= OnMessageReceived;

		if ( Player != null )
		{
			TransformLinker.RemoveLink( Player.transform );
          
			Player.ItemPickUped -= OnPickUped;
			Player.Inventory.ResourceEaten -= OnPickUped;
			Player.Buildings.BuildingPaid -= OnBuildingPaid;
			Player.ItemRoasted -= OnItemRoasted;
			Player.Control.NotificationCalled -= OnNotificationCalled;
			Player.NotificationCalled -= OnNotificationCalled;
			Player.CustomTextNotifyRecieved -= OnCustomNotificationCalled;

			foreach ( var exp in Player.Experience )
			{
				exp.SkillPointAdded -= OnSkillPointAdded;
			}

			Player.MindSystem.Thinked -= OnThinked;
			Player.MindSystem.Speeched -= OnSpeeched;

			Player.HealthChanged -= OnHealthChanged;
			Player.Control.StaminaController.AllocateBarProgressChanged -= OnAllocateBarProgressChanged;
			Player.Control.StaminaController.MainBarProgressChanged -= OnMainBarProgressChanged;
			Player.Control.StaminaController.FlashAllocateBarStarted -= OnFlashAllocateBarStarted;
			Player.Control.StaminaController.FlashMainBarStarted -= OnFlashMainBarStarted;
			Player.Control.StaminaController.FlashAllocateBarStopped -= OnFlashAllocateBarStopped;
			Player.Control.StaminaController.FlashMainBarStopped -= FlashMainBarStopped;
		}
	}

	protected override void OnUpdate()
	{
		UpdateNotifications();
		UpdateBubbles();
	}

	void UpdateBubbles()
	{
		if ( m_LastBubble == null )
			return;

		// Once Destroy has run, Unity's null comparison treats m_LastBubble as null, so the early
		// return above stops further countdown.
		if ( m_LastBubble.TimeToDestroy >= 0.0f )
		{
			m_LastBubble.TimeToDestroy -= Time.deltaTime;
		}
		else
		{
			Destroy( m_LastBubble.gameObject );
		}
	}

	void UpdateNotifications()
	{
		if ( !m_Notifications.Any() )
			return;

		while ( m_Notifications.FirstOrDefault() != null && m_Notifications.First().TimeLeft < 0 )
		{
			Destroy( m_Notifications.First().gameObject );
			m_Notifications.RemoveAt( 0 );
		}

		foreach ( var notification in m_Notifications )
		{
			notification.TimeLeft -= Time.deltaTime;
			// With speed 1 and duration 5, an entry fades in during its first second, stays
			// opaque, fades out over the final second, and is removed once TimeLeft is below zero.
			var isLast = notification.TimeLeft < 1f / m_AnimationSpeed;
			if ( notification.Alpha < 1f || isLast )
			{
				var mod = isLast ? -1 : 1;
				notification.Alpha = Mathf.Clamp01( notification.Alpha + mod * Time.deltaTime * m_AnimationSpeed );
			}
		}
	}

	void OnPickUped( Item item )
	{
		ItemNotify( item, NotificationType.Add, true );
	}

	void OnBuildingPaid( Item item )
	{
		ItemNotify( item, NotificationType.Remove, false );
	}

	void OnItemRoasted( Item item )
	{
		ItemNotify( item, NotificationType.Remove, true );
	}

	void ItemNotify( Item item, NotificationType type, bool canBeStacked )
	{
		// The as-cast gives null when the newest entry is a plain text notification, so item
		// entries never merge into text entries.
		var lastNotification = m_Notifications.LastOrDefault() as ItemNotification;

		if ( item == null )
		{
			// Null items collapse into one placeholder entry. Repeated null calls only restart its
			// timer, whatever their type or stacking flag.
			if ( lastNotification != null && lastNotification.Item == null )
			{
				lastNotification.TimeLeft = m_NotificationDuration;
				return;
			}

			var emptyNoty = Instantiate( m_ItemNotificationPrefab, Vector3.zero, Quaternion.identity, m_NotificationsRoot );
			emptyNoty.SetItem( null, canBeStacked, type );
			emptyNoty.Alpha = 0.0f;
			emptyNoty.TimeLeft = m_NotificationDuration;
			m_Notifications.Add( emptyNoty );

			// Enforces the three-entry cap. Older entries get -1 and are destroyed from the front
			// on the next update.
			for ( var i = 0; i < m_Notifications.Count - 3; i++ )
			{
				m_Notifications[i].TimeLeft = -1f;
			}

			return;
		}

		// Merging needs the same id, both sides stackable and the same type. Example: the newest
		// entry shows 3 of an item and a pickup of 2 of that id arrives, so SetCount receives 5
		// and the timer restarts. Building payments pass false, so each payment gets its own
		// entry.
		if ( lastNotification != null && lastNotification.Item != null && lastNotification.Item.id == item.id && lastNotification.CanBeStacked && canBeStacked && lastNotification.Type == type )
		{
			lastNotification.SetCount( lastNotification.Item.Count + item.Count );
			lastNotification.TimeLeft = m_NotificationDuration;
		}
		else
		{
			var notification = Instantiate( m_ItemNotificationPrefab, Vector3.zero, Quaternion.identity, m_NotificationsRoot );
			notification.SetItem( item, canBeStacked, type );
			notification.Alpha = 0.0f;
			notification.TimeLeft = m_NotificationDuration;
			m_Notifications.Add( notification );

			for ( var i = 0; i < m_Notifications.Count - 3; i++ )
			{
				m_Notifications[i].TimeLeft = -1f;
			}
		}
	}

	void ShowSimpleTextNotification( string text, Color color = new() )
	{
		var lastNotification = m_Notifications.LastOrDefault();

		// Only the newest entry is compared. The same text arriving twice in a row restarts its
		// timer instead of adding a duplicate.
		if ( lastNotification != null && lastNotification.Text == text )
		{
			lastNotification.TimeLeft = m_NotificationDuration;
		}
		else
		{
			var notification = Instantiate( m_NotificationPrefab, Vector3.zero, Quaternion.identity, m_NotificationsRoot );
			notification.SetMainText( text, color );
			notification.Alpha = 0.0f;
			notification.TimeLeft = m_NotificationDuration;
			m_Notifications.Add( notification );

			for ( var i = 0; i < m_Notifications.Count - 3; i++ )
			{
				m_Notifications[i].TimeLeft = -1f;
			}
		}
	}

	void OnNotificationCalled(string text)
	{
		ShowSimpleTextNotification( text );
	}

	void OnSkillPointAdded(ExperienceType extType)
	{
		// Passes both key strings through StringExtention.T and joins the results with ": ".
		var text = StringExtention.T( "Experience:" + extType ) + ": " + StringExtention.T( "Message:NewSkill" );

		ShowSimpleTextNotification( text, m_SkillPointAddedColor );

		// Plays on every skill point, including when the text only restarts an existing entry's
		// timer.
		Singleton<AudioSystem>.GetInstance().PlayOverlaySound("SkillAcquire", false);
	}

	void OnCustomNotificationCalled( string text, CustomTextNotificationType type )
	{
		// Only MapUpdated shows anything, and its text comes from the m_MapUpdatedNotification
		// field rather than the event's text argument. Other types produce no notification.
		switch ( type )
		{
			case CustomTextNotificationType.MapUpdated:
				ShowSimpleTextNotification( StringExtention.T( m_MapUpdatedNotification ), m_MapUpdatedColor );
				break;
		}
	}

	void OnMessageReceived(ChatMessage msg)
	{
		// The player's own chat lines take the same speech-bubble path as MindSystem speech.
		if (msg.SenderUID == Player.UID)
			OnSpeeched(msg.Message);
	}

	void OnThinked(string text)
	{
		SetupBubble( Instantiate( m_MindPrefab, m_BubblesRoot ), text );
	}

	void OnSpeeched( string text )
	{
		SetupBubble( Instantiate( m_SpeechPrefab, m_BubblesRoot ), text );
	}

	void SetupBubble( Bubble bubble, string text )
	{
		// Only one bubble, thought or speech, exists at a time. A new one replaces the previous
		// one immediately.
		if ( m_LastBubble != null )
		{
			Destroy( m_LastBubble.gameObject );
		}

		bubble.SetText( text );
		bubble.TimeToDestroy = DefaultTimeToDestroy;
		m_LastBubble = bubble;
	}

	/// <summary>
	/// Stamina and health handlers forward to the lazily created bars, so each bar first appears on
	/// its first event.
	/// </summary>
	void FlashMainBarStopped() => StaminaBar.StopFlashMainBar();
	void OnFlashAllocateBarStopped() => StaminaBar.StopFlashAllocateBar();
	void OnFlashMainBarStarted( Color color ) => StaminaBar.StartFlashMainBar( color );
	void OnFlashAllocateBarStarted( Color color ) => StaminaBar.StartFlashAllocateBar( color );
	void OnMainBarProgressChanged( float progress ) => StaminaBar.SetProgress( progress );
	void OnAllocateBarProgressChanged( float progress ) => StaminaBar.AllocateProgress( progress );
	void OnHealthChanged( float progress ) => HealthBar.SetProgress( progress );
}
}
