/*
 * Shows a remote player's health bar, short text notifications and chat speech bubbles, all driven
 * by events from that player and from the chat controller. OnInit passes RemotePlayer to the
 * resurrection panel and subscribes three handlers, and OnUninit removes the same three, so
 * RemotePlayer must be assigned before init and still refer to the same player at uninit. Handlers
 * create notifications and bubbles; OnUpdate then ages them each frame, fading notifications and
 * destroying them and the bubble when their timers run out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
public class OtherPlayersUI : PlayerUIBehaviour
{
	[SerializeField]
	RectTransform m_BarsRoot;
	[SerializeField]
	StatBarController m_BarPrefab;
	[SerializeField]
	ResurrectionUI m_ResurrectionUI;

	StatBarController m_HealthBar = null;

	public Player RemotePlayer { get; set; } = null;

	[SerializeField]
	RectTransform m_NotificationsRoot;
	[SerializeField]
	Notification m_NotificationPrefab;
	
	[SerializeField]
	RectTransform m_BubblesRoot;
	[SerializeField]
	Bubble m_SpeechPrefab;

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

	[SerializeField]
	float m_NotificationDuration = 5.0f;
	[SerializeField]
	float m_AnimationSpeed = 1.0f;

	protected override void OnInit()
	{
		m_ResurrectionUI.RemotePlayer = RemotePlayer;
		m_ResurrectionUI.Init( Player, MappingController, Locator, PlayerUIRoot );
		
		RemotePlayer.HealthChanged += OnHealthChanged;
		RemotePlayer.NotificationCalled += OnNotificationCalled;
		Locator.ChatController.MessageReceived += OnMessageReceived;
	}
	
	protected override void OnUninit()
	{
		RemotePlayer.HealthChanged -= OnHealthChanged;
		RemotePlayer.NotificationCalled -= OnNotificationCalled;
		Locator.ChatController.MessageReceived -= OnMessageReceived;
	}

	protected override void OnUpdate()
	{
		UpdateNotifications();
		UpdateBubbles();
	}

	Bubble m_LastBubble = null;
	const float DefaultTimeToDestroy = 5.0f;

	void UpdateBubbles()
	{
		// Unity's overloaded null comparison treats the bubble as null once Destroy has run, so
		// later frames return here even though the field is never cleared.
		if ( m_LastBubble == null )
			return;

		if ( m_LastBubble.TimeToDestroy >= 0.0f )
		{
			m_LastBubble.TimeToDestroy -= Time.deltaTime;
		}
		else
		{
			Destroy( m_LastBubble.gameObject );
		}
	}
  
	List<Notification> m_Notifications = new List<Notification>();
	void UpdateNotifications()
	{
		if ( !m_Notifications.Any() )
			return;
      
		// Expired entries are removed only from the front of the oldest-first list. Older entries
		// forced to -1 by the three-entry cap sit at the front, so they go first.
		while ( m_Notifications.FirstOrDefault() != null && m_Notifications.First().TimeLeft < 0 )
		{
			Destroy( m_Notifications.First().gameObject );
			m_Notifications.RemoveAt( 0 );
		}

		foreach ( var notification in m_Notifications )
		{
			notification.TimeLeft -= Time.deltaTime;
			// With m_AnimationSpeed 1 and a 5-second duration, an entry fades in over its first
			// second and stays opaque. It starts fading out once less than 1 second is left, and
			// is removed after TimeLeft drops below zero.
			var isLast = notification.TimeLeft < 1f / m_AnimationSpeed;
			if ( notification.Alpha < 1f || isLast )
			{
				var mod = isLast ? -1 : 1;
				notification.Alpha = Mathf.Clamp01( notification.Alpha + mod * Time.deltaTime * m_AnimationSpeed );
			}
		}
	}

	void OnHealthChanged( float progress ) => HealthBar.SetProgress( progress );
  
	void ShowSimpleTextNotification( string text, Color color = new() )
	{
		var lastNotification = m_Notifications.LastOrDefault();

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

			// Keeps at most three live entries. With four in the list, index 0 is set to -1 and
			// destroyed on the next update.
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

	void OnMessageReceived( ChatMessage msg )
	{
		if ( msg.SenderUID == RemotePlayer.UID )
			SetupBubble( Instantiate( m_SpeechPrefab, m_BubblesRoot ), msg.Message );
	}

	void SetupBubble( Bubble bubble, string text )
	{
		// Only one bubble exists at a time, so a new message replaces the previous bubble
		// immediately.
		if ( m_LastBubble != null )
		{
			Destroy( m_LastBubble.gameObject );
		}

		bubble.SetText( text );
		bubble.TimeToDestroy = DefaultTimeToDestroy;
		m_LastBubble = bubble;
	}
}
}
