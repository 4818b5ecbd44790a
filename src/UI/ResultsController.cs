using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using LordaTix.Core;
using LordaTix.Cosmetics;

namespace LordaTix.UI
{
    /// <summary>
    /// Controller for the standalone Results scene.
    /// Shows the final score with a count-up from 0, the persisted best
    /// score, and the two actions the scene offers: Retry (reload the
    /// gameplay scene) and Home (return to the home scene).
    /// 
    /// The gameplay scene passes the final score through the static
    /// <see cref="SetScore"/> hook right before loading this scene.
    /// </summary>
    public class ResultsController : MonoBehaviour
    {
        [Header("Score Display")]
        [SerializeField] private TextMeshProUGUI finalScoreText;
        [SerializeField] private TextMeshProUGUI bestScoreText;

        [Header("Buttons")]
        [SerializeField] private Button retryButton;
        [SerializeField] private Button homeButton;

        /// <summary>
        /// Static so the value survives the scene load. It stays 0 if SetScore was never called,
        /// and keeps the last value until SetScore is called again.
        /// </summary>
        private static int pendingScore;

        /// <summary>
        /// Hook for the gameplay scene: call SetScore(final) right before
        /// loading the results scene so this scene knows which score to animate.
        /// </summary>
        /// <param name="score">The final LordaTix score to display.</param>
        public static void SetScore(int score)
        {
            pendingScore = score;
        }

        private void Start()
        {
            // The best score is shown as persisted; it is not compared with pendingScore here.
            int best = LordaTixMuseum.GetPersistedBestScore();

            // Both count-ups run at the same time over the same 0.8 seconds, so they finish
            // together.
            StartCoroutine(AnimateCount(finalScoreText, 0, pendingScore, null, 0.8f));
            StartCoroutine(AnimateCount(bestScoreText, 0, best, "BEST: ", 0.8f));

            if (retryButton != null)
            {
                retryButton.onClick.AddListener(OnRetryPressed);
            }
            if (homeButton != null)
            {
                homeButton.onClick.AddListener(OnHomePressed);
            }
        }

        /// <summary>
        /// Count-up coroutine: label updates with the current value each
        /// frame while the value animates from `from` to `to` over `duration`
        /// seconds. `prefix` is prepended to every update (e.g. "BEST: ") so
        /// the persisted best count-up reads the same way the final score
        /// count-up does. Ease-out quad so the number settles instead of
        /// snapping.
        /// </summary>
        private static System.Collections.IEnumerator AnimateCount(TextMeshProUGUI label, int from, int to, string prefix, float duration)
        {
            if (label == null)
            {
                yield break;
            }

            // A null prefix becomes empty, so the label shows just the number.
            prefix = prefix ?? string.Empty;

            float elapsed = 0f;
            // With a duration of zero or less the loop never runs, so there is no division by
            // zero. The final assignment below sets the text directly.
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                // Example: halfway through, t = 0.5 becomes 0.75, so a count to 1000 shows 750.
                t = 1f - (1f - t) * (1f - t); // ease-out quad
                int shown = Mathf.RoundToInt(Mathf.Lerp(from, to, t));
                // "N0" formats with the current culture's group separators and no decimals, for
                // example 12,345.
                label.text = prefix + shown.ToString("N0");
                yield return null;
            }

            // Guarantees the exact target value even when the loop was skipped.
            label.text = prefix + to.ToString("N0");
        }

        private void OnRetryPressed()
        {
            SceneManager.LoadScene(SceneNames.Gameplay);
        }

        private void OnHomePressed()
        {
            // Only Home clears the in-progress flag; Retry goes straight back to gameplay with it
            // unchanged.
            LordaTixSettings.SetGameInProgress(false);
            SceneManager.LoadScene(SceneNames.Home);
        }

        private void OnDestroy()
        {
            // Detaches the listeners added in Start.
            if (retryButton != null)
            {
                retryButton.onClick.RemoveListener(OnRetryPressed);
            }
            if (homeButton != null)
            {
                homeButton.onClick.RemoveListener(OnHomePressed);
            }
        }
    }
}
