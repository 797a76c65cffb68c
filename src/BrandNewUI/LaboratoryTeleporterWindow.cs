/*
 * Shows a yes/no dialog tied to a lab teleport terminal. SetObjectUID resolves the terminal
 * through the locator, and OnInit binds the selectable root and subscribes to both buttons'
 * Submited events. No just closes the window. Yes makes the player think a line, closes the window
 * and, if a terminal was found, sets it to its ready-to-teleport state.
 */
using UnityEngine;

namespace BrandNewUI
{
    public class LaboratoryTeleporterWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
    {
        [SerializeField] private CustomSelectable m_YesButton;
        [SerializeField] private CustomSelectable m_NoButton;

        private IWindow m_Window;
        private M4Lab.TeleportTerminal m_TeleportTerminal;
		public KeyValueStorage.UID ObjectUID { get; private set; }

		private IWindow Window
        {
            get
            {
                // Caches the IWindow component lazily on first use.
                if (m_Window == null)
                {
                    m_Window = GetComponent<IWindow>();
                }

                return m_Window;
            }
        }

        public void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			ObjectUID = objectUID;
			// The Yes handler checks this reference for null before using it.
			m_TeleportTerminal = Locator.ObjectCreator.Get<M4Lab.TeleportTerminal>(ObjectUID);
        }

        protected override void WasSelected(CustomSelectable s)
        {
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnInit()
        {
            Root.Init(MappingController);
            m_YesButton.Submited += OnYesSubmited;
            m_NoButton.Submited += OnNoSubmited;
        }

        protected override void OnUninit()
        {
            m_YesButton.Submited -= OnYesSubmited;
            m_NoButton.Submited -= OnNoSubmited;
        }

        private void OnNoSubmited(CustomSelectable a)
        {
            Window.Close();
        }

        private void OnYesSubmited(CustomSelectable a)
        {
            // The thought and the close happen first, whether or not a terminal was resolved.
            Player.MindSystem.Think("M4ComeOn", true);
            Window.Close();

            if (m_TeleportTerminal != null)
            {
                // Passes the terminal's own ReadyToTeleportState value back into its CmdSetState.
                m_TeleportTerminal.CmdSetState(m_TeleportTerminal.ReadyToTeleportState);
            }
        }
    }
}
