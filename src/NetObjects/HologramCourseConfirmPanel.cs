/*
 * Keeps which of three courses is chosen and colours the panel's emission to match. A separate
 * selector advances the choice through CmdSwitchToNextState, which cycles Course1, Course2,
 * Course3 and back and hands back the new course's description key. Performing the panel plays a
 * sound and shows the current course's popup locally. Course1 and Course2 play the access-denied
 * sound, and only Course3 plays the granted sound and starts the linked obstacle course.
 */
using KeyValueStorage;
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects
{
	[RequireComponent(typeof(MaterialColorChanger))]
	[RequireComponent(typeof(Sound))]
	public class HologramCourseConfirmPanel : NewTerminal
	{
		[SerializeField]
		private string m_Course1PopupKey;

		[SerializeField]
		private string m_Course1DescriptionKey;

		[SerializeField]
		private Color m_Course1Color;

		/// <summary>
		/// Each course has a popup key shown when the panel is performed, a description key
		/// returned on switching to it, and an emission colour.
		/// </summary>
		[Space]
		[SerializeField]
		private string m_Course2PopupKey;

		[SerializeField]
		private string m_Course2DescriptionKey;

		[SerializeField]
		private Color m_Course2Color;

		[Space]
		[SerializeField]
		private string m_Course3PopupKey;

		[SerializeField]
		private string m_Course3DescriptionKey;

		[SerializeField]
		private Color m_Course3Color;

		/// <summary>
		/// Obstacle course started whenever Course3 is performed.
		/// </summary>
		[Space]
		[SerializeField]
		private HologramObstacleCourse m_Course3Terminal;

		[Header("Sounds")]
		[SerializeField]
		private string m_AccessDeniedSoundId;

		[SerializeField]
		private string m_AccessGrantedSoundId;

		private MaterialColorChanger m_ColorChanger;

		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				NewTerminal<NewTerminalData>.INewTerminalState course1 = new Course1(this);
				NewTerminal<NewTerminalData>.INewTerminalState course2 = new Course2(this);
				NewTerminal<NewTerminalData>.INewTerminalState course3 = new Course3(this);
				return new Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState>
				{
					{
						course1.Id,
						course1
					},
					{
						course2.Id,
						course2
					},
					{
						course3.Id,
						course3
					}
				};
			}
		}

		private NewTerminal<NewTerminalData>.INewTerminalState Course1State => GetStateById("Course1");

		private NewTerminal<NewTerminalData>.INewTerminalState Course2State => GetStateById("Course2");

		private NewTerminal<NewTerminalData>.INewTerminalState Course3State => GetStateById("Course3");

		/// <summary>
		/// Fetched lazily from the same GameObject, which RequireComponent ensures has one; Unity's
		/// overloaded != treats a destroyed component as null, so it would be fetched again.
		/// </summary>
		private MaterialColorChanger ColorChanger
		{
			get
			{
				if (!(m_ColorChanger != null))
				{
					return m_ColorChanger = GetComponent<MaterialColorChanger>();
				}
				return m_ColorChanger;
			}
		}

		/// <summary>
		/// Example: from Course2 this sets Course3 and returns m_Course3DescriptionKey. If the
		/// current state matches none of the three, nothing changes and null is returned, which
		/// HologramCourseSelector passes on as popup text.
		/// </summary>
		public string CmdSwitchToNextState()
		{
			if (State.IsEqual(Course1State))
			{
				CmdSetState(Course2State);
				return m_Course2DescriptionKey;
			}
			if (State.IsEqual(Course2State))
			{
				CmdSetState(Course3State);
				return m_Course3DescriptionKey;
			}
			if (State.IsEqual(Course3State))
			{
				CmdSetState(Course1State);
				return m_Course1DescriptionKey;
			}
			return null;
		}

		public class Course1 : NewTerminalState<HologramCourseConfirmPanel>
		{
			public override string Id => "Course1";

			public Course1(HologramCourseConfirmPanel terminal)
				: base(terminal)
			{
			}

			/// <summary>
			/// Course1 gets the access-denied sound, as Course2 does; neither starts a course.
			/// </summary>
			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				Terminal.Sound.CmdPlay(Terminal.m_AccessDeniedSoundId, 10f, loop: true);
			}

			public override void VisualPerformState(UID sender)
			{
				base.VisualPerformState(sender);
				Terminal.ShowPopupLocal(Terminal.m_Course1PopupKey, 1.5f);
			}

			/// <summary>
			/// VisualEnterState and UpdateVisualState set the same colour, so the panel looks right
			/// whether it entered the state live or only had its visuals refreshed.
			/// </summary>
			public override void VisualEnterState()
			{
				base.VisualEnterState();
				Terminal.ColorChanger.SetEmissionColor(Terminal.m_Course1Color);
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.ColorChanger.SetEmissionColor(Terminal.m_Course1Color);
			}
		}

		public class Course2 : NewTerminalState<HologramCourseConfirmPanel>
		{
			public override string Id => "Course2";

			public Course2(HologramCourseConfirmPanel terminal)
				: base(terminal)
			{
			}

			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				Terminal.Sound.CmdPlay(Terminal.m_AccessDeniedSoundId, 10f, loop: true);
			}

			public override void VisualPerformState(UID sender)
			{
				base.VisualPerformState(sender);
				Terminal.ShowPopupLocal(Terminal.m_Course2PopupKey, 1.5f);
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				Terminal.ColorChanger.SetEmissionColor(Terminal.m_Course2Color);
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.ColorChanger.SetEmissionColor(Terminal.m_Course2Color);
			}
		}

		public class Course3 : NewTerminalState<HologramCourseConfirmPanel>
		{
			public override string Id => "Course3";

			public Course3(HologramCourseConfirmPanel terminal)
				: base(terminal)
			{
			}

			/// <summary>
			/// The only course state that starts the obstacle course, and it does so on every
			/// perform, not just on first entry.
			/// </summary>
			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				Terminal.Sound.CmdPlay(Terminal.m_AccessGrantedSoundId, 10f, loop: true);
				Terminal.m_Course3Terminal.CmdStartCourse();
			}

			public override void VisualPerformState(UID sender)
			{
				base.VisualPerformState(sender);
				Terminal.ShowPopupLocal(Terminal.m_Course3PopupKey, 1.5f);
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				Terminal.ColorChanger.SetEmissionColor(Terminal.m_Course3Color);
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.ColorChanger.SetEmissionColor(Terminal.m_Course3Color);
			}
		}
	}
}
