/*
 * Runs a timed tinkering state on a player on the authoritative side. A request command puts a
 * player who is in the normal state into tinkering, starts a timeout and stores the requestor.
 * When OnUpdate sees the timeout elapse, the player returns to normal and a follow-up command is
 * sent to that requestor; an interruption returns the player to normal without that command. A
 * sub-identity manager here also copies the player's tile code to its sub-identities from time to
 * time and takes ownership of them when it gains authority.
 */
using System;
using KeyValueStorage;
using NetObjects;
using UnityEngine;

namespace NetObjects
{
    [RequireComponent(typeof(Player))]
    public class PlayerTinkeringController : NetBehaviour<PlayerTinkeringControllerData>
    {
        [SerializeField] private float m_TinkeringDuration = 3.5f;

        private Player m_Player;

        /// <summary>
        /// Both events start with empty handlers so they can be raised without a null check.
        /// </summary>
        public event Action CustomTinkeringStarted = ()=> { };
        public event Action CustomTinkeringFinished = ()=> { };

        public float TinkeringDuration { get { return m_TinkeringDuration; } set { m_TinkeringDuration = value; } }

        private Player Player { get { return m_Player != null ? m_Player : m_Player = GetComponent<Player>(); } }

        public override void OnInit (bool hasAuthority) {
            base.OnInit(hasAuthority);
            // Registered at init so that tinkering requests can arrive as commands.
            Identity.RegisterCommandHandler<Transport.RequestTinkeringStateCmd>(RecieveRequestTinkeringCmd);
        }

        public override void OnUpdate() {
            base.OnUpdate();
            // The timeout is passed by reference together with the duration; the exit runs only
            // when this call reports that the time has run out.
            if (AuthCheckTimeout(ref Data.TinkeringTimeout, m_TinkeringDuration))
            {
                AuthExitTinkering();
            }
        }

        public void AuthInterruptTinkering() {
            if (!HasAuthority) {
                return;
            }
            Player.States.AuthNormal();
            // Resets the timeout to -1, the same value the data starts with.
            Data.TinkeringTimeout = -1;
            SetDirty("Tinkering_interrupted");
            CustomTinkeringFinished();
        }

        private void AuthSetTinkeringWithRequestor(UID requestor)
        {
            if (!HasAuthority)
                return;
            
            // Requests are ignored while the player is in any other state, including tinkering, so
            // the first requestor keeps the slot.
            if (Player.States.CurrentState == PlayerStateController.StateCode.Normal)
            {
                Player.States.AuthSetTinkeringState();
                Data.TinkeringTimeout = StartTimeout();
                Data.TinkeringRequestor = requestor;
                SetDirty("Tinkering_started");
                CustomTinkeringStarted();
            }
        }

        private void AuthExitTinkering()
        {
            if (!HasAuthority)
                return;
            
            Player.States.AuthNormal();
            // Sent to the stored requestor, so the follow-up goes to whoever asked rather than to
            // this player.
            SendCommand(new Transport.PerformAfterTinkeringCmd
            {
                Receiver = (uint) Data.TinkeringRequestor,
                Sender = UID
            });
            CustomTinkeringFinished();
        }

        private void RecieveRequestTinkeringCmd(Transport.RequestTinkeringStateCmd cmd)
        {
            AuthSetTinkeringWithRequestor(cmd.Requestor);
        }
    }

    /// <summary>
    /// Keeps a player's sub-identities in step with it: a periodic task copies the tile code to
    /// each one, and gaining authority claims ownership of all of them.
    /// </summary>
    class PlayerSubIdentityManager : NetSubIdentityManager
    {
        private PeriodicUpdater m_TileCodeUpdater;

        public override void OnInit (bool hasAuthority) {
            base.OnInit(hasAuthority);
            m_TileCodeUpdater = new PeriodicUpdater(() => {
                // Skipped until the manager is ready and has authority, so only the owner pushes
                // tile code changes.
                if (!Ready || !HasAuthority) {
                    return;
                }

                var tileCode = Identity.TileCode;
                foreach (UID subUid in Data.SubUIDs.Values) {
                    NetSubIdentityId id = Locator.ObjectCreator.Get<NetSubIdentityId>(subUid);
                    // Sub-identities that cannot be found are skipped, and only those whose tile
                    // code differs are updated.
                    if (id != null && id.Identity.TileCode != tileCode) {
                        id.Identity.UpChangeTileCode(tileCode);
                    }
                }
            });
        }

        public override void OnAuthority(bool hasAuthority)
        {
            base.OnAuthority(hasAuthority);
            // Ownership is claimed only when the data is ready; otherwise nothing happens here.
            if (hasAuthority && Ready)
            {
                OwnMySubs();
            }
        }

        private void OwnMySubs()
        {
            if (!HasAuthority)
                return;
            
            foreach (UID subUid in Data.SubUIDs.Values)
            {
                Locator.Client.BecomeOwner(subUid);
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // The tile code task is driven from the regular update, and PeriodicUpdater decides
            // when it actually runs.
            m_TileCodeUpdater.Update();
        }
    }
}
