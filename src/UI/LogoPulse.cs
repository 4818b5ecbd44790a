/*
 * Scales its RectTransform up and down around the scale it had at Awake, following a sine wave
 * each frame.
 */
using UnityEngine;

namespace LordaTix.UI
{
    /// <summary>Continuous slow scale pulse for logo and title elements.</summary>
    public class LogoPulse : MonoBehaviour
    {
        [Tooltip("How much the scale swings ± from 1 (e.g. 0.05 = 5% bigger/smaller).")]
        [SerializeField] float amplitude = 0.05f;

        [Tooltip("Full cycles per second.")]
        [SerializeField] float frequency = 0.7f;

        [Tooltip("Phase offset in full cycles — stagger multiple pulses so they feel independent.")]
        [SerializeField] float phaseOffset;

        RectTransform rt;
        Vector3 baseScale;

        void Awake()
        {
            rt = GetComponent<RectTransform>();
            // Capturing the starting scale once means each frame multiplies the authored scale, so
            // the pulse never compounds.
            baseScale = rt.localScale;
        }

        void Update()
        {
            // Example: amplitude 0.05, frequency 0.7 and offset 0 give the multiplier a range of
            // 0.95 to 1.05 and a period of about 1.43 s; an offset of 0.25 starts a quarter cycle
            // ahead.
            float n = 1f + amplitude * Mathf.Sin((Time.time * frequency + phaseOffset) * Mathf.PI * 2f);
            rt.localScale = baseScale * n;
        }
    }
}
