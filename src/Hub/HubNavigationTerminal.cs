/*
 * Navigation console whose emission starts black and turns white when it is performed as Active.
 * That perform also opens the main generator's BunkerActivator window for the sending player, and
 * Error shows looping error bubbles.
 */
namespace Hub
{
    using UnityEngine;

    public class HubNavigationTerminal : Terminal
    {

        [SerializeField]
        private HubMainGeneratorTerminal m_MainGenerator;

        private Renderer m_Renderer;

        protected override void Start()
        {
            base.Start();
            m_Renderer = GetComponent<Renderer>();
            // Only the first material is changed. Reading materials gives this renderer its own
            // material instances.
            m_Renderer.materials[0].SetColor("_EmissionColor", Color.black);
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            m_Renderer.materials[0].SetColor("_EmissionColor", Color.white);
            Player player = Locator.ObjectCreator.Get<Player>(sender);
            if (player != null)
            {
                player.Windows.SendCommand(new Transport.OpenWindowCmd
                {
                    WindowType = BrandNewUI.WindowType.BunkerActivator,
                    WindowOwner = m_MainGenerator.UID
                });
            }
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            LoopBubbles(m_Error, -1);
        }
    }
        
}
