// The scene table's LordaTix scenes: 00_Boot, 01_CompanySplash, 02_Home, 03_Gameplay, 04_Results.
using LordaTix.Core;
using LordaTix.Cosmetics;
using LordaTix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LordaTix.Player
{
    public static partial class SceneTable
    {
        static readonly Vector2 Centre = new Vector2(0.5f, 0.5f);

        static void RegisterLordaTix()
        {
            Host.RegisterScene(SceneNames.Boot, () => new GameObject("BootInitializer").AddComponent<BootInitializer>());
            Host.RegisterScene(SceneNames.CompanySplash, () => new GameObject("CompanySplashController").AddComponent<CompanySplashController>());
            Host.RegisterScene(SceneNames.Home, BuildHome);
            Host.RegisterScene(SceneNames.Gameplay, BuildGameplay);
            Host.RegisterScene(SceneNames.Results, BuildResults);
        }

        static void BuildHome()
        {
            Transform canvas = UiCanvas();
            foreach (string name in new[] { "Background", "TopGlow", "CenterGlow", "GameLogo" })
                Rect(name, canvas, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).gameObject.AddComponent<Image>();

            // HomeController sets the stack's anchors and size, the Play and More Games sizes and the gear's size.
            RectTransform stack = Rect("ActionStack", canvas, Centre, Centre, Vector2.zero, Vector2.zero);
            var layout = stack.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = layout.childForceExpandHeight = false;
            Button play = Btn("Play", stack, "PLAY", Centre, Vector2.zero, Vector2.zero);
            Button moreGames = Btn("More Games", stack, "MORE GAMES", Centre, Vector2.zero, Vector2.zero);
            play.gameObject.AddComponent<LayoutElement>();
            moreGames.gameObject.AddComponent<LayoutElement>();
            Button gear = Btn("Gear", canvas, null, Vector2.one, new Vector2(-100f, -100f), Vector2.zero);

            // The panel's component sits on its own object; panelRoot is the modal it shows and hides.
            var panel = Rect("HomeSettingsPanel", canvas, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).gameObject.AddComponent<HomeSettingsPanel>();
            RectTransform root = Rect("SettingsPanel", panel.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            root.gameObject.AddComponent<Image>();
            Button sfx = Btn("SFX", root, "SFX  ON", Centre, new Vector2(0f, 330f), new Vector2(600f, 110f));
            Set(panel, "panelRoot", root.gameObject);
            Set(panel, "sfxToggle", sfx);
            Set(panel, "sfxToggleText", sfx.GetComponentInChildren<TextMeshProUGUI>());
            Set(panel, "privacyPolicyButton", Btn("Privacy", root, "PRIVACY POLICY", Centre, new Vector2(0f, 190f), new Vector2(600f, 110f)));
            Set(panel, "termsOfServiceButton", Btn("Terms", root, "TERMS OF SERVICE", Centre, new Vector2(0f, 60f), new Vector2(600f, 110f)));
            Set(panel, "contactButton", Btn("Contact", root, "CONTACT", Centre, new Vector2(0f, -70f), new Vector2(600f, 110f)));
            Set(panel, "adPrivacyButton", Btn("Ad privacy", root, "AD PRIVACY", Centre, new Vector2(0f, -200f), new Vector2(600f, 110f)));
            Set(panel, "closeButton", Btn("Close", root, "CLOSE", Centre, new Vector2(0f, -340f), new Vector2(600f, 110f)));

            var home = canvas.gameObject.AddComponent<HomeController>();
            Set(home, "playButton", play);
            Set(home, "gearButton", gear);
            Set(home, "moreGamesButton", moreGames);
            Set(home, "settingsPanel", panel);
            Set(home, "sfxSource", canvas.gameObject.AddComponent<AudioSource>());
        }

        static void BuildGameplay()
        {
            var camera = new GameObject("Main Camera");
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.AddComponent<Camera>().orthographic = true;
            var boot = new GameObject("LordaTixBootstrap").AddComponent<LordaTixBootstrap>();
            boot.cameraScaler = camera.AddComponent<ResponsiveCameraScaler>();
            boot.manager = new GameObject("LordaTixManager").AddComponent<LordaTixManager>();
            boot.boardView = new GameObject("Board").AddComponent<HeatTileBoardView>();
            boot.pendingTileView = new GameObject("PendingTile").AddComponent<PendingTileView>();
            // Below the board's frame and above the screen's bottom on phones and tablets.
            boot.pendingTileView.transform.position = new Vector3(0f, -6.15f, 0f);
            boot.dragController = new GameObject("TileDragController").AddComponent<TileDragController>();
            boot.uiManager = new GameObject("UIManager").AddComponent<UIManager>();
            boot.museum = new GameObject("LordaTixMuseum").AddComponent<LordaTixMuseum>();
            boot.audioManager = new GameObject("AudioManager").AddComponent<AudioManager>();
            Set(boot.audioManager, "musicSource", boot.audioManager.gameObject.AddComponent<AudioSource>());
            Set(boot.audioManager, "sfxSource", boot.audioManager.gameObject.AddComponent<AudioSource>());
            boot.settingsPopup = new GameObject("GameplaySettingsPopup").AddComponent<GameplaySettingsPopup>();
        }

        static void BuildResults()
        {
            Transform canvas = UiCanvas();
            var results = canvas.gameObject.AddComponent<ResultsController>();
            Set(results, "finalScoreText", Text("FinalScore", canvas, "", 140f, new Vector2(0f, 260f), new Vector2(900f, 180f)));
            Set(results, "bestScoreText", Text("BestScore", canvas, "", 56f, new Vector2(0f, 100f), new Vector2(900f, 90f)));
            Set(results, "retryButton", Btn("Retry", canvas, "RETRY", Centre, new Vector2(0f, -160f), new Vector2(600f, 140f)));
            Set(results, "homeButton", Btn("Home", canvas, "HOME", Centre, new Vector2(0f, -330f), new Vector2(600f, 140f)));
        }

        /// <summary>A main camera, an EventSystem and a 1080x1920 portrait Canvas; returns the canvas.</summary>
        static Transform UiCanvas()
        {
            new GameObject("Main Camera").AddComponent<Camera>();
            var events = new GameObject("EventSystem");
            events.AddComponent<EventSystem>();
            events.AddComponent<StandaloneInputModule>();
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            var scaler = canvas.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1080f, 1920f);
            scaler.matchWidthOrHeight = 0.5f;
            canvas.AddComponent<GraphicRaycaster>();
            return canvas.transform;
        }

        static RectTransform Rect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Vector2 size)
        {
            var r = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            r.SetParent(parent, false);
            r.anchorMin = anchorMin;
            r.anchorMax = anchorMax;
            r.anchoredPosition = position;
            r.sizeDelta = size;
            return r;
        }

        static TextMeshProUGUI Text(string name, Transform parent, string text, float fontSize, Vector2 position, Vector2 size)
        {
            var label = Rect(name, parent, Centre, Centre, position, size).gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = fontSize;
            return label;
        }

        /// <summary>An Image + Button with a child TMP label filling it (no label when text is null).</summary>
        static Button Btn(string name, Transform parent, string text, Vector2 anchor, Vector2 position, Vector2 size)
        {
            RectTransform r = Rect(name, parent, anchor, anchor, position, size);
            r.gameObject.AddComponent<Image>();
            Button button = r.gameObject.AddComponent<Button>();
            if (text != null)
            {
                TextMeshProUGUI label = Text("Label", r, text, 48f, Vector2.zero, Vector2.zero);
                label.rectTransform.anchorMin = Vector2.zero;
                label.rectTransform.anchorMax = Vector2.one;
            }
            return button;
        }
    }
}
