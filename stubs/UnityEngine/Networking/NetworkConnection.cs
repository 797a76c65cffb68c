using System.Collections.Generic;

// Stand-in for Unity's high-level networking NetworkConnection and PlayerController (the game's
// own transport has its own Transport.NetworkConnection): a connection's players. Plain.
namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public List<PlayerController> playerControllers { get; } = new List<PlayerController>();
    }

    public class PlayerController
    {
        public NetworkIdentity unetView;
    }
}
