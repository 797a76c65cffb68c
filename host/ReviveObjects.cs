// The revive of a near-death player by another player. The characters' parts for it: the tinkering that the use of a
// near-death player (its PlayerCmdUsable) asks of the reviver, and the ragdoll's body collider, which the mouse's ray
// finds on a dead player (dead, a character's control turns its character controller off). The panel over another
// player (OtherUIRoot's OtherPlayersUI, one per remote player): its health on a bar, its notifications and chat
// bubbles, and the revive button (ResurrectionUI) that shows while that player is near death. Mouse0 on the player (or
// a click on the button) makes the local player tinker for 3.5 s, then revives the other one.
using System.Collections.Generic;
using BrandNewUI;
using NetObjects;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class ReviveObjects
    {
        public static void Register(IEnumerable<NetIdentity> players)
        {
            foreach (NetIdentity player in players)
            {
                player.gameObject.AddComponent<TinkeringBehaviour>();
                var body = new GameObject("Body", typeof(CapsuleCollider)) { layer = LayerMask.NameToLayer("Player") };
                body.transform.SetParent(player.transform, false);
                var capsule = body.GetComponent<CapsuleCollider>();
                capsule.center = new Vector3(0f, 1f, 0f);
                capsule.height = 1.8f;
                capsule.radius = 0.3f;
            }
        }

        // The panel of OtherUIRoot (which the quests' and the build menu's hints have added to the UI root).
        public static void Build(PlayerUIRoot uiRoot) =>
            Set(uiRoot.GetComponentInChildren<OtherUIRoot>(true), "m_OtherPlayerUI", OtherPlayer());

        static OtherPlayersUI OtherPlayer()
        {
            GameObject go = PlayerHud.Prefab("OtherPlayerUI");
            var panel = go.AddComponent<OtherPlayersUI>();
            Set(panel, "m_BarPrefab", PlayerHud.StatBar());

            GameObject revive = Obj("Resurrection", go.transform);
            revive.AddComponent<CanvasGroup>();
            var resurrection = revive.AddComponent<ResurrectionUI>();
            Set(resurrection, "m_TimeFillerImage", Obj("TimeFiller", revive.transform).AddComponent<Image>());
            Set(resurrection, "m_Outline", Obj("Outline", revive.transform).AddComponent<Image>());
            GameObject button = Obj("ReviveButton", revive.transform);
            MenuScenes.Label(button.transform, "Label", "Interface:Ressurect");
            Set(resurrection, "m_Button", button.AddComponent<Button>());
            Set(panel, "m_ResurrectionUI", resurrection);
            FillTree(go);
            return panel;
        }
    }
}
