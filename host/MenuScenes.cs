// The first scene (the splash) and the main menu scene ("NewMainMenu"): the objects that the game's code expects in
// them, with the serialized fields that it reads. What only holds other objects of the scene is filled by
// SceneBuilder.Fill; what the code's logic reads (texts, ids, which screen is which) is set here.
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    /// <summary>
    /// Each Build method makes one scene's objects from scratch. It empties the shared set, creates
    /// objects that carry the game's components by type name, wires their serialized fields with
    /// Set and hands the scene's root objects to Finish. Children parented under a root are not
    /// passed to Finish separately.
    /// </summary>
    public static class MenuScenes
    {
        public const string First = "Splash";
        public const string MainMenu = "NewMainMenu";
        public const string Credits = "Credits";

        // The languages in the order of the game's LocalizationSystem.Languages, each named in itself.
        static readonly string[] s_Languages =
        {
            "English", "Français", "Deutsch", "Português (Brasil)", "中文", "한국어", "Русский", "日本語", "Español (México)", "Polski", "Türkçe"
        };

        public static void Register()
        {
            // Pairs each scene name with the method that builds its objects.
            UnityEngine.SceneManagement.SceneManager.Register(First, BuildSplash);
            UnityEngine.SceneManagement.SceneManager.Register(MainMenu, BuildMainMenu);
            UnityEngine.SceneManagement.SceneManager.Register(Credits, BuildCredits);
            // The loading prefab is built once, at registration, and stored under the path that
            // BuildCredits loads with Resources.Load, so Register has to run before the credits
            // scene is built.
            Resources.Add("Prefabs/UI/LoadingCanvas", LoadingCanvas());
        }

        // The loading screen that SceneChanger puts over a scene change (a prefab, loaded from Resources).
        static GameObject LoadingCanvas()
        {
            GameObject prefab = EngineLoop.NewPrefab("LoadingCanvas");
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<Animation>();
            prefab.AddComponent<AudioSource>();
            Component tips = Add(prefab, "LoadingTips");
            Set(tips, "tipsCount", 12);
            Component loading = Add(prefab, "LoadingController");
            // loadingArts gets a single blank sprite, so the list holds one entry.
            Set(loading, "loadingArts", new System.Collections.Generic.List<Sprite> { BlankSprite() });
            // Label's default (plain false) adds a TextLocalizator with the id
            // "Interface:Loading".
            Label(prefab.transform, "Loading", "Interface:Loading");
            // FillTree runs after the last child and component are added, so it sees the whole
            // prefab.
            FillTree(prefab);
            return prefab;
        }

        // The credits: Back returns to the menu.
        static void BuildCredits()
        {
            // Every scene starts from an empty shared set, so components shared while building an
            // earlier scene are not offered to this one.
            ClearShared();
            GameObject credits = Obj("Credits", null, "Credits");
            Label(credits.transform, "Title", "MainMenu:Menu:Credits");
            // The prefab is loaded as the game's LoadingController type when GameType finds that
            // type, otherwise as a plain Object. The result becomes the Credits component's
            // loaderPrefab.
            Set(Get(credits, "Credits"), "loaderPrefab", Resources.Load("Prefabs/UI/LoadingCanvas", GameType("LoadingController") ?? typeof(Object)));
            // The credits scene gets its own EventSystem and input objects, made by the same
            // helpers as the main menu's.
            Finish(EventSystemObject(), InputObject(), credits);
        }

        // The splash: MainLogoChanger loads the audio assets and then the main menu; SteamManager starts Steam and lives on.
        static void BuildSplash()
        {
            ClearShared();
            GameObject steam = Obj("SteamManager", null);
            // SteamManager is added by its compiled type, not by a type name passed to Obj.
            steam.AddComponent<SteamManager>();
            // The splash scene has only two roots: the object with MainLogoChanger and the
            // SteamManager object.
            Finish(Obj("Splash", null, "MainLogoChanger"), steam);
        }

        static void BuildMainMenu()
        {
            ClearShared();
            GameObject eventSystem = EventSystemObject();
            GameObject sceneChanger = Obj("SceneChanger", null, "SceneChanger");
            GameObject input = InputObject();
            GameObject manager = Obj("MainMenuManager", null, "MainMenuManager");
            // Sharing the manager, and below the MainMenuUI, makes them available to fields of
            // their types elsewhere in the scene. The manager's m_MenuUI is still set directly.
            Share(Get(manager, "MainMenuManager"));

            GameObject canvas = Obj("Canvas", null, "BrandNewUI.MainMenuUI");
            Component menuUI = Get(canvas, "BrandNewUI.MainMenuUI");
            Share(menuUI);
            Set(Get(manager, "MainMenuManager"), "m_MenuUI", menuUI);

            // The main screen is active in the scene: SceneChanger finds it (FindObjectOfType) when the scene has loaded.
            Component mainScreen = Screen(canvas.transform, "MainScreen", "BrandNewUI.MainScreen", MainScreen);
            // Screen deactivates every screen, and this reactivates only the main one. The ?.
            // skips it when Screen returned null because no component of that type was found.
            mainScreen?.gameObject.SetActive(true);
            Set(menuUI, "m_MainScreen", mainScreen);
            Set(menuUI, "m_StartGameMenu", Screen(canvas.transform, "StartGameMenu", "BrandNewUI.StartGameMenu", StartGameMenu));
            Set(menuUI, "m_CreateGame", Screen(canvas.transform, "CreateGame", "BrandNewUI.CreateGame", CreateGame));
            Set(menuUI, "m_Options", Screen(canvas.transform, "Options", "BrandNewUI.OptionsMainMenu", Options));
            Set(menuUI, "m_PopUp", Screen(canvas.transform, "PopUp", "BrandNewUI.MainMenuPopUpWindow", PopUp));
            Set(menuUI, "m_ServerBrowserMenu", Screen(canvas.transform, "ServerBrowser", "BrandNewUI.ServerBrowser", ServerBrowser));
            Set(menuUI, "m_SaveSelectorMenu", Screen(canvas.transform, "SaveSelector", "BrandNewUI.SaveSelectorMenu", SaveSelector));
            Set(menuUI, "m_SaveBrowser", Screen(canvas.transform, "SaveBrowser", "BrandNewUI.SaveBrowser", SaveBrowser));
            // Loading and QuickJoin get no build action: their objects carry only the screen
            // component itself.
            Set(menuUI, "m_Loading", Screen(canvas.transform, "Loading", "BrandNewUI.Loading"));
            // The Lobby's contents come from SessionObjects, as do the server tabs and News.
            Set(menuUI, "m_Lobby", Screen(canvas.transform, "Lobby", "BrandNewUI.Lobby", SessionObjects.Lobby));
            Set(menuUI, "m_QuickJoin", Screen(canvas.transform, "QuickJoin", "BrandNewUI.QuickJoin"));

            // The menu's sounds (clicks of the options' lines and arrows).
            GameObject sound = Obj("BackgroundSound", null, "BackgroundSound");
            // The canvas is a root here, so every screen built under it enters the scene through
            // it.
            Finish(eventSystem, sceneChanger, input, manager, sound, canvas);
        }

        internal static GameObject EventSystemObject()
        {
            // Unity UI needs an EventSystem in the scene for its selectables and input fields to
            // receive pointer and navigation events.
            GameObject go = Obj("EventSystem", null);
            go.AddComponent<EventSystem>();
            return go;
        }

        // The keyboard and gamepad bindings and the game's input routing, shared by the scene's UI.
        internal static GameObject InputObject()
        {
            // Both components sit on one object and are shared, so fields of type KeyBindManager
            // or MappingController elsewhere in the scene can refer to them.
            GameObject input = Obj("Input", null, "KeyBindManager", "BrandNewUI.MappingController");
            Share(Get(input, "KeyBindManager"));
            Share(Get(input, "BrandNewUI.MappingController"));
            return input;
        }

        // A screen of the menu (or a tab of one), hidden until shown; build sets its contents. Fields of its type
        // elsewhere in the scene refer to it.
        static Component Screen(Transform parent, string name, string type, Action<Component, Transform> build = null)
        {
            GameObject go = Obj(name, parent, type);
            // The object is deactivated before build runs, so everything build adds is created
            // under an inactive parent. That is why lookups into it pass includeInactive true (see
            // TabHeader and PopUp).
            go.SetActive(false);
            Component screen = Get(go, type);
            // If Get finds no component of the type, screen is null and build is skipped, since
            // its Set calls would have no target.
            if (screen != null)
                build?.Invoke(screen, go.transform);
            Share(screen);
            return screen;
        }

        // A button of the game's selectable type with its label: a localization id, or a fixed text when plain.
        internal static Component Button(Transform parent, string name, string type, string label, bool plain = false)
        {
            GameObject go = Obj(name, parent, type);
            // The label is always the child named "Label". TabHeader and PopUp later find it as
            // the button's Text among its children.
            Label(go.transform, "Label", label, plain);
            return Get(go, type);
        }

        // A text: a localization id shown through the game's TextLocalizator, or a fixed text when plain.
        internal static Text Label(Transform parent, string name, string label, bool plain = false)
        {
            GameObject go = Obj(name, parent);
            Text text = go.AddComponent<Text>();
            // The text starts as the given string. For a localized label that string is the id,
            // which also becomes the TextLocalizator's textId. Plain labels, often empty, get no
            // localizator, so only code that writes their text changes it.
            text.text = label;
            if (!plain)
                Set(Add(go, "TextLocalizator"), "textId", label);
            return text;
        }

        static void MainScreen(Component screen, Transform t)
        {
            Set(screen, "m_StartGameButton", Button(t, "StartButton", "BrandNewUI.CustomSelectable", "MainMenu:Menu:StartGame"));
            Set(screen, "m_SettingButton", Button(t, "OptionsButton", "BrandNewUI.CustomSelectable", "MainMenu:Menu:Options"));
            Set(screen, "m_CreditsButton", Button(t, "CreditsButton", "BrandNewUI.CustomSelectable", "MainMenu:Menu:Credits"));
            Set(screen, "m_QuitButton", Button(t, "QuitButton", "BrandNewUI.CustomSelectable", "MainMenu:Menu:Quit"));
            // Discord, Facebook and Steam are plain: these buttons show the names as fixed text,
            // not as localization ids.
            Set(screen, "m_DiscordButton", Button(t, "DiscordButton", "BrandNewUI.CustomSelectable", "Discord", true));
            Set(screen, "m_Facebook", Button(t, "FacebookButton", "BrandNewUI.CustomSelectable", "Facebook", true));
            Set(screen, "m_SteamButton", Button(t, "SteamButton", "BrandNewUI.CustomSelectable", "Steam", true));

            GameObject versionButton = Obj("VersionButton", t, "BrandNewUI.CustomSelectable");
            Set(screen, "m_VersionButton", Get(versionButton, "BrandNewUI.CustomSelectable"));
            // The version text starts empty and plain, inside the version button's object.
            Set(screen, "m_VersionText", Label(versionButton.transform, "Version", "", true));
            GameObject news = Obj("News", t, "BrandNewUI.News");
            SessionObjects.News(news);
            // News is filled by SessionObjects first and then hidden. The screen holds it by its
            // RectTransform, which is taken with GetComponent, so Obj's object is expected to
            // already have one.
            news.SetActive(false);
            Set(screen, "m_News", news.GetComponent<RectTransform>());

            GameObject languageRoot = Obj("Language", t);
            Set(screen, "m_LanguageRoot", languageRoot);
            GameObject flag = Obj("Flag", languageRoot.transform);
            Set(screen, "m_MainFlagImage", flag.AddComponent<Image>());
            Set(screen, "m_LanguageSelectable", Button(languageRoot.transform, "LanguageButton", "BrandNewUI.CustomSelectable", "MainMenu:Menu:Language"));
            GameObject dropDown = Obj("LanguageMenu", languageRoot.transform);
            // The drop-down starts hidden until the screen shows it through
            // m_LanguageDropDownMenu.
            dropDown.SetActive(false);
            Set(screen, "m_LanguageDropDownMenu", dropDown);
            var lines = new Component[s_Languages.Length];
            for (int i = 0; i < s_Languages.Length; i++)
            {
                Component line = Button(dropDown.transform, "Language" + i, "BrandNewUI.LanguageMenuLine", s_Languages[i], true);
                // m_LanguageID is the entry's index in s_Languages: the third entry, "Deutsch",
                // gets id 2. The array's order is therefore what ties each name to the game's
                // language.
                Set(line, "m_LanguageID", i);
                Image icon = Obj("Flag", line.transform).AddComponent<Image>();
                // Every flag icon gets the same blank sprite.
                icon.sprite = BlankSprite();
                Set(line, "m_FlagIcon", icon);
                lines[i] = line;
            }
            // ArrayOf turns the Component[] into an array of the game's LanguageMenuLine type, the
            // form in which m_LanguageLines is set.
            Set(screen, "m_LanguageLines", ArrayOf("BrandNewUI.LanguageMenuLine", lines));
            Set(screen, "m_PrefabStorage", Assets.PrefabStorage);
        }

        static void StartGameMenu(Component screen, Transform t)
        {
            Label(t, "Title", "MainMenu:Menu:StartGame");
            Set(screen, "m_NewGameButton", Button(t, "NewGameButton", "BrandNewUI.CustomSelectable", "MainMenu:StartGame:NewGame"));
            Set(screen, "m_MultiplayerButton", Button(t, "MultiplayerButton", "BrandNewUI.CustomSelectable", "MainMenu:Multiplayer:FindServer"));
            Set(screen, "m_LoadButton", Button(t, "LoadButton", "BrandNewUI.CustomSelectable", "MainMenu:StartGame:LoadGame"));
        }

        static void CreateGame(Component screen, Transform t)
        {
            // The header, the save texts and the start button's label all start empty and plain.
            Set(screen, "m_Header", Label(t, "Header", "", true));
            Set(screen, "m_ServerNameInput", TextInput(t, "ServerNameInput", "MainMenu:StartGame:ServerName"));
            Set(screen, "m_ServerPasswordInput", TextInput(t, "ServerPasswordInput", "MainMenu:StartGame:ServerPassword"));
            Label(t, "ModeTitle", "MainMenu:StartGame:Mode");
            // Object names and field names differ here: the Easy button goes into
            // m_NormalModeSelectable and the Classic button into m_ExtremeModeSelectable.
            Set(screen, "m_NormalModeSelectable", Button(t, "EasyModeButton", "BrandNewUI.OutlineSelectable", "MainMenu:Mode:Easy"));
            Set(screen, "m_ExtremeModeSelectable", Button(t, "ClassicModeButton", "BrandNewUI.OutlineSelectable", "MainMenu:Mode:Classic"));
            Label(t, "VisibilityTitle", "MainMenu:StartGame:NewGame:ServerPreferences");
            Set(screen, "m_PrivateSelectable", Button(t, "PrivateButton", "BrandNewUI.OutlineSelectable", "MainMenu:Visibility:Private"));
            Set(screen, "m_FriendsSelectable", Button(t, "FriendsButton", "BrandNewUI.OutlineSelectable", "MainMenu:Visibility:Friends"));
            Set(screen, "m_PublicSelectable", Button(t, "PublicButton", "BrandNewUI.OutlineSelectable", "MainMenu:Visibility:Public"));
            GameObject offline = Obj("NoConnection", t);
            Label(offline.transform, "Label", "MainMenu:StartGame:NoConnection");
            // m_NetworkConnectionErrorMessage is the NoConnection object with its localized label,
            // not a Text.
            Set(screen, "m_NetworkConnectionErrorMessage", offline);
            // The friendly-fire toggle is built through Button like the others, with
            // BrandNewUI.Toggle as its component type.
            Set(screen, "m_FFToggle", Button(t, "FriendlyFireToggle", "BrandNewUI.Toggle", "MainMenu:StartGame:FriendlyFire"));
            GameObject saveInfo = Obj("SaveInfo", t);
            // The save info block starts hidden, and its three texts start empty and plain.
            saveInfo.SetActive(false);
            Set(screen, "m_SaveInfoRoot", saveInfo);
            Set(screen, "m_SaveNameText", Label(saveInfo.transform, "SaveName", "", true));
            Set(screen, "m_SaveTimeText", Label(saveInfo.transform, "SaveTime", "", true));
            Set(screen, "m_SaveProgressText", Label(saveInfo.transform, "SaveProgress", "", true));
            Set(screen, "m_StartButton", Button(t, "StartGameButton", "BrandNewUI.CustomSelectable", "", true));
        }

        // An input field of the game (EditableSelectable) with its hint.
        internal static Component TextInput(Transform parent, string name, string hint)
        {
            GameObject go = Obj(name, parent, "BrandNewUI.EditableSelectable");
            Component editable = Get(go, "BrandNewUI.EditableSelectable");
            // The hint label is localized (plain left false), while the InputField sits on a
            // separate child.
            Set(editable, "m_HintText", Label(go.transform, "Hint", hint));
            Set(editable, "m_InputField", Obj("InputField", go.transform).AddComponent<InputField>());
            return editable;
        }

        static void Options(Component screen, Transform t)
        {
            Label(t, "Title", "MainMenu:Menu:Options");
            // Only the title is specific to the main menu; the rest is shared with the pause
            // menu's screen.
            OptionsContent(screen, t);
        }

        // The tabs of the options (video, game, controls), their headers and Apply: the main menu's screen
        // (OptionsMainMenu) and the pause menu's (OptionsPauseMenu) are built alike.
        internal static void OptionsContent(Component screen, Transform t)
        {
            Set(screen, "m_VideoButton", TabHeader(t, "VideoTabButton", "Options:Head:Video"));
            Set(screen, "m_GameButton", TabHeader(t, "GameTabButton", "Options:Head:Game"));
            Set(screen, "m_ControlsButton", TabHeader(t, "ControlsTabButton", "Options:Head:Controls"));
            Component video = Tab(t, "VideoTab", "OptionsVideoTab");
            Set(screen, "m_VideoOptions", video);
            // Tab returns null when its type is missing, so each tab's fields are set only when
            // the tab exists.
            if (video != null)
            {
                // The video tab gets a line prefab instead of lines of its own. The prefab is a
                // separate object whose root itself becomes the MultichoiceOptionLine, through
                // OptionLine with a null name.
                GameObject prefab = EngineLoop.NewPrefab("MultichoiceOptionLine");
                prefab.AddComponent<RectTransform>();
                Set(video, "linePrefab", OptionLine(prefab.transform, null, "BrandNewUI.MultichoiceOptionLine"));
                FillTree(prefab);
            }
            Component game = Tab(t, "GameTab", "OptionsGameTab");
            Set(screen, "m_GameOptions", game);
            if (game != null)
            {
                // The game tab's four lines are built directly inside the tab: two percent lines
                // for the volumes and two multichoice lines.
                Set(game, "soundVolumeLine", OptionLine(game.transform, "SoundVolume", "BrandNewUI.PercentOptionLine"));
                Set(game, "musicVolumeLine", OptionLine(game.transform, "MusicVolume", "BrandNewUI.PercentOptionLine"));
                Set(game, "languageLine", OptionLine(game.transform, "LanguageOption", "BrandNewUI.MultichoiceOptionLine"));
                Set(game, "showOutlineLine", OptionLine(game.transform, "Outline", "BrandNewUI.MultichoiceOptionLine"));
            }
            Component controls = Tab(t, "ControlsTab", "OptionsControlTab");
            Set(screen, "m_ControlsOptions", controls);
            if (controls != null)
                Set(controls, "m_RestoreDefaultButton", Button(controls.transform, "RestoreDefaultButton", "BrandNewUI.CustomSelectable", "Options:Controls:RestoreDefaults"));
            // Apply sits on the options screen itself, outside the three tabs.
            Set(screen, "m_ApplyButton", Button(t, "ApplyButton", "BrandNewUI.CustomSelectable", "Simple:Apply"));
        }

        // The header of a tab: the game switches tabs through headers of this type.
        static Component TabHeader(Transform parent, string name, string label)
        {
            Component c = Button(parent, name, "BrandNewUI.ChangeSpriteWithTextSubmitableSelectable", label);
            // The button's own label is looked up with includeInactive true because the screen it
            // is built under is inactive at this point. The result goes into the selectable's
            // field named "Text".
            Set(c, "Text", c?.GetComponentInChildren<Text>(true));
            return c;
        }

        /// <summary>
        /// A tab is a screen without contents, hidden and shared like one.
        /// </summary>
        static Component Tab(Transform parent, string name, string type) => Screen(parent, name, type);

        static void ServerBrowser(Component screen, Transform t)
        {
            // The main title starts empty and plain.
            Set(screen, "m_MainTitle", Label(t, "Title", "", true));
            Set(screen, "m_FindServerButton", TabHeader(t, "FindServerTabButton", "MainMenu:Multiplayer:FindServer"));
            Set(screen, "m_RecentServersButton", TabHeader(t, "RecentServersTabButton", "MainMenu:Multiplayer:RecentServers"));
            Set(screen, "m_JoinFriendsButton", TabHeader(t, "FriendsServersTabButton", "MainMenu:StartGame:FriendsServer"));
            // The three server tabs are hidden screens, all built by SessionObjects.ServerTab.
            // Each header above pairs with one of them.
            Set(screen, "m_FindServer", Screen(t, "FindServerTab", "BrandNewUI.FindServer", SessionObjects.ServerTab));
            Set(screen, "m_RecentServers", Screen(t, "RecentServersTab", "BrandNewUI.RecentServers", SessionObjects.ServerTab));
            Set(screen, "m_JoinFriends", Screen(t, "FriendsServersTab", "BrandNewUI.JoinFriends", SessionObjects.ServerTab));
            Set(screen, "m_JoinGameButton", Button(t, "JoinGameButton", "BrandNewUI.OutlineSelectable", "MainMenu:Multiplayer:Join"));
        }

        // A line of the options: the option writes its name and value into the line's texts; its arrows step the
        // value (a percent line also has its slider, 0 to 100 in whole steps). With no parent name, the line is
        // the given object (a prefab).
        static Component OptionLine(Transform parent, string name, string type)
        {
            // With a null name no child is made, and the line component goes onto the parent's own
            // object.
            GameObject go = name == null ? parent.gameObject : Obj(name, parent);
            Component line = Add(go, type);
            Set(line, "nameText", Label(go.transform, "Name", "", true));
            // The type string decides the layout. Only the exact name
            // "BrandNewUI.PercentOptionLine" gets a slider, and its value text goes into the field
            // "text" instead of "optionText".
            bool percent = type == "BrandNewUI.PercentOptionLine";
            // ClickCall.Make builds an arrow showing "<" that calls PreviousOption on the line,
            // and the right arrow calls NextOption. The children are created in the order Name,
            // LeftArrow, Value, RightArrow.
            Component left = ClickCall.Make(go.transform, "LeftArrow", "<", line, "PreviousOption");
            Set(line, percent ? "text" : "optionText", Label(go.transform, "Value", "", true));
            Component right = ClickCall.Make(go.transform, "RightArrow", ">", line, "NextOption");
            if (percent)
            {
                Slider slider = Obj("Slider", go.transform).AddComponent<Slider>();
                // The minimum stays at the Slider's default of 0, so with wholeNumbers the slider
                // takes the 101 values from 0 to 100.
                slider.maxValue = 100f;
                slider.wholeNumbers = true;
                Set(line, "optionSlider", slider);
            }
            else
            {
                // Multichoice lines use the arrows' Images as leftButton and rightButton; percent
                // lines leave those fields unset.
                Set(line, "leftButton", left.gameObject.AddComponent<Image>());
                Set(line, "rightButton", right.gameObject.AddComponent<Image>());
            }
            return line;
        }

        static void SaveBrowser(Component screen, Transform t)
        {
            Label(t, "Title", "MainMenu:StartGame:LoadGame");
            Set(screen, "m_NoSavesText", Label(t, "NoSaves", "MainMenu:LoadGame:NoSaves"));
            Set(screen, "m_LoadButton", Button(t, "LoadSaveButton", "BrandNewUI.CustomSelectable", "MainMenu:LoadGame:Load"));
            Set(screen, "m_DeleteButton", Button(t, "DeleteSaveButton", "BrandNewUI.CustomSelectable", "MainMenu:LoadGame:Delete"));
            // The save line is a separate prefab, not a child of this screen.
            Set(screen, "m_SaveLinePrefab", SaveLine());
            // The list scrolls: the lines go into the scroll view's content, which has a vertical scrollbar.
            ScrollRect scroll = ScrollView(t, "SaveList", "SaveLineContainer");
            Set(screen, "m_SaveLineContainer", scroll.content);
            // ScrollToSelection goes onto the scroll view's own object.
            Set(screen, "m_ScrollToSelection", Add(scroll.gameObject, "BrandNewUI.ScrollToSelection"));
        }

        // A view that scrolls its content (named contentName) with a vertical scrollbar.
        internal static ScrollRect ScrollView(Transform parent, string name, string contentName)
        {
            GameObject view = Obj(name, parent);
            var scroll = view.AddComponent<ScrollRect>();
            // The content's RectTransform is taken with GetComponent, so this relies on Obj giving
            // the object one.
            scroll.content = Obj(contentName, view.transform).GetComponent<RectTransform>();
            scroll.verticalScrollbar = Obj("Scrollbar", view.transform).AddComponent<Scrollbar>();
            // The scrollbar's Image is its targetGraphic, the graphic that the Selectable tints on
            // hover and press.
            scroll.verticalScrollbar.targetGraphic = scroll.verticalScrollbar.gameObject.AddComponent<Image>();
            return scroll;
        }

        // A line of the save list (a prefab): its texts show the save's name, visibility, version, days and progress.
        static Component SaveLine()
        {
            GameObject prefab = EngineLoop.NewPrefab("SaveLine");
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<Image>();
            Component line = Add(prefab, "BrandNewUI.SaveLine");
            // Each field name also names its child label, through ObjectName.
            string[] texts = { "m_ServerName", "m_Visibility", "m_Version", "m_Days", "m_Progress" };
            var labels = new Text[texts.Length];
            for (int i = 0; i < texts.Length; i++)
                Set(line, texts[i], labels[i] = Label(prefab.transform, ObjectName(texts[i]), "", true));
            // The same five texts go, as one array, to the BrowserLineSelectable on the prefab.
            Set(Get(prefab, "BrandNewUI.BrowserLineSelectable"), "m_Texts", labels);
            FillTree(prefab);
            return line;
        }

        // The copies of one game's save (KVSSaveLoad keeps three), newest first: each label shows its date.
        static void SaveSelector(Component screen, Transform t)
        {
            Label(t, "Title", "MainMenu:StartGame:LoadGame");
            // m_SaveLabels is a List of the game's SaveLabel type, which is known here only by
            // name, so the list type is built by reflection. A List<Component> would not match
            // that field's type.
            var labels = (System.Collections.IList)System.Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(GameType("BrandNewUI.SaveLabel")));
            // Three SaveCopy objects are made, one for each kept copy, indexed 0 to 2.
            for (int i = 0; i < 3; i++)
            {
                GameObject go = Obj("SaveCopy" + i, t, "BrandNewUI.SaveLabel");
                Component label = Get(go, "BrandNewUI.SaveLabel");
                Set(label, "m_SaveBgImage", go.AddComponent<Image>());
                Set(label, "m_SaveDateText", Label(go.transform, "Date", "", true));
                labels.Add(label);
            }
            Set(screen, "m_SaveLabels", labels);
        }

        static void PopUp(Component screen, Transform t)
        {
            Set(screen, "m_MainText", Label(t, "Message", "", true));
            Component positive = Button(t, "PositiveButton", "BrandNewUI.CustomSelectable", "", true);
            Set(screen, "m_PositiveButton", positive);
            // The button texts are looked up with includeInactive true because the pop-up is
            // inactive while it is built. They start empty and plain and reach the pop-up as
            // m_PositiveButtonText and m_NegativeButtonText.
            Set(screen, "m_PositiveButtonText", positive?.GetComponentInChildren<Text>(true));
            Component negative = Button(t, "NegativeButton", "BrandNewUI.CustomSelectable", "", true);
            Set(screen, "m_NegativeButton", negative);
            Set(screen, "m_NegativeButtonText", negative?.GetComponentInChildren<Text>(true));
        }
    }
}
