/*
 * Drives a photo-taking window bound to one Lowralralia object found by UID. SetObjectUID looks
 * the object up, and OnInit hooks the window's open and close events and the take-photo button.
 * While the window is open, the object's PolyCamera is enabled and the window closes itself once
 * the player walks out of range. A successful shot swaps the live camera image for the captured
 * picture, grants a PhotoMemory quest item, plays a fading white flash and switches the object to
 * non-active.
 */
using System;
using System.Collections;
using SideQuest11;
using KeyValueStorage;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class LowralraliaWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
	{
		[SerializeField] 
		private RawImage m_FinalPhotoImage;
		[SerializeField]
		private RawImage m_CameraImage;
		[SerializeField]
		public Image m_WhiteFlash;
		[SerializeField]
		private OutlineSelectable m_TakePhotoButton;
		[SerializeField]
		private Text m_TakePhotoText;
		[SerializeField]
		private GameObject m_SavedPhotoText;
		[SerializeField]
		private KeyHint[] m_Hints;
		private Coroutine m_WhiteFlashCoroutine;
		private Lowralralia m_Lowralralia;
		private IWindow m_Window;
		[Header("Data")]
		[Range(5f, 25f)]
		private float m_CloseRange = 7f;
		public KeyValueStorage.UID ObjectUID { get; private set; }

		private IWindow Window
		{
			get
			{
				if (m_Window == null)
				{
					m_Window = GetComponent<IWindow>();
				}
				return m_Window;
			}
		}

		protected override void OnInit()
		{
			base.OnInit();
			KeyHint[] hints = m_Hints;
			foreach(KeyHint hint in hints)
			{
				hint.Init(MappingController);
			}
			Window.Opened += OnWindowOpened;
			Window.Closed += OnWindowClosed;
			m_TakePhotoButton.Submited += TakePhotoSubmited;
		}

		protected override void OnUninit()
		{
			base.OnUninit();
			Window.Opened -= OnWindowOpened;
			Window.Closed -= OnWindowClosed;
			m_TakePhotoButton.Submited -= TakePhotoSubmited;
		}

		protected override void OnUpdate()
		{
			// m_Lowralralia is dereferenced here without a null check, so SetObjectUID must run
			// before the window updates.
			if ((m_Lowralralia.transform.position - Player.Position).sqrMagnitude >= m_CloseRange * m_CloseRange)
			{
				// Squared distances are compared, so with the default range of 7 the window closes
				// once the squared distance reaches 49.
				Window.Close();
			}
		}

		protected override void WasSelected(CustomSelectable s)
		{
		}

		private void OnWindowOpened()
		{
			Root.RegisterMapping();
			if (m_Lowralralia != null)
			{
				m_Lowralralia.PolyCamera.enabled = true;
			}
		}

		private void OnWindowClosed()
		{
			Root.UnregisterMapping();
			if (m_Lowralralia != null)
			{
				m_Lowralralia.PolyCamera.enabled = false;
			}
			// Stops a flash that is still running when the window closes.
			if (m_WhiteFlashCoroutine != null)
			{
				StopCoroutine(m_WhiteFlashCoroutine);
			}
		}

		private void TakePhotoSubmited(CustomSelectable a)
		{
			if (m_Lowralralia.CanTakePicture)
			{
				m_SavedPhotoText.SetActive(true);
				m_TakePhotoText.text = "Simple:OK".T().ToUpper();
				byte[] jpgData = m_Lowralralia.ScreenCapture.ScreenShot();
				// LoadImage replaces the texture's size and contents with the decoded image.
				Texture2D texture = new Texture2D(1167, 1269);
				texture.LoadImage(jpgData);
				m_FinalPhotoImage.texture = texture;
				m_FinalPhotoImage.gameObject.SetActive(true);
				m_CameraImage.gameObject.SetActive(false);
				Locator.QuestSystem.AddQuestItem(new Item("PhotoMemory", 1));
				m_WhiteFlashCoroutine = StartCoroutine(WhiteFlash());
				// Setting the terminal non-active and clearing CanTakePicture means a further
				// submit on this window takes the else branch and only closes it.
				m_Lowralralia.SendSetStateCmd(TerminalState.NonActive);
				m_Lowralralia.PolyCamera.enabled = false;
				m_Lowralralia.CanTakePicture = false;
			}
			else
			{
				Window.Close();
			}
		}

		private IEnumerator WhiteFlash()
		{
			m_WhiteFlash.color = Color.white;
			while (m_WhiteFlash.color.a > 0f)
			{
				// Alpha falls by 0.25 per second of frame time, so the flash fades from full white
				// to clear in about four seconds.
				m_WhiteFlash.color = new Color(1f, 1f, 1f, Mathf.MoveTowards(m_WhiteFlash.color.a, 0f, Time.deltaTime * 0.25f));
				yield return null;
			}
			m_WhiteFlashCoroutine = null;
		}

		public void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			ObjectUID = objectUID;
			m_Lowralralia = Locator.ObjectCreator.Get<Lowralralia>(ObjectUID);
		}
	}
}
