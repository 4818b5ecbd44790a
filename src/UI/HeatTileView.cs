/*
 * Draws one heat tile as three child objects: a shadow, a coloured face and a bold number label,
 * stacked by sorting order 1, 2 and 4. Build must run once before anything else, because it
 * creates the renderers and label and records the base scale. SetTile shows a real tile and
 * SetGhost shows a placement preview. The PlacePulse and ClearPop coroutines animate scale and
 * alpha relative to that base scale, and each puts the tile back at the base scale when it
 * finishes.
 */
using System.Collections;
using LordaTix.Data;
using LordaTix.Core;
using TMPro;
using UnityEngine;

namespace LordaTix.UI
{
    public class HeatTileView : MonoBehaviour
    {
        /// <summary>
        /// Heat value last shown, from either SetTile or SetGhost, so it may hold a preview value
        /// rather than a placed one.
        /// </summary>
        public int Heat { get; private set; }

        private SpriteRenderer shadowRenderer;
        private SpriteRenderer faceRenderer;
        private TextMeshPro numberLabel;
        /// <summary>
        /// Resting scale set in Build; both animations scale from it and restore it at the end.
        /// </summary>
        private Vector3 baseScale;

        public void Build(float cellSize)
        {
            // Leaves an 8% gap between neighbouring tiles; for example, cellSize 1.5 gives a tile
            // scale of 1.38.
            baseScale = Vector3.one * cellSize * 0.92f;
            transform.localScale = baseScale;

            GameObject shadow = new GameObject("Shadow");
            shadow.transform.SetParent(transform, false);
            // The shadow is offset slightly right and down and pushed back in z, so it peeks out
            // below the face.
            shadow.transform.localPosition = new Vector3(0.02f, -0.05f, 0.05f);
            shadow.transform.localScale = new Vector3(1.02f, 1.02f, 1f);
            shadowRenderer = shadow.AddComponent<SpriteRenderer>();
            shadowRenderer.sprite = BeveledSpriteFactory.CreateShadowSprite();
            shadowRenderer.color = new Color(0, 0, 0, 0.18f);
            shadowRenderer.sortingOrder = 1;

            GameObject face = new GameObject("Face");
            face.transform.SetParent(transform, false);
            faceRenderer = face.AddComponent<SpriteRenderer>();
            faceRenderer.sprite = BeveledSpriteFactory.CreateFlatTileSprite();
            faceRenderer.sortingOrder = 2;

            GameObject numberObj = new GameObject("Number");
            numberObj.transform.SetParent(transform, false);
            // The label is pulled toward the camera in z, and its sorting order 4 puts it above
            // the face's 2.
            numberObj.transform.localPosition = new Vector3(0f, 0f, -0.1f);
            numberLabel = numberObj.AddComponent<TextMeshPro>();
            numberLabel.fontSize = 0.62f;
            numberLabel.alignment = TextAlignmentOptions.Center;
            numberLabel.color = Color.white;
            numberLabel.textWrappingMode = TextWrappingModes.NoWrap;
            numberLabel.fontStyle = FontStyles.Bold;
            numberLabel.sortingOrder = 4;
            // The label box is sized in tile-local units, so it scales along with the tile's own
            // scale.
            RectTransform numberRect = numberObj.GetComponent<RectTransform>();
            if (numberRect != null)
                numberRect.sizeDelta = new Vector2(1.4f, 1.4f);
        }

        public void SetTile(HeatTile tile)
        {
            // A null tile hides the view rather than clearing it.
            if (tile == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            Heat = tile.heat;
            faceRenderer.color = HeatTile.HeatColor(tile.heat);
            numberLabel.text = tile.heat.ToString();
            numberLabel.color = HeatTile.HeatNumberColor(tile.heat);
            // Restores the shadow that SetGhost hides, so a view reused after a preview looks like
            // a normal tile.
            if (shadowRenderer != null)
                shadowRenderer.color = new Color(0, 0, 0, 0.18f);
        }

        public void SetGhost(int previewHeat, bool legal)
        {
            gameObject.SetActive(true);
            Heat = previewHeat;
            Color face = HeatTile.HeatColor(previewHeat);
            // A legal preview is nearly opaque at alpha 0.92, while an illegal one drops to 0.40;
            // the number also turns a fixed red when illegal.
            faceRenderer.color = new Color(face.r, face.g, face.b, legal ? 0.92f : 0.40f);
            numberLabel.text = previewHeat.ToString();
            numberLabel.color = legal ? HeatTile.HeatNumberColor(previewHeat) : new Color(0.7f, 0.2f, 0.2f, 0.85f);
            if (shadowRenderer != null)
                shadowRenderer.color = new Color(0, 0, 0, 0f);
        }

        public IEnumerator PlacePulse()
        {
            float t = 0f;
            // The scale follows half a sine wave over 0.18 s, peaking at 1.16 times base scale at
            // t = 0.09 s (k = 0.5).
            while (t < 0.18f)
            {
                t += Time.deltaTime;
                float k = t / 0.18f;
                float scale = 1.0f + Mathf.Sin(k * Mathf.PI) * 0.16f;
                transform.localScale = baseScale * scale;
                yield return null;
            }
            transform.localScale = baseScale;
        }

        public IEnumerator ClearPop()
        {
            float t = 0f;
            Color startColor = faceRenderer.color;
            Color startLabelColor = numberLabel.color;
            // Over 0.35 s the tile grows to 1.4 times its size while the face and number fade to
            // alpha 0; for example, at t = 0.175 s the scale is 1.2 and the alpha is half its
            // starting value.
            while (t < 0.35f)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / 0.35f);
                float scale = Mathf.Lerp(1f, 1.4f, k);
                transform.localScale = baseScale * scale;
                faceRenderer.color = new Color(startColor.r, startColor.g, startColor.b, Mathf.Lerp(startColor.a, 0f, k));
                numberLabel.color = new Color(startLabelColor.r, startLabelColor.g, startLabelColor.b, Mathf.Lerp(startLabelColor.a, 0f, k));
                yield return null;
            }
            // After hiding, the scale and colours are reset so the pooled view looks correct the
            // next time SetTile activates it.
            gameObject.SetActive(false);
            transform.localScale = baseScale;
            faceRenderer.color = startColor;
            numberLabel.color = startLabelColor;
        }
    }
}
