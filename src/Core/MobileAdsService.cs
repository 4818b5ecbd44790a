/*
 * Keeps one persistent ad-policy object that follows the gameplay scene, listens to a bound
 * LordaTixManager's run events, and decides when a banner or an interstitial may be requested.
 * Awake registers the singleton, subscribes to scene loads and restores the run-frequency counters
 * from SecurePrefs. BindToRun then connects OnRunEnded, OnTilePlaced and OnRunStarted, which
 * update those counters and re-check policy. Layout code reads BannerReservedScreenFraction or
 * listens to BannerReservedScreenFractionChanged to keep gameplay clear of the banner's bottom
 * space. Most entry points check AdsEnabled first and, when it is false, only release reserved
 * space or run the caller's continuation at once.
 */
using System;
using System.Collections.Generic;
using LordaTix.Data;
using LordaTix.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LordaTix.Core
{
    /// <summary>
    ///     Responsible Google Mobile Ads boundary for the 03_Gameplay scene only.
    /// </summary>
    public sealed class MobileAdsService : MonoBehaviour
    {
        // Set to false only for final App Store and Play Store submission.
        public const bool UseTestAds = false;
        /// <summary>
        /// Getter-only with no initializer and no static constructor in this class, so it keeps its
        /// default value of false and every branch it guards is skipped.
        /// </summary>
        public static bool AdsEnabled { get; }

        public const string AndroidTestAppId = "ca-app-pub-3940256099942544~3347511713";
        public const string IosTestAppId = "ca-app-pub-3940256099942544~1458002511";
        public const string AndroidTestBanner = "ca-app-pub-3940256099942544/9214589741";
        public const string IosTestBanner = "ca-app-pub-3940256099942544/2435281174";
        public const string AndroidTestInterstitial = "ca-app-pub-3940256099942544/1033173712";
        public const string IosTestInterstitial = "ca-app-pub-3940256099942544/4411468910";

        public const string AndroidProductionAppId = "ca-app-pub-7520411401453708~8819241945";
        public const string IosProductionAppId = "ca-app-pub-7520411401453708~6531521043";
        public const string AndroidProductionBanner = "ca-app-pub-7520411401453708/7796211803";
        public const string IosProductionBanner = "ca-app-pub-7520411401453708/3097681629";
        public const string AndroidProductionInterstitial = "ca-app-pub-7520411401453708/8094635032";
        public const string IosProductionInterstitial = "ca-app-pub-7520411401453708/7284294509";

        /// <summary>
        /// OnRunEnded counts a run as qualifying only if the manager's Turn has reached this value,
        /// so Turn 12 qualifies and Turn 9 does not.
        /// </summary>
        private const int MinimumTurnsForInterstitial = 10;
        /// <summary>
        /// With only 2 lifetime completed runs, InterstitialPolicyAllowsShowing still returns
        /// false.
        /// </summary>
        private const int MinimumLifetimeRunsForFirstInterstitial = 3;
        private const int QualifyingRunsBetweenInterstitials = 2;
        /// <summary>
        /// 180 seconds, compared with Unix seconds from UtcNowSeconds.
        /// </summary>
        private const long InterstitialCooldownSeconds = 3 * 60L;
        private const float InterstitialMaximumAgeSeconds = 60f * 60f;
        /// <summary>
        /// Waited with WaitForSecondsRealtime, so the delay keeps running while Time.timeScale is
        /// zero.
        /// </summary>
        private const float BannerRetryDelaySeconds = 30f;

        // An anchored adaptive phone banner occupies 9% of the calibrated
        // 2120-canvas-unit usable height.
        private const float ApprovedBannerReservedScreenFraction = 0.09f;
        /// <summary>
        /// Upper bound in SetBannerReservedFraction, so a request for 0.3 is published as 0.2.
        /// </summary>
        private const float MaximumBannerReservedScreenFraction = 0.2f;

        /// <summary>
        /// SecurePrefs keys; renaming one makes LoadFrequencyState fall back to its default, which
        /// resets that counter.
        /// </summary>
        private const string CompletedRunsKey = "ads.completedruns.v1";
        private const string QualifyingRunsKey = "ads.qualifyingrunssinceinterstitial.v1";
        private const string LastInterstitialUtcKey = "ads.lastinterstitialutc.v1";
        /// <summary>
        /// Only read here; a nonzero value counts as the tutorial having been shown.
        /// </summary>
        private const string TutorialShownKey = "tutorial.lordatix.shown.v1";

        /// <summary>
        /// Owner names that currently want the banner hidden; as a set, a duplicate owner is stored
        /// once and a single unsuppress call removes it.
        /// </summary>
        private readonly HashSet<string> bannerSuppressors = new HashSet<string>();

        private bool initialized;
        private bool initializationInProgress;
        /// <summary>
        /// Required by InterstitialPolicyAllowsShowing; DestroyCachedAdsAfterConsentRevocation
        /// clears it.
        /// </summary>
        private bool canRequestAds;
        /// <summary>
        /// True while the gameplay scene is loaded; set in Awake from the active scene and on every
        /// scene load.
        /// </summary>
        private bool wantsGameplayBanner;
        private bool bannerAllowedForCurrentRun;
        private bool privacyOptionsRequired;
        private bool interstitialLoadInProgress;
        private bool interstitialTransitionInProgress;
        /// <summary>
        /// Reset at run start so that a later eligibility check cannot reuse an earlier run's
        /// result.
        /// </summary>
        private bool lastEndedRunQualified;

        /// <summary>
        /// Reset on every scene load; BasicBannerEligibilityAllowsShowing needs it above zero on a
        /// first launch.
        /// </summary>
        private int successfulPlacementsThisGameplay;
        private int completedRuns;
        private int qualifyingRunsSinceInterstitial;
        /// <summary>
        /// Unix seconds of the last interstitial; 0 or less means none yet, which skips the
        /// cooldown.
        /// </summary>
        private long lastInterstitialShownUtc;
        private float interstitialLoadedAt;
        private float loadedBannerFraction;
        /// <summary>
        /// Last value published through BannerReservedScreenFractionChanged, always within 0 to
        /// 0.2.
        /// </summary>
        private float currentBannerReservedFraction;
        /// <summary>
        /// Taken and cleared by FinishInterstitialTransition, so it runs at most once.
        /// </summary>
        private Action pendingInterstitialContinuation;
        /// <summary>
        /// Non-null while a retry is waiting, which stops ScheduleBannerRetry from starting a
        /// second coroutine.
        /// </summary>
        private Coroutine bannerRetryRoutine;
        /// <summary>
        /// Kept so its handlers can be detached on rebind and in OnDestroy.
        /// </summary>
        private LordaTixManager boundManager;

        public static MobileAdsService Instance { get; private set; }
        /// <summary>
        /// Both return a neutral value when ads are off or no instance exists, so layout code may
        /// read them before the service is created.
        /// </summary>
        public static bool PrivacyOptionsRequired => AdsEnabled && Instance != null && Instance.privacyOptionsRequired;
        public static float BannerReservedScreenFraction => !AdsEnabled || Instance == null ? 0f : Instance.currentBannerReservedFraction;

        public event Action<float> BannerReservedScreenFractionChanged;

        /// <summary>
        /// Returns the registered instance, otherwise a component already in the scene, otherwise a
        /// new persistent object whose Awake makes it Instance.
        /// </summary>
        public static MobileAdsService EnsureExists()
        {
            if (Instance != null) return Instance;
            var existing = FindAnyObjectByType<MobileAdsService>();
            if (existing != null) return existing;

            var go = new GameObject("MobileAdsService");
            // DontDestroyOnLoad is valid only in play mode, hence the guard.
            if (Application.isPlaying) DontDestroyOnLoad(go);
            return go.AddComponent<MobileAdsService>();
        }

        private void Awake()
        {
            // A second copy destroys itself, so only one object is subscribed to sceneLoaded; its
            // OnDestroy then returns early because it is not Instance.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            if (Application.isPlaying) DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;

            wantsGameplayBanner = SceneManager.GetActiveScene().name == LordaTixManager.GameplaySceneName;
            // Counters load before the AdsEnabled check, so they are in memory whether ads run or
            // not.
            LoadFrequencyState();

            if (!AdsEnabled)
            {
                HideBannerView(true);
                Debug.Log("[Ads] disabled for this release; SDK, consent, and ad requests will not start");
                return;
            }

            Debug.Log($"[Ads] mode={(UseTestAds ? "TEST" : "PRODUCTION")}");
            Debug.Log("[Ads] formats enabled: anchored adaptive banner + interstitial only");
            BeginConsentFlow();
        }

        /// <summary>
        /// Detaches the previous manager first, so binding the same manager twice never doubles
        /// handlers; passing null just unbinds.
        /// </summary>
        public void BindToRun(LordaTixManager manager)
        {
            if (boundManager != null)
            {
                boundManager.OnRunEnded -= OnRunEnded;
                boundManager.OnTilePlaced -= OnTilePlaced;
                boundManager.OnRunStarted -= OnRunStarted;
            }

            boundManager = manager;
            if (!AdsEnabled)
            {
                // With ads off no manager is kept, so run events never reach the counters.
                boundManager = null;
                return;
            }
            if (boundManager != null)
            {
                boundManager.OnRunEnded += OnRunEnded;
                boundManager.OnTilePlaced += OnTilePlaced;
                boundManager.OnRunStarted += OnRunStarted;
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (!AdsEnabled)
            {
                wantsGameplayBanner = false;
                HideBannerView(true);
                return;
            }
            // Each load resets the placement count, this run's banner permission and all
            // suppressors, so an owner that suppressed the banner in an earlier scene must ask
            // again.
            wantsGameplayBanner = scene.name == LordaTixManager.GameplaySceneName;
            successfulPlacementsThisGameplay = 0;
            bannerAllowedForCurrentRun = false;
            bannerSuppressors.Clear();
            if (wantsGameplayBanner)
            {
                RequestOrShowBanner();
                return;
            }

            HideBanner();
        }

        private void BeginConsentFlow()
        {
            if (!AdsEnabled) return;
            Debug.LogWarning("[Ads] Google Mobile Ads package is unavailable; ads are disabled and gameplay remains available.");
        }

        private void InitializeSdkIfConsentAllows()
        {
            if (!AdsEnabled) { return; }
        }

        private void InitializeSdk()
        {
            if (!AdsEnabled) { return; }
        }

        private void RequestOrShowBanner()
        {
            if (!AdsEnabled)
            {
                HideBannerView(true);
                return;
            }
        }

        public void HideBanner()
        {
            HideBannerView(true);
            Debug.Log("[Ads] banner hidden");
        }

        /// <summary>
        /// A null or empty owner is ignored. After the set changes, the policy decides; hiding
        /// passes false, so the published reserved fraction stays where it is.
        /// </summary>
        public void SetBannerSuppressed(string owner, bool suppressed)
        {
            if (!AdsEnabled)
            {
                HideBannerView(true);
                return;
            }
            if (string.IsNullOrEmpty(owner)) return;
            if (suppressed) bannerSuppressors.Add(owner);
            else bannerSuppressors.Remove(owner);

            if (BannerPolicyAllowsShowing()) RequestOrShowBanner();
            else HideBannerView(false);
        }

        /// <summary>
        /// Only the layout side is handled: true publishes 0, false changes nothing.
        /// </summary>
        private void HideBannerView(bool releaseLayoutSpace = true)
        {
            if (releaseLayoutSpace) SetBannerReservedFraction(0f);
        }

        private void RequestInterstitial()
        {
            if (!AdsEnabled) { return; }
        }

        /// <summary>
        /// Counts every ended run, and a qualifying one when Turn reaches 10. Saving happens before
        /// the policy check, so the counts persist whether or not an interstitial is requested.
        /// </summary>
        private void OnRunEnded(string reason, int score)
        {
            if (!AdsEnabled) { return; }
            completedRuns++;

            lastEndedRunQualified = boundManager != null && boundManager.Turn >= MinimumTurnsForInterstitial;
            if (lastEndedRunQualified) qualifyingRunsSinceInterstitial++;
            SaveFrequencyState();

            if (InterstitialPolicyAllowsShowing()) RequestInterstitial();
        }

        private void OnTilePlaced(HeatTile tile, Vector2Int cell)
        {
            if (!AdsEnabled) { return; }
            successfulPlacementsThisGameplay++;
            RequestOrShowBanner();
        }
        /// <summary>
        /// Clears the previous run's qualification and banner permission, then releases reserved
        /// space before requesting the banner again.
        /// </summary>
        private void OnRunStarted()
        {
            if (!AdsEnabled)
            {
                HideBannerView(true);
                return;
            }
            lastEndedRunQualified = false;
            bannerAllowedForCurrentRun = false;

            // Keep an existing layout-safe banner only if its reserved space already
            // belongs to this board. Otherwise clear it before gameplay is resized.
            if (bannerAllowedForCurrentRun) RequestOrShowBanner();
            else
            {
                HideBannerView(true);
                RequestOrShowBanner();
            }
        }

        /// <summary>
        /// A null continuation is ignored, and a call made during an interstitial transition is
        /// dropped without running it. In every other case the continuation runs immediately; an
        /// eligible run also requests an interstitial first.
        /// </summary>
        public void ContinueAfterInterstitialAtNaturalBreak(Action continuation)
        {
            if (continuation == null) return;
            if (!AdsEnabled)
            {
                continuation();
                return;
            }
            if (interstitialTransitionInProgress) return;

            if (!InterstitialPolicyAllowsShowing())
            {
                continuation();
                return;
            }

            Debug.Log("[Ads] eligible interstitial not ready; Retry continues without delay");
            RequestInterstitial();
            continuation();
        }
        private void OnInterstitialFinished()
        {
            FinishInterstitialTransition();
            RequestInterstitial();
        }

        /// <summary>
        /// The pending action and flag are cleared before invoking, so a continuation that starts
        /// another transition is not wiped out; the banner is requested before it runs.
        /// </summary>
        private void FinishInterstitialTransition()
        {
            Action continuation = pendingInterstitialContinuation;
            pendingInterstitialContinuation = null;
            interstitialTransitionInProgress = false;
            if (wantsGameplayBanner) RequestOrShowBanner();
            continuation?.Invoke();
        }

        public void ShowPrivacyOptions()
        {
            if (!AdsEnabled) { return; }
        }

        private bool BannerPolicyAllowsShowing()
        {
            // Never request/show a banner, neither on a new calibrated surface nor while
            // an already-bound game remains cached.
            return false;
        }

        /// <summary>
        /// Outside gameplay this is always false. From the second launch on it is true; on the
        /// first launch it needs the tutorial flag set and at least one placement in this scene.
        /// </summary>
        private bool BasicBannerEligibilityAllowsShowing()
        {
            if (!wantsGameplayBanner) return false;

            // The first-ever successful placement belongs to “How to Play,” with no banner.
            return LordaTixSettings.LaunchCount > 1 ||
                   (SecurePrefs.GetInt(TutorialShownKey, 0) != 0 && successfulPlacementsThisGameplay > 0);
        }

        /// <summary>
        /// Every check must pass. For example, launch 3, tutorial shown, 5 completed runs and 2
        /// qualifying runs, with the last interstitial 100 s ago: 100 is below 180, so the result
        /// is false.
        /// </summary>
        private bool InterstitialPolicyAllowsShowing()
        {
            if (!AdsEnabled || boundManager == null || !boundManager.RunOver) return false;
            if (!canRequestAds || !lastEndedRunQualified) return false;
            if (LordaTixSettings.LaunchCount <= 1) return false;
            if (SecurePrefs.GetInt(TutorialShownKey, 0) == 0) return false;
            if (completedRuns < MinimumLifetimeRunsForFirstInterstitial) return false;
            if (qualifyingRunsSinceInterstitial < QualifyingRunsBetweenInterstitials) return false;

            long elapsed = UtcNowSeconds() - lastInterstitialShownUtc;
            return lastInterstitialShownUtc <= 0 || elapsed >= InterstitialCooldownSeconds;
        }

        private void LoadFrequencyState()
        {
            completedRuns = Mathf.Max(0, SecurePrefs.GetInt(CompletedRunsKey, 0));
            qualifyingRunsSinceInterstitial = Mathf.Max(0, SecurePrefs.GetInt(QualifyingRunsKey, 0));
            // Negative stored counts become 0, and an unparsable timestamp leaves 0 from TryParse,
            // which reads as no interstitial yet.
            long.TryParse(SecurePrefs.GetString(LastInterstitialUtcKey, "0"), out lastInterstitialShownUtc);
        }

        private void SaveFrequencyState()
        {
            SecurePrefs.SetInt(CompletedRunsKey, Mathf.Max(0, completedRuns));
            SecurePrefs.SetInt(QualifyingRunsKey, Mathf.Max(0, qualifyingRunsSinceInterstitial));
            // The timestamp is a long, so it is stored as a string and parsed back in
            // LoadFrequencyState.
            SecurePrefs.SetString(LastInterstitialUtcKey, lastInterstitialShownUtc.ToString());
            SecurePrefs.Save();
        }

        private static long UtcNowSeconds() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private void SetBannerReservedFraction(float fraction)
        {
            fraction = Mathf.Clamp(fraction, 0f, MaximumBannerReservedScreenFraction);
            // Equal values are skipped, so listeners hear only real changes.
            if (Mathf.Approximately(currentBannerReservedFraction, fraction)) return;

            currentBannerReservedFraction = fraction;
            BannerReservedScreenFractionChanged?.Invoke(fraction);
        }

        private float CalculateLoadedBannerFraction()
        {
            return 0f;
        }

        private void ScheduleBannerRetry()
        {
            if (!AdsEnabled) return;
            if (bannerRetryRoutine != null || !wantsGameplayBanner) return;
            bannerRetryRoutine = StartCoroutine(RetryBannerAfterDelay());
        }

        private System.Collections.IEnumerator RetryBannerAfterDelay()
        {
            yield return new WaitForSecondsRealtime(BannerRetryDelaySeconds);
            // The handle is cleared before requesting, so the request path can schedule a new
            // retry.
            bannerRetryRoutine = null;
            if (AdsEnabled && wantsGameplayBanner) RequestOrShowBanner();
        }

        /// <summary>
        /// Stops a waiting retry and releases reserved space; with canRequestAds false,
        /// interstitial eligibility stays off.
        /// </summary>
        private void DestroyCachedAdsAfterConsentRevocation()
        {
            canRequestAds = false;
            bannerAllowedForCurrentRun = false;
            if (bannerRetryRoutine != null)
            {
                StopCoroutine(bannerRetryRoutine);
                bannerRetryRoutine = null;
            }

            HideBannerView(true);
        }

        private void RefreshPrivacyRequirement()
        {
            privacyOptionsRequired = false;
        }

        private void OnDestroy()
        {
            // Only the registered instance tears down shared state, so a duplicate destroyed in
            // Awake leaves the live service's subscriptions alone.
            if (Instance != this) return;
            SceneManager.sceneLoaded -= OnSceneLoaded;
            if (boundManager != null)
            {
                boundManager.OnRunEnded -= OnRunEnded;
                boundManager.OnTilePlaced -= OnTilePlaced;
                boundManager.OnRunStarted -= OnRunStarted;
            }
            if (bannerRetryRoutine != null) StopCoroutine(bannerRetryRoutine);
            // Publishes 0 before dropping the listeners, so layouts give the space back.
            SetBannerReservedFraction(0f);
            BannerReservedScreenFractionChanged = null;
            pendingInterstitialContinuation = null;
            Instance = null;
        }
    }
}
