/*
 * Connects an ITinkerable on the same object to the network. When it raises TinkeringRequested, a
 * RequestTinkeringStateCmd naming this object and the player is sent. An incoming
 * PerformAfterTinkeringCmd is passed on to the tinkerable's AuthPerformAfterTinkering with the
 * command's sender.
 */
using Transport;


namespace NetObjects
{
    public class TinkeringBehaviour : NetBehaviourWithoutData
    {
        private ITinkerable m_Tinkerable;

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);

            // The handler is registered at init, before m_Tinkerable is fetched, which is why it
            // checks for null.
            Identity.RegisterCommandHandler<PerformAfterTinkeringCmd>(RecievePerformAfterTinkeringCmd);
        }

        protected override void OnEnabledAndInitialized(bool hasAuthority)
        {
            base.OnEnabledAndInitialized(hasAuthority);
            
            m_Tinkerable = GetComponent<ITinkerable>();
            
            m_Tinkerable.TinkeringRequested += OnTinkeringRequested;
        }

        public override void OnUninit()
        {
            base.OnUninit();
            
            m_Tinkerable.TinkeringRequested -= OnTinkeringRequested;
        }

        private void OnTinkeringRequested(KeyValueStorage.UID player)
        {
            SendCommand(new RequestTinkeringStateCmd
            {
                Requestor = UID,
                Receiver = (uint)player
            });
        }


        // ask AH what to do after tinkering:)
        private void RecievePerformAfterTinkeringCmd(PerformAfterTinkeringCmd cmd)
        {
            if (m_Tinkerable != null)
                m_Tinkerable.AuthPerformAfterTinkering(cmd.Sender);
        }
    }
}
