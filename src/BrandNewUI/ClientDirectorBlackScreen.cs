/*
 * Black screen tied to the client director's ready status. It subscribes on init and unsubscribes
 * on uninit. While not ready it opens or queues its window, and once ready it closes the window or
 * queues the close.
 */
namespace BrandNewUI
{
    public class ClientDirectorBlackScreen : BlackScreen
    {
        protected override void OnInit()
        {
            Locator.ClientDirector.OnReadyStatusUpdated += OnClientDirectorReadyStatusUpdated;
        }

        protected override void OnUninit()
        {
            Locator.ClientDirector.OnReadyStatusUpdated -= OnClientDirectorReadyStatusUpdated;
        }

        void OnClientDirectorReadyStatusUpdated(bool ready)
        {
            if (ready == true)
            {
                Player.Windows.CloseOrQueueWindow(WindowType.BlackScreen_ClientDirector);
            }
            else
            {
                Player.Windows.OpenOrQueueWindow(WindowType.BlackScreen_ClientDirector);
            }
        }
    }
}
