/*
 * A zone and terminal that sends players back from the summer area. Entering puts a particle
 * effect on each player; for the player this peer has authority over, it also switches to the
 * summer environment and blocks attacking. Teleport moves the terminal to Error. Each peer whose
 * own player is inside then waits eight seconds, removes the effects and shows a black screen. A
 * second later the authority sets NonActive, whose visual handler resets the player, reports
 * S11TeleportedIntoFuture and moves them onto SideQuest-11-1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NewNetMsg;

namespace SideQuest11
{
    public class TeleportTrigger : Terminal
    {
        [SerializeField]
        private GameObject partPrefab;
        /// <summary>
        /// The player this peer has authority over while it stands in the zone; set on entry and
        /// cleared on exit or after the teleport.
        /// </summary>
        private Player m_Player;
        private List<GameObject> m_Parts;
        
        protected override void Start()
        {
            base.Start();
            m_Parts = new List<GameObject>();
        }
        

        private void OnTriggerEnter(Collider other)
        {
            Player player = other.GetComponent<Player>();
            if(player == null || player.Dead)
                return;
            

            if (player.HasAuthority)
            {
                m_Player = player;
                player.AuthChangeEnvironment(PlayerEnv.Summer);
                player.Control.AuthSetCanAttack(AttackBlocker.Attack, false);
            }

            // Added for every entering player, not only the authority one, so the effects show for
            // all players on this peer.
            GameObject part = Instantiate(partPrefab, player.FXRoot);
            part.transform.localPosition = new Vector3(0, 1.5f, 0);
            part.transform.rotation = Quaternion.identity;
            m_Parts.Add(part);
            player.breath.Stop();
        }

        private void OnTriggerExit(Collider other)
        {
            // Looked up in the parents here, unlike the GetComponent lookup on entry.
            Player player = other.GetComponentInParent<Player>();
            if (player == null)
                return;
            player.breath.Play();

            if (!player.HasAuthority)
                return;
            
            player.AuthChangeEnvironment(PlayerEnv.Outside);
            player.Control.AuthSetCanAttack(AttackBlocker.Attack, true);
            m_Player = null;
        }

        private void ResetSummer(Player player)
        {
            if (player == null || player.Dead)
                return;
            
            player.breath.Play();

            if (!player.HasAuthority)
                return;
            
            player.AuthChangeEnvironment(PlayerEnv.Outside);
            player.Control.AuthSetCanAttack(AttackBlocker.Attack, true);
            
			QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, "S11TeleportedIntoFuture");
        }

        public void Teleport()
        {
            if (!HasAuthority)
                return;
            
            AuthSetState(TerminalState.Error);
            AuthPerform();
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            if(m_Player == null)
                return;
            
            StartCoroutine(Teleporting(m_Player));

            // The list is never cleared, so effects whose objects were already destroyed compare
            // equal to null in Unity and are skipped.
            foreach (var p in m_Parts)
            {
                if(p == null)
                    continue;
            
                Sound.LocalPlay(p, "teleport_long", 10f);
	            p.GetComponent<Animator>().SetTrigger("Activate");
            }
        }

        private void Teleport(Player player)
        {
            ResetSummer(player);
            // Adds random horizontal jitter of up to 1 unit on x and z around the tile position;
            // 37.5 minus 34.8 gives a height of 2.7.
            Vector3 position = TileTemplate.GetPosition(Locator.World.GetIndexByTileId("SideQuest-11-1")) + new Vector3(Random.Range(-1f,1f),37.5f-34.8f,Random.Range(-1f,1f));
            player.SendCommand(new SetTransformCmd() { Position = position, Rotation = player.transform.rotation });
            m_Player.Windows.CloseOrQueueWindow(BrandNewUI.WindowType.BlackScreen);
            m_Player = null;
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            if(m_Player != null)
                Teleport(m_Player);
        }
        
        private IEnumerator Teleporting(Player player)
        {
            // The delay from Error to the state change is nine seconds in total: eight before the
            // effects go, and one more after the black screen opens.
            yield return new WaitForSeconds(8);
            foreach (var part in m_Parts)
            {
                Destroy(part);
            }
            if (m_Player != null)
                m_Player.Windows.OpenOrQueueWindow(BrandNewUI.WindowType.BlackScreen);
            yield return new WaitForSeconds(1);
            player.MindSystem.Think("S11TheEnd");
            
            if (!HasAuthority)
                yield break;
            
            AuthSetState(TerminalState.NonActive);
            AuthPerform();
        }
    }
}
