/*
 * Builds the whole voyage interface in code at startup, loads saved progress, and opens the main
 * menu over the rendered scene. Player input comes from world markers, crew hit areas, water taps
 * and the keyboard, and flows into Interact. Interact may run a Travel or Gather animation, then
 * hands the target to FinishInteraction, which asks AdventureProgress to advance and then saves,
 * re-renders and speaks. Render rebuilds the markers and HUD from the progress state each time.
 * Two counters cancel stale coroutines: viewGeneration for speech and cameraGeneration for
 * close-up fades. menuPage and modalOpen decide which layer owns input.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using LordaTix.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace LordaTix.Voyage
{
    public sealed class VoyageGame : MonoBehaviour
    {
        /// <summary>
        /// Keys for saved progress, speech volume and fullscreen. Because the version suffix is
        /// part of each key name, changing a key starts from defaults and ignores values stored
        /// under the old name.
        /// </summary>
        const string SaveKey = "northbound.adventure.v2";
        const string VolumeKey = "wena-tera.speech-volume.v1";
        const string FullscreenKey = "wena-tera.fullscreen.v1";
        /// <summary>
        /// Containers built once in BuildWorld. world holds the landscape and tappable targets,
        /// hotspots holds the per-step markers and crew hit areas, hud holds the conversation
        /// controls, and overlay holds the journal. bubbleRoot exists only while a dialogue moment
        /// is shown.
        /// </summary>
        RectTransform safeRoot, world, hotspots, hud, overlay, focusRoot, focusArt, bubbleRoot;
        CanvasGroup focusGroup, bubbleGroup;
        VoyageCloseup closeup;
        VoyageBubbleGraphic bubbleGraphic;
        /// <summary>
        /// The step whose speech bubble is on screen, or null. Update keeps moving its bubble, and
        /// resuming from a menu replays its speech.
        /// </summary>
        AdventureStep shownMoment;
        /// <summary>
        /// True while the character clip plays rather than the narrator clip; it drives the
        /// bubble's slight pulse in Update.
        /// </summary>
        bool characterSpeaking;
        /// <summary>
        /// Bumped by Render and ShowDiscovery so that a FocusIn fade started for an earlier view
        /// stops touching the new one.
        /// </summary>
        int cameraGeneration;
        /// <summary>
        /// Crew hit areas keyed by target. They are rebuilt on every Render, and Update moves them
        /// with the boat.
        /// </summary>
        readonly Dictionary<AdventureTarget, RectTransform> crew = new Dictionary<AdventureTarget, RectTransform>();
        VoyageLandscape landscape;
        TextMeshProUGUI location, soundLabel;
        Button wordsButton, routeButton, startButton, continueButton;
        Button currentTargetButton, menuButton;
        AudioSource voice;
        AdventureProgress progress;
        /// <summary>
        /// busy is true while a Travel or Gather animation runs and disables targets and the
        /// journal buttons. modalOpen marks an open journal. peekOpen marks a dialogue opened by
        /// tapping a crew member that is not the current step.
        /// </summary>
        bool started, soundOn, busy, modalOpen, peekOpen, smokeTesting;
        /// <summary>
        /// Incremented whenever speech must stop. PlaySpeech captures the value when it starts and
        /// quits once the value no longer matches, so this one counter cancels every earlier audio
        /// coroutine.
        /// </summary>
        int viewGeneration;
        /// <summary>
        /// The chapter the boat was last positioned for; -1 forces Render to reset the boat
        /// position.
        /// </summary>
        int shownStop = -1;
        /// <summary>
        /// The last step passed to Speak. The meaning journal offers a replay button only when the
        /// sentence it shows belongs to this step.
        /// </summary>
        AdventureStep lastSpokenStep;
        enum MenuPage { None, Main, Pause, Help, Settings, Credits, ConfirmNew }
        /// <summary>
        /// menuReturnPage records which menu a sub-page (help, settings, credits or confirm) goes
        /// back to.
        /// </summary>
        MenuPage menuPage, menuReturnPage;
        RectTransform menuRoot;
        TextMeshProUGUI settingsSound, settingsVolume, settingsFullscreen;
        float speechVolume;
        bool quitting;
        /// <summary>
        /// False until the player leaves the main menu by continuing or starting a journey. Save
        /// does nothing before then, so focus and pause events on the title screen never write
        /// progress.
        /// </summary>
        bool sessionActive;
        bool menuOpen { get { return menuPage != MenuPage.None; } }

        public AdventureProgress Progress { get { return progress; } }

        void Awake()
        {
            // Locks the display to one landscape orientation by disabling every autorotation
            // direction.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToPortrait = false;
            Application.targetFrameRate = 60;
            Application.runInBackground = true;

            // The fonts must be set before BuildWorld creates any labels. Each load has a
            // fallback: Body falls back to the TextMeshPro default font, and Display falls back to
            // Body.
            VoyageUi.Body = Resources.Load<TMP_FontAsset>("Fonts & Materials/Roboto-Bold SDF") ?? TMP_Settings.defaultFontAsset;
            VoyageUi.Display = Resources.Load<TMP_FontAsset>("Fonts & Materials/Oswald Bold SDF") ?? VoyageUi.Body;
            TMP_FontAsset ipa = Resources.Load<TMP_FontAsset>("Northbound/Fonts/IPA");
            if (ipa != null)
            {
                // The font assets are shared, so the Contains checks stop the IPA font from being
                // added as a fallback again each time this component wakes.
                if (!VoyageUi.Body.fallbackFontAssetTable.Contains(ipa)) VoyageUi.Body.fallbackFontAssetTable.Add(ipa);
                if (!VoyageUi.Display.fallbackFontAssetTable.Contains(ipa)) VoyageUi.Display.fallbackFontAssetTable.Add(ipa);
            }

            AdventureSaveData save = null;
            // A stored string that JsonUtility cannot parse raises ArgumentException. The
            // exception is swallowed, so save stays null and progress starts fresh.
            try
            {
                string saved = LordaTix.Core.SecurePrefs.GetString(SaveKey, "");
                if (!string.IsNullOrEmpty(saved)) save = JsonUtility.FromJson<AdventureSaveData>(saved);
            }
            catch (ArgumentException) { }
            progress = new AdventureProgress(save);
            // A save with a different SaveVersion is still handed to AdventureProgress, but
            // started stays false, as it does with no save, so the title menu offers only a new
            // journey.
            started = save != null && save.Version == AdventureProgress.SaveVersion;
            soundOn = LordaTix.Core.SecurePrefs.GetBool("northbound.narration.v1", true);
            voice = gameObject.AddComponent<AudioSource>();
            voice.playOnAwake = false;
            // Volume is stored as a whole percentage: the default 85 becomes 0.85, and a stored
            // 140 is clamped to 100 and becomes 1.
            speechVolume = Mathf.Clamp(LordaTix.Core.SecurePrefs.GetInt(VolumeKey, 85), 0, 100) / 100f;
            voice.volume = speechVolume;
            // The window mode changes only if a preference was saved earlier; otherwise the
            // current mode is kept.
            if (LordaTix.Core.SecurePrefs.HasKey(FullscreenKey))
                Screen.fullScreenMode = LordaTix.Core.SecurePrefs.GetBool(FullscreenKey, false)
                    ? FullScreenMode.FullScreenWindow
                    : FullScreenMode.Windowed;
            // BuildWorld must run before Render, which fills its containers. The main menu then
            // opens on top of the rendered scene.
            BuildWorld();
            Render();
            OpenMainMenu();
        }

        /// <summary>
        /// Writes progress only during an active journey while smokeTesting is off, then flushes
        /// the preference store.
        /// </summary>
        void Save()
        {
            if (!started || !sessionActive || smokeTesting) return;
            LordaTix.Core.SecurePrefs.SetString(SaveKey, JsonUtility.ToJson(progress.CaptureSave()));
            LordaTix.Core.SecurePrefs.Save();
        }
        /// <summary>
        /// Pause, quit and loss of focus each save, which covers mobile backgrounding and desktop
        /// window switching.
        /// </summary>
        void OnApplicationPause(bool paused) { if (paused) Save(); }
        void OnApplicationQuit() { Save(); }
        void OnApplicationFocus(bool focused) { if (!focused) Save(); }

        void BuildWorld()
        {
            // A screen-space overlay canvas scaled from a 1280×720 reference, weighting width and
            // height equally (match 0.5).
            var canvasObj = new GameObject("Northbound Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvasObj.transform.SetParent(transform, false);
            canvasObj.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler scaler = canvasObj.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1280, 720);
            scaler.matchWidthOrHeight = 0.5f;

            RectTransform bg = VoyageUi.Rect("Background", canvasObj.transform);
            VoyageUi.Fill(bg);
            VoyageUi.Background(bg, VoyageUi.Paper);
            safeRoot = VoyageUi.Rect("Safe Area", canvasObj.transform);
            VoyageUi.Fill(safeRoot);
            safeRoot.gameObject.AddComponent<SafeAreaPanel>();
            // Creates an event system only when the scene has none, so buttons receive clicks and
            // keyboard navigation.
            if (EventSystem.current == null) new GameObject("Northbound Input", typeof(EventSystem), typeof(StandaloneInputModule)).transform.SetParent(transform, false);

            // The 88 matches the height of the header built below.
            world = VoyageUi.Rect("Interactive world", safeRoot);
            VoyageUi.Fill(world, 0, 0, 0, 88);
            landscape = world.gameObject.AddComponent<VoyageLandscape>();
            // A nearly transparent full-size image: alpha 0.001 keeps it invisible but still lets
            // it take raycasts, so taps on open water reach Steer. It is created before hotspots,
            // so markers and crew added later sit above it and take their own taps.
            RectTransform water = VoyageUi.Rect("Tap water to steer", world);
            VoyageUi.Fill(water);
            VoyageUi.Background(water, new Color(1, 1, 1, 0.001f)).raycastTarget = true;
            water.gameObject.AddComponent<AdventureWaterInput>().OnTap = Steer;
            hotspots = VoyageUi.Rect("People and places", world);
            VoyageUi.Fill(hotspots);

            // Close-up layer for cinematic shots. RectMask2D clips the art while FocusIn scales
            // it, and the CanvasGroup fades it without blocking raycasts to the controls beneath.
            focusRoot = VoyageUi.Rect("Cinematic closeup", world);
            VoyageUi.Fill(focusRoot);
            focusRoot.gameObject.AddComponent<RectMask2D>();
            focusGroup = focusRoot.gameObject.AddComponent<CanvasGroup>();
            focusGroup.blocksRaycasts = false;
            focusArt = VoyageUi.Rect("Inside the journey", focusRoot);
            VoyageUi.Fill(focusArt);
            closeup = focusArt.gameObject.AddComponent<VoyageCloseup>();
            focusRoot.gameObject.SetActive(false);
            hud = VoyageUi.Rect("Journey conversation", safeRoot);
            VoyageUi.Fill(hud, 0, 0, 0, 88);

            RectTransform header = VoyageUi.Rect("Journey navigation", safeRoot);
            Box(header, 0, 1, 1, 1, 0, -88, 0, 0);
            VoyageUi.Background(header, VoyageUi.Paper);
            TextMeshProUGUI title = VoyageUi.Label(header, "Wena-Tera".ToUpperInvariant(), 28, VoyageUi.Ink, true, -1);
            Box(title.rectTransform, 0, 0, 0, 1, 22, 0, 205, 0);
            title.alignment = TextAlignmentOptions.MidlineLeft; title.characterSpacing = 2;
            location = VoyageUi.Label(header, "PIKES PEAK → ALASKA", 16, VoyageUi.Muted, false, -1);
            // The label starts 215 from the left, past the title's 22–205 span. It ends 515 from
            // the right, just short of the Menu button's left edge at 498.
            Box(location.rectTransform, 0, 0, 1, 1, 215, 0, -515, 0);
            location.alignment = TextAlignmentOptions.MidlineLeft;
            location.enableAutoSizing = true; location.fontSizeMin = 12; location.fontSizeMax = 16;
            // Each button is placed by its right edge and is 112 wide. Menu spans 498 to 386 from
            // the header's right edge, Words 376 to 264, Route 254 to 142, and Sound 132 to 20,
            // leaving 10-unit gaps.
            menuButton = TopButton(header, "Menu", -386, OpenPauseMenu);
            wordsButton = TopButton(header, "Words", -264, () => OpenWords());
            routeButton = TopButton(header, "Route", -142, () => OpenRoute());
            Button sound = TopButton(header, "Sound on", -20, ToggleSound);
            soundLabel = sound.GetComponentInChildren<TextMeshProUGUI>();
            // overlay and menuRoot are created last so journals draw above the scene and menus
            // draw above journals.
            overlay = VoyageUi.Rect("Journal overlay", safeRoot); VoyageUi.Fill(overlay);
            menuRoot = VoyageUi.Rect("Game menu", safeRoot); VoyageUi.Fill(menuRoot);
        }

        /// <summary>
        /// Anchors a 112×74 button to the vertical middle of the header's right edge, shifted by
        /// right, with a centered 18-point label.
        /// </summary>
        Button TopButton(Transform parent, string text, float right, Action action)
        {
            Button button = VoyageUi.Button(parent, text, action, false, 74);
            Box(button.GetComponent<RectTransform>(), 1, .5f, 1, .5f, right - 112, -37, right, 37);
            TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();
            label.fontSizeMin = label.fontSizeMax = 18;
            label.alignment = TextAlignmentOptions.Center;
            VoyageUi.Fill(label.rectTransform, 4, 4, 4, 4);
            return button;
        }

        /// <summary>
        /// Sets the anchors from (ax, ay) to (bx, by), then the corner offsets: left and bottom go
        /// to offsetMin, right and top go to offsetMax. Box(r, 0,1,1,1, 0,-88,0,0) gives a
        /// full-width strip 88 tall along the top.
        /// </summary>
        static void Box(RectTransform rt, float ax, float ay, float bx, float by, float left, float bottom, float right, float top)
        { rt.anchorMin = new Vector2(ax, ay); rt.anchorMax = new Vector2(bx, by); rt.offsetMin = new Vector2(left, bottom); rt.offsetMax = new Vector2(right, top); }
        /// <summary>
        /// Pins the rect's center at the normalized point at, with a fixed size. Callers pass
        /// normalized scene positions such as the boat position.
        /// </summary>
        static void Center(RectTransform rt, Vector2 at, float width, float height)
        { rt.anchorMin = rt.anchorMax = at; rt.pivot = new Vector2(.5f, .5f); rt.sizeDelta = new Vector2(width, height); rt.anchoredPosition = Vector2.zero; }
        /// <summary>
        /// Each child is deactivated before Destroy because Destroy only takes effect at the end of
        /// the frame. GetComponentsInChildren skips inactive objects by default, so navigation
        /// configured in the same frame sees only the new controls.
        /// </summary>
        static void Clear(Transform root)
        {
            for (int i = root.childCount - 1; i >= 0; i--) { GameObject child = root.GetChild(i).gameObject; child.SetActive(false); Destroy(child); }
        }
        /// <summary>
        /// Flips narration, stores the choice unless smokeTesting is on, and updates the header and
        /// settings labels. Turning sound off bumps viewGeneration so any running PlaySpeech ends.
        /// Turning it on replays the shown moment only when no journal or menu is open, so a toggle
        /// from Settings stays silent. A peek is replayed without narration.
        /// </summary>
        void ToggleSound()
        {
            soundOn = !soundOn;
            if (!smokeTesting) { LordaTix.Core.SecurePrefs.SetBool("northbound.narration.v1", soundOn); LordaTix.Core.SecurePrefs.Save(); }
            soundLabel.text = soundOn ? "Sound on" : "Sound off";
            RefreshSettings();
            if (!soundOn) { viewGeneration++; voice.Stop(); }
            else if (!modalOpen && !menuOpen && shownMoment != null) Speak(shownMoment, !peekOpen);
        }

        /// <summary>
        /// Rebuilds the scene from progress. It resets audio, fades, the bubble and modal state,
        /// destroys every marker, HUD element and journal, then redraws the current stop. Control
        /// then goes to Welcome before a journey starts, to Ending once it is complete, to Dialogue
        /// while a step waits for Continue, and to Objective otherwise. SelectSceneControl then
        /// sets keyboard focus.
        /// </summary>
        void Render()
        {
            // A new view must never inherit audio from the previous one.
            viewGeneration++; voice.Stop(); characterSpeaking = false;
            // Stops any FocusIn still fading in the previous moment.
            cameraGeneration++;
            focusRoot.gameObject.SetActive(false);
            focusArt.localScale = Vector3.one; focusGroup.alpha = 1;
            bubbleRoot = null; bubbleGroup = null; shownMoment = null; hotspots.gameObject.SetActive(true);
            Clear(hotspots); Clear(hud); Clear(overlay); crew.Clear(); modalOpen = peekOpen = false; currentTargetButton = continueButton = null;
            // The journal buttons are disabled during travel or gather animations and before a
            // journey begins.
            wordsButton.interactable = routeButton.interactable = !busy && started; soundLabel.text = soundOn ? "Sound on" : "Sound off";
            int chapter = progress.StopIndex;
            landscape.SetChapter(chapter);
            // The boat is placed only when the chapter changes, so re-rendering within a stop
            // keeps wherever the player steered it. Chapter index 4 starts the boat at x 0.58 and
            // every other chapter at 0.32, both at height 0.46.
            if (shownStop != chapter) { landscape.BoatPosition = new Vector2(chapter == 4 ? .58f : .32f, .46f); shownStop = chapter; }
            location.text = started ? progress.CurrentStop.Location.ToUpperInvariant() : "PIKES PEAK → ALASKA";
            if (!started) { Welcome(); return; }
            // Crew hit areas are added even after completion; AddWorldTargets skips the step
            // marker in that case.
            AddWorldTargets();
            if (progress.Complete) { Ending(); SelectSceneControl(); return; }
            if (progress.AwaitingContinue) Dialogue(progress.CurrentStep, true);
            else Objective();
            SelectSceneControl();
        }

        /// <summary>
        /// Only moves the boat for the title scene; the main menu opened in Awake covers everything
        /// else.
        /// </summary>
        void Welcome()
        {
            landscape.BoatPosition = new Vector2(.62f, .43f);
        }

        /// <summary>
        /// Silences speech the same way Render does, by bumping viewGeneration and stopping the
        /// source.
        /// </summary>
        void StopSpeechForMenu()
        { viewGeneration++; voice.Stop(); characterSpeaking = false; }

        /// <summary>
        /// Replaces any menu page on screen with a shaded, scrollable panel and returns the column
        /// where the caller adds choices. Setting menuPage makes menuOpen true. That flag blocks
        /// Steer, Interact, speech and the journals until ResumeJourney or ReturnToMenu clears it.
        /// </summary>
        RectTransform MenuPanel(string title, string subtitle, MenuPage page)
        {
            StopSpeechForMenu(); menuPage = page; Clear(menuRoot);
            RectTransform shade = VoyageUi.Rect("Menu shade", menuRoot); VoyageUi.Fill(shade);
            // The shade takes raycasts so clicks cannot reach the scene behind the menu.
            VoyageUi.Background(shade, new Color(.035f, .12f, .15f, .6f)).raycastTarget = true;
            RectTransform panel = VoyageUi.Rect("Menu panel", menuRoot);
            Box(panel, .17f, 0, .83f, 1, 0, 30, 0, -30);
            VoyageUi.Background(panel, VoyageUi.Paper, true).raycastTarget = true;
            TextMeshProUGUI heading = VoyageUi.Label(panel, title, 42, VoyageUi.Ink, true, -1);
            Box(heading.rectTransform, 0, 1, 1, 1, 30, -78, -30, -22);
            heading.alignment = TextAlignmentOptions.Center;
            TextMeshProUGUI sub = VoyageUi.Label(panel, subtitle, 18, VoyageUi.Muted, false, -1);
            Box(sub.rectTransform, 0, 1, 1, 1, 30, -124, -30, -82);
            sub.alignment = TextAlignmentOptions.Center;
            RectTransform scroll = VoyageUi.Rect("Menu scroll", panel);
            VoyageUi.Fill(scroll, 30, 48, 30, 132);
            VoyageUi.Background(scroll, new Color(1, 1, 1, .001f)).raycastTarget = true;
            ScrollRect scrollRect = scroll.gameObject.AddComponent<ScrollRect>();
            RectTransform viewport = VoyageUi.Rect("Viewport", scroll);
            VoyageUi.Fill(viewport);
            viewport.gameObject.AddComponent<RectMask2D>();
            // The content column hangs from the top of the viewport and grows to its preferred
            // height, so ScrollRect can scroll once the choices outgrow the panel.
            RectTransform body = VoyageUi.Column("Menu choices", viewport, 12, (int)TextAnchor.UpperRight);
            body.anchorMin = new Vector2(0, 1); body.anchorMax = Vector2.one;
            body.pivot = new Vector2(.5f, 1); body.sizeDelta = Vector2.zero;
            body.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scrollRect.viewport = viewport; scrollRect.content = body;
            scrollRect.horizontal = false;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = 32;
            TextMeshProUGUI hint = VoyageUi.Label(panel, "Tab / arrows to choose · Enter to select · Esc to go back", 16, VoyageUi.Muted, false, -1);
            Box(hint.rectTransform, 0, 0, 1, 0, 24, 12, -24, 38); hint.alignment = TextAlignmentOptions.Center;
            return body;
        }

        Button MenuChoice(Transform body, string label, Action action, bool primary = false)
        {
            Button button = VoyageUi.Button(body, label, action, primary, 62f);
            button.GetComponentInChildren<TextMeshProUGUI>().alignment = TextAlignmentOptions.Center;
            return button;
        }

        /// <summary>
        /// A saved journey gets a Continue button and a status line; otherwise New journey is the
        /// highlighted first choice. startButton gets the initial keyboard focus in both cases. New
        /// journey is disabled while an animation runs.
        /// </summary>
        void OpenMainMenu()
        {
            Clear(overlay); modalOpen = false;
            RectTransform body = MenuPanel("Wena-Tera".ToUpperInvariant(), "A language journey · Pikes Peak to Alaska", MenuPage.Main);
            if (started)
            {
                startButton = MenuChoice(body, "Continue journey", ResumeJourney, true);
                VoyageUi.Label(body, progress.Complete ? "Journey complete · explore any shore again" : "Saved at " + progress.CurrentStop.Location, 18, VoyageUi.Muted, false, 30).alignment = TextAlignmentOptions.Center;
            }
            Button newJourney = MenuChoice(body, "New journey", RequestNewJourney, !started);
            newJourney.interactable = !busy;
            if (!started) startButton = newJourney;
            RectTransform learn = VoyageUi.Row("Discover the game", body, 12);
            MenuChoice(learn, "How to play", () => OpenHelp(MenuPage.Main), false);
            MenuChoice(learn, "Settings", () => OpenSettings(MenuPage.Main), false);
            RectTransform about = VoyageUi.Row("About the game", body, 12);
            MenuChoice(about, "Credits", () => OpenCredits(MenuPage.Main), false);
            MenuChoice(about, "Quit game", QuitGame, false);
            ConfigureNavigation(menuRoot, startButton);
        }

        /// <summary>
        /// Marks the session active so saves can happen, closes the menu, and replays the moment's
        /// speech that MenuPanel stopped, without narration if the moment is a peek.
        /// </summary>
        void ResumeJourney()
        {
            sessionActive = true;
            Clear(menuRoot); menuPage = MenuPage.None;
            SelectSceneControl();
            if (shownMoment != null && !modalOpen) Speak(shownMoment, !peekOpen);
        }

        /// <summary>
        /// Does nothing if a menu is already open. Before any journey exists it shows the main menu
        /// instead.
        /// </summary>
        void OpenPauseMenu()
        {
            if (menuOpen) return;
            if (!started) { OpenMainMenu(); return; }
            Clear(overlay); modalOpen = false;
            RectTransform body = MenuPanel("Journey paused", "Your progress saves automatically", MenuPage.Pause);
            Button resume = MenuChoice(body, "Resume journey", ResumeJourney, true);
            RectTransform info = VoyageUi.Row("Pause choices", body, 12);
            MenuChoice(info, "How to play", () => OpenHelp(MenuPage.Pause), false);
            MenuChoice(info, "Settings", () => OpenSettings(MenuPage.Pause), false);
            MenuChoice(body, "Main menu", OpenMainMenu, false);
            MenuChoice(body, "Save and quit", QuitGame, false);
            ConfigureNavigation(menuRoot, resume);
        }

        /// <summary>
        /// menuPage is cleared first because OpenPauseMenu returns at once while menuOpen is true.
        /// Without that, going back from Help to the pause menu would leave the Help page showing.
        /// </summary>
        void ReturnToMenu(MenuPage page)
        { menuPage = MenuPage.None; if (page == MenuPage.Pause) OpenPauseMenu(); else OpenMainMenu(); }

        /// <summary>
        /// Before a journey exists there is nothing to replace, so it starts at once; otherwise it
        /// asks first. When called from the ending HUD no menu is open, so Cancel leads to the
        /// pause menu.
        /// </summary>
        void RequestNewJourney()
        {
            if (busy) return;
            if (!started) { BeginNewJourney(); return; }
            menuReturnPage = menuPage == MenuPage.None ? MenuPage.Pause : menuPage;
            RectTransform body = MenuPanel("Start a new journey?", "Your current journey will be replaced.", MenuPage.ConfirmNew);
            VoyageUi.Label(body, "You can keep exploring your saved journey by choosing Cancel.", 23, VoyageUi.Ink, false, 70);
            Button cancel = MenuChoice(body, "Cancel", () => ReturnToMenu(menuReturnPage), true);
            MenuChoice(body, "Start new journey", BeginNewJourney, false);
            ConfigureNavigation(menuRoot, cancel);
        }

        /// <summary>
        /// Replaces progress with a fresh AdventureProgress. shownStop -1 makes Render reposition
        /// the boat. Save runs after sessionActive is set, so the new journey overwrites the stored
        /// one.
        /// </summary>
        void BeginNewJourney()
        {
            progress = new AdventureProgress(null); started = true; sessionActive = true; busy = false; shownStop = -1;
            Clear(menuRoot); menuPage = MenuPage.None; Save(); Render();
        }

        void OpenHelp(MenuPage returnPage)
        {
            menuReturnPage = returnPage;
            RectTransform body = MenuPanel("How to play", "Explore, listen, and discover Wena-Tera", MenuPage.Help);
            VoyageUi.Label(body, "<b>1. Follow the glow.</b> Click the marked object to pack, gather, look, or set sail.\n\n<b>2. Listen to the moment.</b> Characters speak Wena-Tera; the narrator tells the journey aloud. Choose Listen to hear it again, or Meaning for the translation and colored gloss.\n\n<b>3. Keep exploring.</b> Continue moves the journey forward. Words opens your pocket guide; Route lets you revisit places you have reached. Click open water to guide the boat.\n\nProgress saves on this device. Press Esc for the menu. There are no scores or timers.", 22, VoyageUi.Ink);
            Button back = MenuChoice(body, "Back", () => ReturnToMenu(returnPage), true);
            ConfigureNavigation(menuRoot, back);
        }

        void OpenCredits(MenuPage returnPage)
        {
            menuReturnPage = returnPage;
            RectTransform body = MenuPanel("Made for our language class", "Wena-Tera · Constructed Languages Project", MenuPage.Credits);
            VoyageUi.Label(body, "<b>Kit · Noor · Emil</b>\nLanguage and journey\n\nGame by Kit\n\nVoices generated with PagiSona stock synthetic voices.\nFable · Puck · Lewis\n\nA fictional journey inspired by our class language project.", 23, VoyageUi.Ink);
            Button back = MenuChoice(body, "Back", () => ReturnToMenu(returnPage), true);
            ConfigureNavigation(menuRoot, back);
        }

        void OpenSettings(MenuPage returnPage)
        {
            menuReturnPage = returnPage;
            RectTransform body = MenuPanel("Settings", "Make yourself comfortable", MenuPage.Settings);
            settingsSound = MenuChoice(body, "Sound", ToggleSound).GetComponentInChildren<TextMeshProUGUI>();
            RectTransform volume = VoyageUi.Row("Speech volume", body, 12);
            MenuChoice(volume, "−", () => ChangeVolume(-.1f));
            settingsVolume = VoyageUi.Label(volume, "", 23, VoyageUi.Ink, false, 62);
            settingsVolume.alignment = TextAlignmentOptions.Center;
            MenuChoice(volume, "+", () => ChangeVolume(.1f));
            settingsFullscreen = MenuChoice(body, "Fullscreen", ToggleFullscreen).GetComponentInChildren<TextMeshProUGUI>();
            VoyageUi.Label(body, "Volume controls both character voices and narration.\nSettings are saved on this device.", 19, VoyageUi.Muted);
            Button back = MenuChoice(body, "Back", () => ReturnToMenu(returnPage), true);
            RefreshSettings();
            ConfigureNavigation(menuRoot, back);
        }

        void ChangeVolume(float amount)
        {
            // Steps in tenths, snaps to the nearest tenth, and keeps the result within 0–1. For
            // example, 0.6 plus 0.1 gives 0.7 and is stored as 70, while 1.0 plus 0.1 rounds to
            // 1.1 and is clamped to 1.
            speechVolume = Mathf.Clamp01(Mathf.Round((speechVolume + amount) * 10) / 10);
            voice.volume = speechVolume;
            if (!smokeTesting)
            {
                LordaTix.Core.SecurePrefs.SetInt(VolumeKey, Mathf.RoundToInt(speechVolume * 100));
                LordaTix.Core.SecurePrefs.Save();
            }
            RefreshSettings();
        }

        void RefreshSettings()
        {
            // Each label is checked because it is null until the settings page has been built, and
            // Unity treats destroyed labels as null. ToggleSound also calls this from the header.
            if (settingsSound != null) settingsSound.text = soundOn ? "Sound: On" : "Sound: Off";
            if (settingsVolume != null) settingsVolume.text = "Voice volume  " + Mathf.RoundToInt(speechVolume * 100) + "%";
            if (settingsFullscreen != null) settingsFullscreen.text = Screen.fullScreen ? "Use a window" : "Use fullscreen";
        }

        void ToggleFullscreen()
        {
            bool fullscreen = !Screen.fullScreen;
            Screen.fullScreenMode = fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            if (!smokeTesting)
            {
                LordaTix.Core.SecurePrefs.SetBool(FullscreenKey, fullscreen);
                LordaTix.Core.SecurePrefs.Save();
            }
            // Screen.fullScreen is read one frame later, after the mode change has been requested.
            StartCoroutine(RefreshDisplaySetting());
        }

        System.Collections.IEnumerator RefreshDisplaySetting()
        {
            yield return null;
            RefreshSettings();
        }

        void QuitGame()
        {
            // quitting ignores a second request while the application shuts down. Progress is
            // saved here directly, without relying on OnApplicationQuit.
            if (quitting) return;
            quitting = true;
            Save();
            Application.Quit();
        }

        /// <summary>
        /// Escape goes back one level. From the main menu it resumes only a started journey; from
        /// the pause menu it resumes. From a sub-page it returns to the page that opened it, from a
        /// journal it closes the journal, and from the scene it opens the pause menu.
        /// </summary>
        void HandleBack()
        {
            if (menuPage == MenuPage.Main) { if (started) ResumeJourney(); return; }
            if (menuPage == MenuPage.Pause) { ResumeJourney(); return; }
            if (menuOpen) { ReturnToMenu(menuReturnPage); return; }
            if (modalOpen) { CloseJournal(); return; }
            OpenPauseMenu();
        }

        void CloseJournal()
        {
            // Also stops a replay started from the journal's Hear button, then gives focus back to
            // the scene.
            viewGeneration++; voice.Stop(); Clear(overlay); modalOpen = false;
            SelectSceneControl();
        }

        /// <summary>
        /// Focus goes to Continue first, then to the glowing current target, then to Menu. It is
        /// skipped while a menu or journal owns focus.
        /// </summary>
        void SelectSceneControl()
        {
            if (menuOpen || modalOpen) return;
            ConfigureNavigation(safeRoot, continueButton != null ? continueButton
                : currentTargetButton != null ? currentTargetButton : menuButton);
        }

        /// <summary>
        /// Links every active, interactable control under scope into one explicit loop in hierarchy
        /// order. Up and left go to the previous control, down and right to the next, wrapping at
        /// the ends. With three controls, the first one's Up goes to (0 − 1 + 3) % 3 = 2. Each
        /// control also gets the same selected color, and preferred, or else the first control, is
        /// selected.
        /// </summary>
        void ConfigureNavigation(Transform scope, Selectable preferred = null)
        {
            List<Selectable> selectables = new List<Selectable>();
            foreach (Selectable selectable in scope.GetComponentsInChildren<Selectable>())
                if (selectable.IsActive() && selectable.IsInteractable()) selectables.Add(selectable);
            for (int i = 0; i < selectables.Count; i++)
            {
                Navigation nav = new Navigation { mode = Navigation.Mode.Explicit };
                nav.selectOnUp = nav.selectOnLeft = selectables[(i - 1 + selectables.Count) % selectables.Count];
                nav.selectOnDown = nav.selectOnRight = selectables[(i + 1) % selectables.Count];
                selectables[i].navigation = nav;
                ColorBlock colors = selectables[i].colors;
                colors.selectedColor = new Color(.62f, .82f, .78f, 1);
                selectables[i].colors = colors;
            }
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(preferred != null ? preferred.gameObject
                    : selectables.Count > 0 ? selectables[0].gameObject : null);
        }

        /// <summary>
        /// Tab cycles through whichever layer owns input: the menu first, then the journal, then
        /// the scene. When nothing in scope is selected, FindIndex returns −1. Tab then lands on
        /// index 0, and Shift+Tab lands on Count − 2 (index 2 with four controls).
        /// </summary>
        void MoveKeyboardFocus(bool backwards)
        {
            RectTransform scope = menuOpen ? menuRoot : modalOpen ? overlay : safeRoot;
            List<Selectable> controls = new List<Selectable>();
            foreach (Selectable selectable in scope.GetComponentsInChildren<Selectable>())
                if (selectable.IsActive() && selectable.IsInteractable()) controls.Add(selectable);
            if (controls.Count == 0) return;
            GameObject current = EventSystem.current.currentSelectedGameObject;
            int index = controls.FindIndex(x => x.gameObject == current);
            index = (index + (backwards ? controls.Count - 1 : 1)) % controls.Count;
            EventSystem.current.SetSelectedGameObject(controls[index].gameObject);
        }

        /// <summary>
        /// Scrolls a vertical ScrollRect so the selected control lies inside its viewport.
        /// ForceUpdateCanvases makes the layout current before the corners are read.
        /// </summary>
        void RevealKeyboardSelection()
        {
            if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null) return;
            RectTransform selected = EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>();
            ScrollRect scroll = selected != null ? selected.GetComponentInParent<ScrollRect>() : null;
            if (scroll == null || !scroll.vertical || scroll.content == null || scroll.viewport == null) return;
            Canvas.ForceUpdateCanvases();
            Vector3[] corners = new Vector3[4];
            selected.GetWorldCorners(corners);
            // GetWorldCorners fills bottom-left first and top-left second, so these give the
            // control's bottom and top in viewport space.
            float bottom = scroll.viewport.InverseTransformPoint(corners[0]).y;
            float top = scroll.viewport.InverseTransformPoint(corners[1]).y;
            var viewportRect = scroll.viewport.rect;
            // If the control's bottom is 40 below the viewport's bottom, delta is +40 and the
            // content moves up 40; a control above the top gives a negative delta. The new
            // position is clamped between 0 and the amount by which the content is taller than the
            // viewport.
            float delta = bottom < viewportRect.yMin ? viewportRect.yMin - bottom
                : top > viewportRect.yMax ? viewportRect.yMax - top : 0;
            if (Mathf.Abs(delta) > .1f)
            {
                scroll.StopMovement();
                var position = scroll.content.anchoredPosition;
                position.y += delta;
                position.y = Mathf.Clamp(position.y, 0, Mathf.Max(0, scroll.content.rect.height - viewportRect.height));
                scroll.content.anchoredPosition = position;
            }
        }

        /// <summary>
        /// Builds the bottom panel showing the current step's prompt. While an animation runs it
        /// shows a progress phrase instead, chosen by whether the step gathers, and the hint stays
        /// blank.
        /// </summary>
        void Objective()
        {
            AdventureStep step = progress.CurrentStep;
            string objective = busy ? step.Action == AdventureAction.Gather ? "Bringing it aboard…" : "Following the water…" : step.Prompt;
            RectTransform panel = VoyageUi.Rect("Next small action", hud);
            Box(panel, 0, 0, 1, 0, 24, 22, -24, 94);
            VoyageUi.Background(panel, new Color(.96f, .95f, .90f, .95f), true);
            TextMeshProUGUI label = VoyageUi.Label(panel, objective, 27, VoyageUi.Ink, true, -1);
            VoyageUi.Fill(label.rectTransform, 22, 12, 240, 10); label.alignment = TextAlignmentOptions.MidlineLeft;
            label.enableAutoSizing = true; label.fontSizeMin = 21; label.fontSizeMax = 27;
            TextMeshProUGUI hint = VoyageUi.Label(panel, busy ? "" : "Tap the glowing spot", 17, VoyageUi.Muted, false, -1);
            Box(hint.rectTransform, 1, 0, 1, 1, -230, 10, -20, -10); hint.alignment = TextAlignmentOptions.MidlineRight;
        }

        /// <summary>
        /// The three crew hit areas are always added first. Then a single marker is placed for the
        /// current step's target at a fixed scene position, labelled from the step's action.
        /// Targets without their own case use the default position and read Land for a landing step
        /// and Look otherwise.
        /// </summary>
        void AddWorldTargets()
        {
            AddCrew(AdventureTarget.T, -.076f);
            AddCrew(AdventureTarget.Alex, .076f);
            AddCrew(AdventureTarget.Alfredo, 0);
            if (progress.Complete) return;
            AdventureStep step = progress.CurrentStep;
            Vector2 pos; string label;
            switch (step.Target)
            {
                case AdventureTarget.Food: pos = new Vector2(.16f, .43f); label = "Supplies"; break;
                case AdventureTarget.Water: pos = new Vector2(.78f, .43f); label = "Water"; break;
                case AdventureTarget.Fruit: pos = new Vector2(.82f, .56f); label = "Harvest"; break;
                case AdventureTarget.Camp: pos = new Vector2(.75f, .40f); label = "Shore"; break;
                case AdventureTarget.Boat: pos = new Vector2(.82f, .41f); label = step.Action == AdventureAction.Sail ? "Set sail" : "Look"; break;
                default: pos = new Vector2(.82f, .42f); label = step.Action == AdventureAction.Land ? "Land" : "Look"; break;
            }
            Marker(step.Target, pos, label);
            // Moving the current button last draws it above any crew hit areas that overlap it.
            if (currentTargetButton != null) currentTargetButton.transform.SetAsLastSibling();
        }

        /// <summary>
        /// A target is current only while a step waits for an interaction: never after completion,
        /// and never while a dialogue waits for Continue.
        /// </summary>
        bool IsCurrent(AdventureTarget target)
        { return !progress.Complete && !progress.AwaitingContinue && progress.CurrentStep.Target == target; }

        /// <summary>
        /// Adds an invisible 90×90 button 0.08 above the boat at horizontal offset dx. Update
        /// repeats the same offsets to keep it on the moving boat, so the two places must stay in
        /// step.
        /// </summary>
        void AddCrew(AdventureTarget target, float dx)
        {
            var crewObject = VoyageUi.Rect("Crew interaction " + target, hotspots);
            Center(crewObject, landscape.BoatPosition + new Vector2(dx, .08f), 90, 90);
            var image = VoyageUi.Background(crewObject, new Color(1, 1, 1, .001f));
            image.raycastTarget = true;
            Button button = crewObject.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(() => Interact(target));
            crew[target] = crewObject;
            button.interactable = !busy && !progress.AwaitingContinue;
            if (IsCurrent(target)) currentTargetButton = button;
        }

        /// <summary>
        /// The visible marker sits 0.075 above its anchor point. Like the crew buttons, it is
        /// disabled while busy or while a dialogue waits.
        /// </summary>
        void Marker(AdventureTarget target, Vector2 at, string label)
        {
            Button b = VoyageUi.Button(hotspots, "•  " + label, () => Interact(target), true, 78);
            b.name = "World " + target;
            Center(b.GetComponent<RectTransform>(), at + new Vector2(0, .075f), 160, 78);
            TextMeshProUGUI text = b.GetComponentInChildren<TextMeshProUGUI>();
            text.alignment = TextAlignmentOptions.Center;
            text.fontSizeMin = text.fontSizeMax = 22;
            VoyageUi.Fill(text.rectTransform, 8, 6, 8, 6);
            b.interactable = !busy && !progress.AwaitingContinue;
            if (IsCurrent(target)) currentTargetButton = b;
        }

        void Update()
        {
            if (landscape == null) return;
            if (Input.GetKeyDown(KeyCode.Escape)) HandleBack();
            if (Input.GetKeyDown(KeyCode.Tab))
                MoveKeyboardFocus(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
            // Revealing waits one frame so the selection has moved to its new control before it is
            // scrolled into view.
            if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.UpArrow) ||
                Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
                StartCoroutine(RevealAfterInput());
            // PageUp and PageDown jump half the scroll range in the open menu or journal; the
            // scene itself has nothing to scroll.
            if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.PageDown))
            {
                RectTransform surface = menuOpen ? menuRoot : modalOpen ? overlay : null;
                ScrollRect scroll = surface != null ? surface.GetComponentInChildren<ScrollRect>() : null;
                if (scroll != null)
                    scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition +
                        (Input.GetKeyDown(KeyCode.PageUp) ? .5f : -.5f));
            }
            foreach (var pair in crew)
            {
                // Track the actual moving vessel rather than a fixed shore position.
                float offset = pair.Key == AdventureTarget.T ? -.076f : pair.Key == AdventureTarget.Alex ? .076f : 0;
                pair.Value.anchorMin = pair.Value.anchorMax = landscape.BoatPosition + new Vector2(offset, .08f);
            }
            // Pulses the current target between 0.965 and 1.035 scale at 3 radians per second
            // while it can be used.
            if (currentTargetButton != null && !busy && !modalOpen && !menuOpen)
                currentTargetButton.transform.localScale = Vector3.one *
                    (1 + .035f * Mathf.Sin(Time.unscaledTime * 3));
            // The bubble is placed again every frame because the boat or close-up anchor it points
            // to can move. It pulses only while the character clip plays.
            if (bubbleRoot != null && shownMoment != null)
            {
                PlaceBubble(shownMoment);
                bubbleRoot.localScale = Vector3.one *
                    (characterSpeaking && voice.isPlaying ? 1 + .009f * Mathf.Sin(Time.unscaledTime * 8) : 1);
            }
        }

        IEnumerator RevealAfterInput()
        { yield return null; RevealKeyboardSelection(); }

        /// <summary>
        /// Converts the tap to normalized world coordinates and sails there only when nothing else
        /// is in progress. Taps below 0.30 or above 0.58 of the height are ignored. Other taps are
        /// clamped to the water lane, x 0.18–0.70 and y 0.4–0.5, so a tap at (0.9, 0.45) sails to
        /// (0.70, 0.45).
        /// </summary>
        void Steer(Vector2 screenPoint)
        {
            if (!started || busy || modalOpen || menuOpen || peekOpen || progress.AwaitingContinue || focusRoot.gameObject.activeSelf) return;
            Vector2 local; if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(world, screenPoint, null, out local)) return;
            Rect r = world.rect; Vector2 target = new Vector2((local.x - r.xMin) / r.width, (local.y - r.yMin) / r.height);
            if (target.y < .30f || target.y > .58f) return;
            landscape.SailTo(new Vector2(Mathf.Clamp(target.x, .18f, .70f), Mathf.Clamp(target.y, .4f, .5f)), 1.6f);
        }

        /// <summary>
        /// Sail and Land steps animate through Travel, Gather steps through Gather, and any other
        /// action finishes at once. Tapping anything other than the current target opens a
        /// discovery dialogue instead.
        /// </summary>
        void Interact(AdventureTarget target)
        {
            if (busy || modalOpen || menuOpen || peekOpen || progress.AwaitingContinue || !started) return;
            if (IsCurrent(target))
            {
                AdventureStep step = progress.CurrentStep;
                if (step.Action == AdventureAction.Sail || step.Action == AdventureAction.Land) StartCoroutine(Travel(target));
                else if (step.Action == AdventureAction.Gather) StartCoroutine(Gather(target));
                else FinishInteraction(target);
            }
            else ShowDiscovery(target);
        }

        /// <summary>
        /// Render runs with busy set, so markers are disabled and the objective shows its travel
        /// phrase. The wait ends when sailing stops or after 3.3 seconds of real time. The routine
        /// then holds while a menu is open, so the dialogue does not start underneath it.
        /// </summary>
        IEnumerator Travel(AdventureTarget target)
        {
            busy = true; Render();
            landscape.SailTo(new Vector2(.66f, .44f), 2.6f);
            float limit = Time.unscaledTime + 3.3f;
            while (landscape.IsSailing && Time.unscaledTime < limit) yield return null;
            while (menuOpen) yield return null;
            busy = false; FinishInteraction(target);
        }

        /// <summary>
        /// A token flies from the target's position to the boat over 1.25 seconds on a sine arc
        /// that lifts it by up to 0.15 at the midpoint. Time does not advance while a menu is open.
        /// The token lives under hotspots, so the Render in FinishInteraction destroys it.
        /// </summary>
        IEnumerator Gather(AdventureTarget target)
        {
            busy = true; Render();
            Vector2 source = target == AdventureTarget.Food ? new Vector2(.16f, .43f) : target == AdventureTarget.Fruit ? new Vector2(.82f, .56f) : new Vector2(.78f, .43f);
            RectTransform pickup = VoyageUi.Rect("Supplies aboard", hotspots);
            Center(pickup, source, 154, 60);
            VoyageUi.Background(pickup, VoyageUi.Paper, true);
            TextMeshProUGUI text = VoyageUi.Label(pickup, "•", 27, VoyageUi.Teal, false, -1);
            VoyageUi.Fill(text.rectTransform, 0, 0, 0, 0); text.alignment = TextAlignmentOptions.Center;
            float elapsed = 0;
            while (elapsed < 1.25f)
            {
                if (menuOpen) { yield return null; continue; }
                elapsed += Time.unscaledDeltaTime; float u = Mathf.Clamp01(elapsed / 1.25f);
                Vector2 position = Vector2.Lerp(source, landscape.BoatPosition, Mathf.SmoothStep(0, 1, u));
                position.y += .15f * Mathf.Sin(u * Mathf.PI);
                pickup.anchorMin = pickup.anchorMax = position;
                yield return null;
            }
            busy = false; FinishInteraction(target);
        }

        /// <summary>
        /// If progress rejects the interaction the scene is only redrawn. Otherwise the advanced
        /// progress is saved and redrawn, and the new current step is spoken with narration.
        /// </summary>
        void FinishInteraction(AdventureTarget target)
        {
            if (!progress.TryInteract(target)) { Render(); return; }
            Save(); Render(); Speak(progress.CurrentStep);
        }

        /// <summary>
        /// Shows one moment: it hides the markers, may open a close-up, and builds the IPA thought
        /// bubble with Listen, Meaning and Continue controls. advance is true for the story's
        /// pending step, where Continue advances and saves. A peek passes false, so the button
        /// reads Back and only redraws the current state.
        /// </summary>
        void Dialogue(AdventureStep step, bool advance)
        {
            shownMoment = step;
            hotspots.gameObject.SetActive(false);
            bool cinematic = step.Shot != AdventureShot.Wide;
            focusRoot.gameObject.SetActive(cinematic);
            if (cinematic)
            {
                // Any non-wide shot other than Food, Water or Shore uses the lookout close-up.
                closeup.Shot = step.Shot == AdventureShot.Food ? VoyageShot.Food
                    : step.Shot == AdventureShot.Water ? VoyageShot.Water
                    : step.Shot == AdventureShot.Shore ? VoyageShot.Shore : VoyageShot.Lookout;
                closeup.Speaker = step.Speaker;
                closeup.Chapter = progress.StopIndex;
                // Two specific step ids turn on extra close-up details.
                closeup.SpoiledFood = step.Id == "camp-talk";
                closeup.TurtleVisible = step.Id == "read-channel";
            }
            bubbleRoot = VoyageUi.Rect("Wena-Tera thought bubble", hud);
            bubbleGraphic = bubbleRoot.gameObject.AddComponent<VoyageBubbleGraphic>();
            bubbleGraphic.ThoughtTail = true;
            bubbleGraphic.raycastTarget = true;
            bubbleGroup = bubbleRoot.gameObject.AddComponent<CanvasGroup>();
            Button seeWords = bubbleRoot.gameObject.AddComponent<Button>();
            seeWords.targetGraphic = bubbleGraphic;
            seeWords.onClick.AddListener(() => OpenSentence(step.Sentence, "Wena-Tera"));
            bubbleRoot.name = "See words";
            // The bubble shows the IPA without its surrounding slashes, placed within the
            // graphic's body bounds so the tail area stays clear.
            TextMeshProUGUI text = VoyageUi.Label(bubbleRoot, step.Sentence.Ipa.Trim('/'), 42, VoyageUi.Ink);
            Rect bodyBounds = bubbleGraphic.BodyBoundsNormalized;
            Box(text.rectTransform, bodyBounds.xMin, bodyBounds.yMin, bodyBounds.xMax, bodyBounds.yMax, 12, 5, -12, -5);
            text.alignment = TextAlignmentOptions.Center;
            text.enableAutoSizing = true; text.fontSizeMin = 30; text.fontSizeMax = 42;
            text.lineSpacing = 1f;
            PlaceBubble(step);
            RectTransform controls = VoyageUi.Row("Moment controls", hud, 12);
            Box(controls, 1, 0, 1, 0, -580, 24, -24, 102);
            Button listen = VoyageUi.Button(controls, "Listen", () => Speak(step, advance), false, 78);
            Button open = VoyageUi.Button(controls, "Meaning", () => OpenSentence(step.Sentence, "Wena-Tera"), false, 78);
            continueButton = VoyageUi.Button(controls, advance ? "Continue →" : "Back", () =>
                {
                    if (advance) { progress.Continue(); Save(); }
                    Render();
                }, true, 78);
            foreach (Button b in new[] { listen, open, continueButton })
            {
                TextMeshProUGUI t = b.GetComponentInChildren<TextMeshProUGUI>();
                t.fontSizeMin = t.fontSizeMax = 21; t.alignment = TextAlignmentOptions.Center;
                VoyageUi.Fill(t.rectTransform, 5, 5, 5, 5);
            }
            StartCoroutine(FocusIn(cameraGeneration, cinematic));
        }

        /// <summary>
        /// Places the bubble beside the speaker's head and points its tail there. In a 1000×600
        /// world, bw is 640 and bh is 225. For a wide shot focused at (0.5, 0.54), centerX = 500 +
        /// 256 = 756, clamped to 668, and centerY = 324 + 99 + 18 = 441. The tail tip x is (500 −
        /// 668 + 320) / 640 ≈ 0.24, and tip y ≈ 0.04, kept within 0.02–0.18.
        /// </summary>
        void PlaceBubble(AdventureStep step)
        {
            // Returns until layout has given the world a size, which keeps the divisions below
            // from dividing by zero.
            float w = world.rect.width, h = world.rect.height; if (w < 1 || h < 1) return;
            Vector2 focus = step.Shot == AdventureShot.Wide
                ? landscape.BoatPosition + new Vector2(step.Speaker == "T" ? -.06f : step.Speaker == "Alex" ? .056f : -.019f, .096f)
                : closeup.SpeakerHeadAnchor;
            float bw = Mathf.Min(720, w * .64f), bh = Mathf.Min(225, h * .4f);
            float centerX = Mathf.Clamp(focus.x * w + bw * (step.Shot == AdventureShot.Wide ? .4f : .59f), bw / 2 + 12, w - bw / 2 - 12);
            float centerY = Mathf.Min(focus.y * h + bh * .44f + 18, h - bh / 2 - 8);
            Center(bubbleRoot, new Vector2(centerX / w, centerY / h), bw, bh);
            bubbleGraphic.TailTip = new Vector2(Mathf.Clamp01((focus.x * w - centerX + bw / 2) / bw),
                Mathf.Clamp((focus.y * h + 14 - centerY + bh / 2) / bh, .02f, .18f));
        }
        /// <summary>
        /// Fades the close-up in from 0.94 scale over 0.45 seconds of real time. The bubble's alpha
        /// is 2n − 0.5, clamped, so it appears once the ease passes a quarter and is opaque by
        /// three quarters. If a Render or discovery bumps cameraGeneration meanwhile, the loop
        /// stops without the final snap to full values.
        /// </summary>
        IEnumerator FocusIn(int generation, bool focused)
        {
            const float duration = .45f;
            float elapsed = 0;
            CanvasGroup bubble = bubbleGroup;
            if (bubble != null) bubble.alpha = 0;
            if (focused) { focusGroup.alpha = 0; focusArt.localScale = Vector3.one * .94f; }
            while (elapsed < duration && generation == cameraGeneration)
            {
                elapsed += Time.unscaledDeltaTime;
                float n = Mathf.SmoothStep(0, 1, Mathf.Clamp01(elapsed / duration));
                if (focused) { focusGroup.alpha = n; focusArt.localScale = Vector3.one * Mathf.Lerp(.94f, 1, n); }
                if (bubble != null) bubble.alpha = Mathf.Clamp01(n * 2 - .5f);
                yield return null;
            }
            if (generation != cameraGeneration) yield break;
            if (bubble != null) bubble.alpha = 1;
            focusGroup.alpha = 1; focusArt.localScale = Vector3.one;
        }

        /// <summary>
        /// Finds a line spoken by the tapped crew member by matching the step's Speaker against the
        /// enum name. The first match anywhere is kept unless the current stop has matches, in
        /// which case the last of those wins. If nothing matches, the current step is used.
        /// </summary>
        void ShowDiscovery(AdventureTarget target)
        {
            AdventureStep found = null;
            foreach (AdventureStop stop in AdventureContent.Stops)
                foreach (AdventureStep step in stop.Steps)
                    if (step.Speaker == target.ToString()) { if (found == null || stop == progress.CurrentStop) found = step; }
            if (found == null) found = progress.CurrentStep;
            cameraGeneration++; viewGeneration++; voice.Stop(); Clear(hud); Clear(overlay);
            // peekOpen stays set until the next Render and blocks steering and interaction while
            // the peek is shown.
            peekOpen = true;
            Dialogue(found, false);
            Speak(found, false);
            SelectSceneControl();
        }

        /// <summary>
        /// Always cancels earlier speech by bumping viewGeneration, then starts playback only when
        /// sound is on and no menu is open. The step is recorded even when nothing plays, so the
        /// meaning journal can offer a replay.
        /// </summary>
        void Speak(AdventureStep step, bool narrator = true)
        {
            lastSpokenStep = step;
            viewGeneration++; voice.Stop(); characterSpeaking = false;
            if (!soundOn || menuOpen) return;
            StartCoroutine(PlaySpeech(step, narrator, viewGeneration));
        }

        /// <summary>
        /// Waits for the splash sequence to complete, pauses 0.45 seconds, then plays the character
        /// clip. If narrator is set, it follows with a 0.30-second gap and the narrator clip. Clips
        /// are loaded by step id, so step camp-talk loads
        /// Northbound/AdventureVoices/camp-talk-character. A clip that fails to load is skipped,
        /// and every wait checks generation, sound and menus again.
        /// </summary>
        IEnumerator PlaySpeech(AdventureStep step, bool narrator, int generation)
        {
            yield return EvriVel.Branding.EvriVelOfficialSplash.WaitForCompletion();
            yield return new WaitForSecondsRealtime(.45f);
            if (generation != viewGeneration || !soundOn || menuOpen) yield break;
            AudioClip character = Resources.Load<AudioClip>("Northbound/AdventureVoices/" + step.Id + "-character");
            if (character != null)
            {
                characterSpeaking = true;
                voice.clip = character; voice.Play();
                while (voice.isPlaying && generation == viewGeneration) yield return null;
            }
            if (generation != viewGeneration || !soundOn || menuOpen) yield break;
            if (narrator)
            {
                yield return new WaitForSecondsRealtime(.30f);
                if (generation != viewGeneration || !soundOn || menuOpen) yield break;
                AudioClip narration = Resources.Load<AudioClip>("Northbound/AdventureVoices/" + step.Id + "-narrator");
                if (narration != null)
                {
                    characterSpeaking = false;
                    voice.clip = narration; voice.Play();
                    while (voice.isPlaying && generation == viewGeneration) yield return null;
                }
            }
        }

        /// <summary>
        /// Replaces the step controls after completion with a title and three choices.
        /// </summary>
        void Ending()
        {
            TextMeshProUGUI end = VoyageUi.Label(hud, "Journey complete · Alaska", 42, VoyageUi.Paper, true, -1);
            Box(end.rectTransform, 0, 0, 1, 0, 28, 118, -28, 178);
            RectTransform choices = VoyageUi.Row("Completed journey choices", hud, 12);
            Box(choices, .18f, 0, 1, 0, 0, 24, -24, 102);
            VoyageUi.Button(choices, "Explore our words", OpenWords, true, 78);
            VoyageUi.Button(choices, "Revisit a shore", OpenRoute, false, 78);
            VoyageUi.Button(choices, "New journey", RequestNewJourney, false, 78);
        }

        /// <summary>
        /// Opens a modal journal: it sets modalOpen, stops speech, and returns a scrollable column
        /// for the caller's entries. FocusJournal sets keyboard focus a frame later, after the
        /// caller has added its own buttons, so route and replay buttons join the navigation loop.
        /// </summary>
        RectTransform Journal(string title)
        {
            modalOpen = true; viewGeneration++; voice.Stop(); Clear(overlay);
            RectTransform scrim = VoyageUi.Rect("Journal shade", overlay); VoyageUi.Fill(scrim);
            VoyageUi.Background(scrim, new Color(.05f, .16f, .18f, .5f)).raycastTarget = true;
            RectTransform panel = VoyageUi.Rect("Field journal", overlay); Box(panel, .12f, 0, .88f, 1, 0, 24, 0, -24);
            VoyageUi.Background(panel, VoyageUi.Paper, true).raycastTarget = true;
            TextMeshProUGUI t = VoyageUi.Label(panel, title, 34, VoyageUi.Ink, true, -1); Box(t.rectTransform, 0, 1, 1, 1, 26, -72, -130, -20);
            Button close = VoyageUi.Button(panel, "Close", CloseJournal, false, 48); Box(close.GetComponent<RectTransform>(), 1, 1, 1, 1, -118, -80, -22, -6);
            RectTransform scrollObject = VoyageUi.Rect("Scrollable journal", panel);
            VoyageUi.Fill(scrollObject, 24, 22, 24, 88);
            VoyageUi.Background(scrollObject, new Color(1, 1, 1, .001f)).raycastTarget = true;
            ScrollRect scroll = scrollObject.gameObject.AddComponent<ScrollRect>();
            RectTransform viewport = VoyageUi.Rect("Viewport", scrollObject); VoyageUi.Fill(viewport);
            viewport.gameObject.AddComponent<RectMask2D>();
            RectTransform body = VoyageUi.Column("Journal entries", viewport, 12, (int)TextAnchor.LowerRight);
            body.anchorMin = new Vector2(0, 1); body.anchorMax = Vector2.one; body.pivot = new Vector2(.5f, 1); body.sizeDelta = Vector2.zero;
            body.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll.viewport = viewport; scroll.content = body;
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 32;
            StartCoroutine(FocusJournal(close));
            return body;
        }

        IEnumerator FocusJournal(Button close)
        {
            yield return null;
            // Skipped if the journal was closed within that frame.
            if (modalOpen) ConfigureNavigation(overlay, close);
        }

        void OpenSentence(VoyageSentence sentence, string speaker)
        {
            RectTransform body = Journal("Wena-Tera · Meaning");
            SentenceCard(body, sentence);
            VoyageUi.Label(body, "Match each colored piece with its meaning below. Tap Close to return to your boat.", 19, VoyageUi.Muted);
            // A reference comparison: the replay button appears only when this card shows the same
            // sentence object that was last passed through Speak.
            if (lastSpokenStep != null && lastSpokenStep.Sentence == sentence)
                VoyageUi.Button(body, "Hear " + lastSpokenStep.Speaker, () => Speak(lastSpokenStep, false), false, 74);
        }

        /// <summary>
        /// Each part becomes a column holding its text and gloss in its role's color, laid side by
        /// side in written order and followed by a color legend.
        /// </summary>
        void SentenceCard(Transform parent, VoyageSentence sentence)
        {
            VoyageUi.Label(parent, sentence.Ipa, 34, VoyageUi.Teal);
            VoyageUi.Label(parent, sentence.Translation, 23, VoyageUi.Ink);
            VoyageUi.Rule(parent);
            RectTransform parts = VoyageUi.Row("Matching language and gloss", parent, 10);
            foreach (var p in sentence.Parts)
            {
                RectTransform piece = VoyageUi.Column("Morpheme " + p.Text, parts, 7);
                Color color = VoyageUi.RoleColor(p.Role);
                TextMeshProUGUI sound = VoyageUi.Label(piece, p.Text, 29, color);
                sound.enableAutoSizing = true; sound.fontSizeMin = 18; sound.fontSizeMax = 29;
                TextMeshProUGUI meaning = VoyageUi.Label(piece, p.Gloss, 21, color);
                meaning.enableAutoSizing = true; meaning.fontSizeMin = 14; meaning.fontSizeMax = 21;
            }
            VoyageUi.Rule(parent);
            VoyageUi.Label(parent, "<color=#145EAA>Object</color>  ·  <color=#7148A0>Subject</color>  ·  <color=#B53D2C>Verb</color>  ·  <color=#237047>Affix</color>", 18);
        }

        void OpenWords()
        {
            if (busy || menuOpen) return;
            RectTransform body = Journal("Words for the way");
            VoyageUi.Label(body, "Your pocket guide. Scroll to explore the words, then return to the journey.", 20, VoyageUi.Muted);
            // Copies into a new list, so appending the extra vocabulary leaves the static array
            // unchanged.
            var vocab = new List<VocabularyEntry>(VoyageContent.Vocabulary);
            vocab.AddRange(PresentationLanguage.Vocabulary);
            foreach (VocabularyEntry entry in vocab)
            {
                RectTransform row = VoyageUi.Row("Word " + entry.Ipa, body, 16);
                VoyageUi.Label(row, "/" + entry.Ipa + "/", 27, VoyageUi.RoleColor(entry.Role));
                VoyageUi.Label(row, entry.Meaning, 22);
                VoyageUi.Rule(body);
            }
        }

        /// <summary>
        /// Lists every stop, numbered from 01. Stops up to MaxReachedStopIndex can be clicked.
        /// Choosing the current stop only redraws; choosing another restarts it through StartStop,
        /// then saves and redraws. Stops beyond the furthest reached are labelled AHEAD and
        /// disabled.
        /// </summary>
        void OpenRoute()
        {
            if (busy || menuOpen) return;
            RectTransform body = Journal("Our journey north");
            VoyageUi.Label(body, "Pikes Peak → Alaska\nA water road through a fictional world changed by floods.", 22, VoyageUi.Muted);
            for (int i = 0; i < AdventureContent.Stops.Length; i++)
            {
                // Copied on each pass so every button's lambda captures its own stop index rather
                // than the shared loop variable.
                int index = i;
                AdventureStop stop = AdventureContent.Stops[i];
                bool current = i == progress.StopIndex && !progress.Complete;
                Button b = VoyageUi.Button(body, (i + 1).ToString("00") + "   " + stop.Location + (current ? "   ·   HERE" : i <= progress.MaxReachedStopIndex ? "   ·   REVISIT" : "   ·   AHEAD"), () =>
                {
                    if (!current) progress.StartStop(index);
                    started = true; Save(); Render();
                }, current, 74);
                b.interactable = i <= progress.MaxReachedStopIndex;
            }
            VoyageUi.Label(body, "Progress saves automatically. Revisiting a shore keeps the later stops open.", 18, VoyageUi.Muted);
        }
    }
}
