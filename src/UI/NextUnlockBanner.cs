/*
 * Builds a tappable banner entirely in code that previews the cheapest cosmetic theme the player
 * cannot yet select and shows how close the coin balance is to its price. Initialize has to supply
 * the museum first; until then no target can be found and the widgets do not exist. After that,
 * each wallet balance event can pick a new target once the old one is bought. It also floats a
 * "+N" label for gains and animates the progress bar. At 75% of the price the bar turns gold and
 * the swatch pulses, at full price a ready message replaces the bar, and once nothing is left to
 * buy a master-collector state is shown.
 */
using LordaTix.Core;
using LordaTix.Cosmetics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LordaTix.UI
{
    public class NextUnlockBanner : MonoBehaviour
    {
        /// <summary>
        /// These widget references are assigned only in BuildUI, which is why every use below
        /// checks for null.
        /// </summary>
        Image swatchImage;
        TextMeshProUGUI nameText;
        RectTransform fillBar;
        Image fillBarImage;
        TextMeshProUGUI progressText;
        TextMeshProUGUI readyText;
        GameObject row2Go;

        LordaTixMuseum museum;
        CosmeticTheme targetTheme;
        /// <summary>
        /// -1 means there is no target; OnBalanceChanged compares FindNextTarget's result against
        /// it to notice that the target changed.
        /// </summary>
        int targetIndex = -1;
        /// <summary>
        /// The balance at the last handled change; the difference from the next balance is the gain
        /// shown by the "+N" label.
        /// </summary>
        int _lastBalance;
        /// <summary>
        /// The fraction last written by SetFill, which a new fill animation uses as its start so
        /// the bar does not jump.
        /// </summary>
        float _currentFill;
        Coroutine _fillCoroutine;
        /// <summary>
        /// A non-null handle marks the pulse as running, which stops a second pulse from being
        /// started on top of it.
        /// </summary>
        Coroutine _pulseCoroutine;

        TMP_FontAsset bodyFont, displayFont;

        /// <summary>
        /// If OnEnable ran before this call, it found no museum and only subscribed, so the Refresh
        /// here produces the first display.
        /// </summary>
        public void Initialize(LordaTixMuseum mus, RectTransform parent)
        {
            museum = mus;
            // Resources.Load yields null for a missing asset, and each font is applied only when
            // non-null, so labels then keep the TextMeshPro default font.
            bodyFont    = Resources.Load<TMP_FontAsset>("Fonts & Materials/Roboto-Bold SDF");
            displayFont = Resources.Load<TMP_FontAsset>("Fonts & Materials/Oswald Bold SDF");
            BuildUI(parent);
            Refresh();
        }

        void Start()
        {
            if (museum == null)
                return;
            _lastBalance = CoinWallet.Balance;
            // Refresh left the bar at zero, so on the first frame it grows from empty to the
            // current progress over 0.6 s.
            if (targetTheme != null)
                _fillCoroutine = StartCoroutine(AnimateFill(0f, GetProgress(_lastBalance), 0.6f));
            // A balance already in the almost-there range pulses the swatch from the start.
            bool isAlmostThere = targetTheme != null && GetProgress(_lastBalance) >= 0.75f && _lastBalance < targetTheme.coinPrice;
            if (isAlmostThere && _pulseCoroutine == null)
                _pulseCoroutine = StartCoroutine(PulseSwatch());
        }

        void OnEnable()
        {
            CoinWallet.OnBalanceChanged += OnBalanceChanged;
            if (museum == null)
                return;
            // A gain label cut short by a disable is removed, and coins earned or spent while
            // disabled are caught up without counting as a gain.
            for (int i = 0; i < transform.childCount; i++)
                if (transform.GetChild(i).name == "CoinGain") Destroy(transform.GetChild(i).gameObject);
            _lastBalance = CoinWallet.Balance;
            // Calling OnBalanceChanged here also picks up a target bought while disabled, and it
            // restarts the pulse that OnDisable cleared.
            OnBalanceChanged(_lastBalance);
        }

        void OnDisable()
        {
            // Unsubscribing here keeps the static wallet event from calling into a disabled or
            // destroyed banner.
            CoinWallet.OnBalanceChanged -= OnBalanceChanged;
            // Disabling stops the pulse, so it is cleared here and started again on enable.
            _pulseCoroutine = null;
            // The swatch is put back to its normal scale so it is not frozen mid-pulse.
            if (swatchImage != null)
                swatchImage.transform.localScale = Vector3.one;
        }

        void OnBalanceChanged(int balance)
        {
            int newIndex = FindNextTarget(out CosmeticTheme newTarget);

            // A different index means the previous target became selectable or a cheaper unowned
            // theme is now first in line, so the swatch and name are rebuilt.
            if (newIndex != targetIndex)
            {
                // Target changed — full refresh
                targetIndex = newIndex;
                targetTheme = newTarget;
                // With nothing left to buy, the gain label and progress update are skipped;
                // _lastBalance is still updated, so a later target counts gains from this balance.
                if (targetTheme == null)
                {
                    ShowMasterCollector();
                    _lastBalance = balance;
                    return;
                }

                // Row 2 may have been hidden by the master-collector or ready state; RefreshLabels
                // decides again during UpdateProgress below.
                if (row2Go != null) row2Go.SetActive(true);
                if (swatchImage != null) swatchImage.color = targetTheme.mirrorLineColor;
                if (nameText != null) nameText.text = targetTheme.themeName.ToUpper();
            }

            // Example: price 1,000, last balance 700, new balance 800 with the same target gives
            // gained = 100, a "+100" label, a bar animating from 0.7 to 0.8 and a pulsing swatch
            // because 0.8 ≥ 0.75.
            int gained = balance - _lastBalance;
            // Unity cannot start a coroutine on an inactive GameObject, so the gain label is only
            // shown while the banner is active in the hierarchy.
            if (gained > 0 && gameObject.activeInHierarchy)
                StartCoroutine(ShowCoinGain(gained));

            _lastBalance = balance;
            UpdateProgress(balance, animated: true);
        }

        // ── UI SETUP ──────────────────────────────────────────────────────────

        void BuildUI(RectTransform parent)
        {
            // An explicit null check, because in the editor GetComponent returns a fake null
            // object that the ?? operator would take for a component.
            var pr = gameObject.GetComponent<RectTransform>();
            if (pr == null) pr = gameObject.AddComponent<RectTransform>();
            // Passing false keeps world position from being preserved, so the anchor, size and
            // position below are read relative to the parent.
            pr.SetParent(parent, false);
            pr.anchorMin = new Vector2(0.5f, 0.5f);
            pr.anchorMax = new Vector2(0.5f, 0.5f);
            pr.pivot = new Vector2(0.5f, 0.5f);
            // The banner is 560×110 units, centred horizontally and 160 units above the parent's
            // centre.
            pr.anchoredPosition = new Vector2(0f, 160f);
            pr.sizeDelta = new Vector2(560f, 110f);

            var bg = gameObject.AddComponent<Image>();
            bg.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            bg.type = Image.Type.Sliced;
            bg.color = new Color(0.09f, 0.13f, 0.22f, 0.92f);

            // The background image is the button's tint target; the child images and texts below
            // disable raycasts so taps fall through to it.
            var btn = gameObject.AddComponent<Button>();
            btn.targetGraphic = bg;
            btn.transition = Selectable.Transition.ColorTint;
            var bc = btn.colors;
            bc.normalColor = Color.white;
            bc.highlightedColor = new Color(1f, 1f, 1f, 0.9f);
            bc.pressedColor = new Color(0.88f, 0.88f, 0.88f, 0.88f);
            btn.colors = bc;
            btn.onClick.AddListener(OnBannerTapped);

            // ── Row 1: "Next: [swatch] [NAME]" ───────────────────────────────
            var row1 = Mk(pr, "Row1");
            // Row 1 fills the top half of the banner, inset 14 units at the sides and 6 from the
            // top; Row 2 mirrors it in the bottom half.
            row1.anchorMin = new Vector2(0f, 0.5f);
            row1.anchorMax = new Vector2(1f, 1f);
            row1.offsetMin = new Vector2(14f, 0f);
            row1.offsetMax = new Vector2(-14f, -6f);
            var hl = row1.gameObject.AddComponent<HorizontalLayoutGroup>();
            hl.spacing = 8f;
            hl.childAlignment = TextAnchor.MiddleLeft;
            // The layout group only positions children, so each child keeps the sizeDelta set for
            // it here.
            hl.childControlWidth = hl.childControlHeight = false;
            hl.childForceExpandWidth = hl.childForceExpandHeight = false;

            AddLabel(row1, "NEXT:", 18f, new Color(0.55f, 0.65f, 0.78f, 0.9f), 56f, 28f, bodyFont);

            var swatchRect = Mk(row1, "Swatch");
            swatchRect.sizeDelta = new Vector2(26f, 26f);

            swatchImage = swatchRect.gameObject.AddComponent<Image>();
            swatchImage.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            swatchImage.type = Image.Type.Sliced;
            swatchImage.raycastTarget = false;

            var nameRect = Mk(row1, "Name");
            nameRect.sizeDelta = new Vector2(330f, 28f);
            nameText = nameRect.gameObject.AddComponent<TextMeshProUGUI>();
            nameText.text = "—";
            nameText.fontSize = 22f;
            nameText.color = LordaTixPalette.TextPrimaryColor;
            nameText.alignment = TextAlignmentOptions.Left;
            nameText.textWrappingMode = TextWrappingModes.NoWrap;
            nameText.raycastTarget = false;
            if (displayFont != null) nameText.font = displayFont;

            // ── Row 2: progress bar + coin fraction ──────────────────────────
            var row2 = Mk(pr, "Row2");
            row2Go = row2.gameObject;
            row2.anchorMin = new Vector2(0f, 0f);
            row2.anchorMax = new Vector2(1f, 0.5f);
            row2.offsetMin = new Vector2(14f, 6f);
            row2.offsetMax = new Vector2(-14f, 0f);
            var hl2 = row2.gameObject.AddComponent<HorizontalLayoutGroup>();
            hl2.spacing = 10f;
            hl2.childAlignment = TextAnchor.MiddleLeft;
            hl2.childControlWidth = hl2.childControlHeight = false;
            hl2.childForceExpandWidth = hl2.childForceExpandHeight = false;

            var barBgRect = Mk(row2, "BarBg");
            barBgRect.sizeDelta = new Vector2(310f, 14f);
            var barBg = barBgRect.gameObject.AddComponent<Image>();
            barBg.color = new Color(1f, 1f, 1f, 0.08f);
            barBg.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            barBg.type = Image.Type.Sliced;
            barBg.raycastTarget = false;

            fillBar = Mk(barBgRect, "Fill");
            // The fill's left anchor stays at 0 and SetFill moves its right anchor; with zero
            // offsets its width is exactly that fraction of the bar background.
            fillBar.anchorMin = new Vector2(0f, 0f);
            fillBar.anchorMax = new Vector2(0f, 1f);
            fillBar.offsetMin = Vector2.zero;
            fillBar.offsetMax = Vector2.zero;
            fillBarImage = fillBar.gameObject.AddComponent<Image>();
            fillBarImage.color = LordaTixPalette.AccentGoldColor;
            fillBarImage.sprite = BeveledSpriteFactory.CreateRoundedPanelSprite();
            fillBarImage.type = Image.Type.Sliced;
            fillBarImage.raycastTarget = false;

            var fracRect = Mk(row2, "Progress");
            fracRect.sizeDelta = new Vector2(150f, 28f);
            progressText = fracRect.gameObject.AddComponent<TextMeshProUGUI>();
            progressText.text = "0 / 0";
            progressText.fontSize = 18f;
            progressText.color = LordaTixPalette.TextSecondaryColor;
            progressText.alignment = TextAlignmentOptions.Left;
            progressText.textWrappingMode = TextWrappingModes.NoWrap;
            progressText.raycastTarget = false;
            if (bodyFont != null) progressText.font = bodyFont;

            // ── Ready text (overlays row2 when balance >= price) ─────────────
            var readyRect = Mk(pr, "ReadyText");
            // The ready text covers the same bottom half as Row 2 and starts hidden; RefreshLabels
            // shows it in place of Row 2 once the price is reached.
            readyRect.anchorMin = new Vector2(0f, 0f);
            readyRect.anchorMax = new Vector2(1f, 0.5f);
            readyRect.offsetMin = new Vector2(14f, 4f);
            readyRect.offsetMax = new Vector2(-14f, 0f);
            readyText = readyRect.gameObject.AddComponent<TextMeshProUGUI>();
            readyText.text = "READY TO UNLOCK!";
            readyText.fontSize = 26f;
            readyText.color = LordaTixPalette.AccentGoldColor;
            readyText.alignment = TextAlignmentOptions.Center;
            readyText.textWrappingMode = TextWrappingModes.NoWrap;
            readyText.raycastTarget = false;
            if (displayFont != null) readyText.font = displayFont;
            readyRect.gameObject.SetActive(false);
        }

        /// <summary>
        /// RefreshLabels sets texts and colours but not the bar width, so the bar stays empty here
        /// until Start or UpdateProgress animate it.
        /// </summary>
        void Refresh()
        {
            SetFill(0f);
            targetIndex = FindNextTarget(out targetTheme);

            if (targetTheme == null)
            {
                ShowMasterCollector();
                return;
            }

            if (swatchImage != null) swatchImage.color = targetTheme.mirrorLineColor;
            if (nameText != null) nameText.text = targetTheme.themeName.ToUpper();
            RefreshLabels(CoinWallet.Balance);
        }

        /// <summary>
        /// Only the name and a gold swatch stay visible: the progress row and ready text are hidden
        /// and the bar is emptied.
        /// </summary>
        void ShowMasterCollector()
        {
            if (nameText != null) nameText.text = "MASTER COLLECTOR";
            if (swatchImage != null) swatchImage.color = LordaTixPalette.AccentGoldColor;
            if (row2Go != null) row2Go.SetActive(false);
            if (readyText != null) readyText.gameObject.SetActive(false);
            SetFill(0f);
        }

        void RefreshLabels(int balance)
        {
            if (targetTheme == null)
                return;
            bool isReady = balance >= targetTheme.coinPrice;
            // Example, price 1,000: balance 500 gives "500 / 1,000" with a green bar; 760 gives
            // "Almost there — 240 coins to go" with a gold bar; 1,200 counts as ready.
            bool isAlmostThere = GetProgress(balance) >= 0.75f && !isReady;

            if (progressText != null)
            {
                if (isReady)
                    progressText.text = $"{targetTheme.coinPrice:N0} / {targetTheme.coinPrice:N0}";
                else if (isAlmostThere)
                    progressText.text = $"Almost there — {(targetTheme.coinPrice - balance):N0} coins to go";
                else
                    progressText.text = $"{balance:N0} / {targetTheme.coinPrice:N0}";
            }

            if (fillBarImage != null)
                fillBarImage.color = (isAlmostThere || isReady)
                    ? LordaTixPalette.AccentGoldColor
                    : new Color(0.5f, 0.76f, 0.34f, 0.88f);

            // The ready text and Row 2 are always set to opposite states, so the one half of the
            // banner shows one or the other.
            if (readyText != null) readyText.gameObject.SetActive(isReady);
            if (row2Go != null) row2Go.SetActive(!isReady);
        }

        /// <summary>
        /// Labels are updated first, then the bar, and then the pulse is started or stopped to
        /// match the almost-there state.
        /// </summary>
        void UpdateProgress(int balance, bool animated)
        {
            if (targetTheme == null)
                return;

            RefreshLabels(balance);

            float progress = GetProgress(balance);
            bool isReady = balance >= targetTheme.coinPrice;
            bool isAlmostThere = progress >= 0.75f && !isReady;

            if (animated)
            {
                // Stopping the running fill before starting a new one keeps two animations from
                // writing the bar at once; starting from _currentFill continues from wherever the
                // last one reached.
                if (_fillCoroutine != null) StopCoroutine(_fillCoroutine);
                _fillCoroutine = StartCoroutine(AnimateFill(_currentFill, progress, 0.4f));
            }
            else
            {
                SetFill(progress);
            }

            if (isAlmostThere && _pulseCoroutine == null)
                _pulseCoroutine = StartCoroutine(PulseSwatch());
            else if (!isAlmostThere && _pulseCoroutine != null)
            {
                // Stopping the pulse leaves the swatch at its last scale, so the scale is reset
                // here.
                StopCoroutine(_pulseCoroutine);
                _pulseCoroutine = null;
                if (swatchImage != null)
                    swatchImage.transform.localScale = Vector3.one;
            }
        }

        void SetFill(float t)
        {
            if (fillBar == null)
                return;
            // Changing the anchor keeps the current sizeDelta, so the offsets are zeroed again to
            // pin the fill's edges to its anchors.
            _currentFill = t;
            var a = fillBar.anchorMax;
            a.x = t;
            fillBar.anchorMax = a;
            fillBar.offsetMin = Vector2.zero;
            fillBar.offsetMax = Vector2.zero;
        }

        System.Collections.IEnumerator AnimateFill(float from, float to, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // Example: with duration 0.4 s, at 0.2 s t is 0.5 and eases to 1 − 0.5³ = 0.875,
                // so the bar has covered 87.5% of the way.
                float t = Mathf.Clamp01(elapsed / duration);
                t = 1f - Mathf.Pow(1f - t, 3f); // EaseOutCubic
                SetFill(Mathf.Lerp(from, to, t));
                yield return null;
            }

            // Writing the target exactly removes the small remainder left by frame timing, and
            // clearing the handle marks that no fill is running.
            SetFill(to);
            _fillCoroutine = null;
        }

        /// <summary>
        /// The coroutine runs until UpdateProgress stops it or the component is disabled.
        /// </summary>
        System.Collections.IEnumerator PulseSwatch()
        {
            while (true)
            {
                float elapsed = 0f;
                while (elapsed < 1.2f)
                {
                    elapsed += Time.deltaTime;
                    // The sine is mapped into 0–1, so the swatch scale swings between 1.00 and
                    // 1.08 every 1.2 s, starting from 1.04. Elapsed restarts each cycle, so any
                    // overshoot is dropped.
                    float t = Mathf.Sin(elapsed / 1.2f * Mathf.PI * 2f) * 0.5f + 0.5f;
                    if (swatchImage != null)
                        swatchImage.transform.localScale = Vector3.one * (1f + 0.08f * t);
                    yield return null;
                }
            }
        }

        System.Collections.IEnumerator ShowCoinGain(int amount)
        {
            // The name "CoinGain" is what OnEnable searches for to remove leftover labels, so both
            // have to match.
            var go = new GameObject("CoinGain");
            var rt = go.AddComponent<RectTransform>();
            rt.SetParent(transform, false);
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(60f, 30f);
            rt.sizeDelta = new Vector2(80f, 28f);

            var tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.text = $"+{amount}";
            tmp.fontSize = 20f;
            tmp.color = LordaTixPalette.AccentGoldColor;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.raycastTarget = false;
            if (bodyFont != null) tmp.font = bodyFont;

            float duration = 0.8f;
            float elapsed = 0f;
            Vector2 startPos = rt.anchoredPosition;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / duration;
                rt.anchoredPosition = startPos + Vector2.up * (30f * t);
                // The label rises 30 units over 0.8 s, stays fully opaque for the first 55% of
                // that time, then fades linearly; at t = 0.775 alpha is 1 − 0.225 / 0.45 = 0.5.
                float alpha = t < 0.55f ? 1f : 1f - (t - 0.55f) / 0.45f;
                tmp.color = WithAlpha(LordaTixPalette.AccentGoldColor, alpha);
                yield return null;
            }

            // If the banner is disabled mid-animation, the coroutine stops and this label is left
            // behind until OnEnable removes it.
            Destroy(go);
        }

        void OnBannerTapped()
        {
            // The NEXT banner is a read-only preview — tapping shouldn't switch screens.
        }

        float GetProgress(int balance)
        {
            // With no target or a non-positive price, progress counts as complete, which also
            // avoids dividing by zero.
            if (targetTheme == null || targetTheme.coinPrice <= 0)
                return 1f;
            // Example: balance 250 with price 1,000 gives 0.25; balances above the price are
            // clamped to 1 and negative ones to 0.
            return Mathf.Clamp01((float)balance / targetTheme.coinPrice);
        }

        /// <summary>
        /// Returns the theme's index in AllThemes, or -1 with a null theme when there is no museum
        /// or nothing left to buy.
        /// </summary>
        int FindNextTarget(out CosmeticTheme found)
        {
            if (museum == null)
            {
                found = null;
                return -1;
            }

            var themes = museum.AllThemes;
            // int.MaxValue as the starting best means any positive price replaces it; the strict
            // comparison keeps the lower index when two prices tie.
            int bestIdx = -1;
            int bestPrice = int.MaxValue;

            // 1. Standard themes
            for (int i = 0; i < themes.Length; i++)
            {
                var t = themes[i];
                // The first pass considers only themes that are neither rotating nor prestige,
                // have a positive price and are not yet selectable.
                if (t.isRotating || t.isPrestige || t.coinPrice <= 0 || museum.CanSelectTheme(i))
                    continue;
                if (t.coinPrice < bestPrice)
                {
                    bestPrice = t.coinPrice;
                    bestIdx = i;
                }
            }

            if (bestIdx >= 0)
            {
                found = themes[bestIdx];
                return bestIdx;
            }

            // 2. Prestige themes
            bestIdx = -1;
            bestPrice = int.MaxValue;
            // Prestige themes become targets only after every standard theme is selectable. This
            // pass checks only isPrestige, so a rotating prestige theme can still be chosen.
            for (int i = 0; i < themes.Length; i++)
            {
                var t = themes[i];
                if (!t.isPrestige || t.coinPrice <= 0 || museum.CanSelectTheme(i))
                    continue;
                if (t.coinPrice < bestPrice)
                {
                    bestPrice = t.coinPrice;
                    bestIdx = i;
                }
            }

            if (bestIdx >= 0)
            {
                found = themes[bestIdx];
                return bestIdx;
            }

            found = null;
            return -1;
        }

        static Color WithAlpha(Color c, float a) => new Color(c.r, c.g, c.b, a);

        /// <summary>
        /// Creates a named child with a RectTransform, parented without keeping its world position,
        /// ready for the caller to size.
        /// </summary>
        static RectTransform Mk(RectTransform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.GetComponent<RectTransform>().SetParent(parent, false);
            return go.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Builds a fixed-size, left-aligned, non-wrapping label named "Lbl" that ignores raycasts;
        /// no reference is kept, so it suits static text such as "NEXT:".
        /// </summary>
        static void AddLabel(RectTransform parent, string text, float size, Color col,
                             float w, float h, TMP_FontAsset font)
        {
            var r = Mk(parent, "Lbl");
            r.sizeDelta = new Vector2(w, h);
            var tmp = r.gameObject.AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            tmp.fontSize = size;
            tmp.color = col;
            tmp.alignment = TextAlignmentOptions.Left;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.raycastTarget = false;
            if (font != null) tmp.font = font;
        }
    }
}
