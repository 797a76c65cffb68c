// The pause menu of the world scene (BrandNewUI.PauseMenu, a child of the player's UI root): its title, buttons and
// the confirm dialog that Save and exit asks through, and the options (built as the main menu's). Its other parts
// (player list, server preferences) are filled by SceneBuilder.Fill.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrandNewUI;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class PauseMenuObjects
    {
        public static void Build(PlayerUIRoot uiRoot, NetManager netManager)
        {
            GameObject go = Obj("PauseMenu", uiRoot.transform);
            var menu = go.AddComponent<PauseMenu>();
            Set(menu, "m_NetManager", netManager);
            // The menu sets its title's text (the pause menu's or its open window's, in the language shown).
            Set(menu, "m_Title", MenuScenes.Label(go.transform, "Title", "", true));

            GameObject confirm = Obj("ConfirmWidget", go.transform);
            var widget = confirm.AddComponent<ConfirmWidget>();
            Set(widget, "m_MainText", MenuScenes.Label(confirm.transform, "Question", "", true));
            Component ok = MenuScenes.Button(confirm.transform, "ConfirmOkButton", "BrandNewUI.OutlineSelectable", "", true);
            Set(widget, "m_OkButton", ok);
            Set(widget, "m_OkButtonText", ok.GetComponentInChildren<UnityEngine.UI.Text>(true));
            Set(widget, "m_CancelButton", MenuScenes.Button(confirm.transform, "ConfirmCancelButton", "BrandNewUI.OutlineSelectable", "Simple:Cancel"));
            Set(menu, "m_ConfirmWidget", widget);

            GameObject buttons = Obj("MainButtons", go.transform);
            Set(menu, "m_MainButtonsRoot", buttons);
            Set(menu, "m_ContinueButton", MenuScenes.Button(buttons.transform, "ContinueButton", "BrandNewUI.CustomSelectable", "PauseMenu:Continue"));
            Set(menu, "m_SkipTutorialButton", MenuScenes.Button(buttons.transform, "SkipTutorialButton", "BrandNewUI.CustomSelectable", "Interface:SkipTutorial"));
            Set(menu, "m_OptionsButton", MenuScenes.Button(buttons.transform, "OptionsButton", "BrandNewUI.CustomSelectable", "MainMenu:Menu:Options"));
            Set(menu, "m_InviteFriendButton", MenuScenes.Button(buttons.transform, "InviteFriendButton", "BrandNewUI.CustomSelectable", "PauseMenu:InviteFriend"));
            Set(menu, "m_ServerPrefsButton", MenuScenes.Button(buttons.transform, "ServerPrefsButton", "BrandNewUI.CustomSelectable", "MainMenu:StartGame:NewGame:ServerPreferences"));
            Set(menu, "m_SaveAndExitButton", MenuScenes.Button(buttons.transform, "SaveAndExitButton", "BrandNewUI.CustomSelectable", "PauseMenu:Quit"));

            // The sub-windows are closed in the scene: the menu opens them.
            // The list of players (a line each), hidden while the confirm dialog asks.
            GameObject players = Obj("PlayerListRoot", go.transform);
            Set(menu, "m_PlayerListRoot", players);
            Set(menu, "m_PlayerLineRoot", Obj("PlayerLineRoot", players.transform).GetComponent<RectTransform>());
            // The options, built as the main menu's; their content hides while the confirm dialog asks.
            GameObject options = Obj("Options", go.transform, "BrandNewUI.OptionsPauseMenu");
            var optionsMenu = options.GetComponent<OptionsPauseMenu>();
            GameObject content = Obj("MainContent", options.transform);
            Set(optionsMenu, "m_MainContent", content);
            MenuScenes.OptionsContent(optionsMenu, content.transform);
            Set(menu, "m_Options", optionsMenu);
            SessionObjects.PauseMenuPlayers(menu, go.transform);
            Fill(menu);
            foreach (string window in new[] { "ServerPrefs", "Options", "PlayerLineButtonsRoot" })
                go.transform.Find(window).gameObject.SetActive(false);
            confirm.SetActive(false);

            // The root initializes the children listed here (the scene lists its UI parts).
            var childs = (List<PlayerUIBehaviour>)typeof(PlayerUIRoot).GetField("m_Childs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(uiRoot);
            if (childs == null)
                Set(uiRoot, "m_Childs", childs = new List<PlayerUIBehaviour>());
            childs.Add(menu);
            childs.Add(SessionObjects.ChatWindow(uiRoot.transform));

            // What the menu reaches through the root: the pointer's selector (its cursor cleared on open) and the
            // camera's blur (on while the menu is open).
            if (!childs.OfType<Selector>().Any())
            {
                GameObject selector = Obj("Selector", uiRoot.transform);
                Obj("Projector", selector.transform).AddComponent<Projector>();
                childs.Add(selector.AddComponent<Selector>());
                Items.SelectorMasks(selector.GetComponent<Selector>());
            }
            CameraMovement camera = childs.OfType<CameraMovement>().FirstOrDefault();
            if (camera != null && camera.GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>() == null)
                camera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
        }
    }
}
