/*
 * Start menu that maps three buttons to menu states through the change-state action given in Init.
 */
using System;

namespace BrandNewUI
{
	[UnityEngine.DisallowMultipleComponent, UnityEngine.RequireComponent(typeof(CustomSelectableRoot))]
	public class StartGameMenu : MainMenuUIBehaviour
	{
		[UnityEngine.Header("State buttons"), UnityEngine.SerializeField]
		private CustomSelectable m_NewGameButton;
		[UnityEngine.SerializeField]
		private CustomSelectable m_MultiplayerButton;
		[UnityEngine.SerializeField]
		private CustomSelectable m_LoadButton;

		[UnityEngine.SerializeField]
		private KeyHint m_BackHint;

		/// <summary>
		/// CreateGame data is cleared after the state change, so the create-game screen does not
		/// keep values from an earlier visit.
		/// </summary>
		private void NewGameSubmitted(CustomSelectable a)
		{
			ChangeStateAction(MenuStateCode.CreateGame);
			MainMenuManager.CreateGame.ClearData();
		}

		private void MultiplayerSubmitted(CustomSelectable a)
		{
			ChangeStateAction(MenuStateCode.FindServer);
		}

		private void LoadSumitted(CustomSelectable a)
		{
			ChangeStateAction(MenuStateCode.SaveBrowser);
		}

		/// <summary>
		/// Removes the handlers attached in Init. Init must have run, since the buttons are only
		/// subscribed there.
		/// </summary>
		private void OnDestroy()
		{
			m_NewGameButton.Submited -= NewGameSubmitted;
			m_MultiplayerButton.Submited -= MultiplayerSubmitted;
			m_LoadButton.Submited -= LoadSumitted;
		}

		/// <summary>
		/// The base Init runs first, because the back hint needs Root.MappingController.
		/// </summary>
		public override void Init(MainMenuManager mainMenuManager, Action<MenuStateCode> changeStateAction, Action backAction)
		{
			base.Init(mainMenuManager, changeStateAction, backAction);

			m_BackHint.Init(Root.MappingController);

			m_NewGameButton.Submited += NewGameSubmitted;
			m_MultiplayerButton.Submited += MultiplayerSubmitted;
			m_LoadButton.Submited += LoadSumitted;
		}
	}
}
