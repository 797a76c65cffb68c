/*
 * When the note window closes, makes the player think the bubble named by m_BubbleId. The Closed
 * handler is attached in OnInit and detached in OnUninit.
 */
using System;
using UnityEngine;

namespace BrandNewUI
{
	public class Q17CaptainNoteWindow : NoteWindow
	{
		[SerializeField]
		private string m_BubbleId;

		private IWindow m_Window;

		private IWindow Window
		{
			get
			{
				return this.m_Window = this.m_Window ?? base.GetComponent<IWindow>();
			}
		}

		protected override void OnInit()
		{
			base.OnInit();
			this.Window.Closed += new Action(this.OnWindowClosed);
		}

		protected override void OnUninit()
		{
			base.OnUninit();
			this.Window.Closed -= new Action(this.OnWindowClosed);
		}

		private void OnWindowClosed()
		{
			this.Player.MindSystem.Think(this.m_BubbleId, true, false, null);
		}
	}
}
