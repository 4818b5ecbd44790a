/*
 * Relays pointer clicks on this object to OnTap as screen-space pointer positions.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LordaTix.Voyage
{
    public sealed class AdventureWaterInput : MonoBehaviour, IPointerClickHandler
    {
        public Action<Vector2> OnTap;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks are dropped when no handler is assigned.
            OnTap?.Invoke(eventData.position);
        }
    }
}
