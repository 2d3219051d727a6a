/*
 * Builds a clear-team button under a parent by copying a template's geometry, button colours and
 * graphics, tinted with a team colour through HudStyle. Create returns null when there is no
 * template or no RectTransform to copy. Otherwise it creates the root through HudStyle.Rect and
 * configures it inside a try block. If any step throws, the root is destroyed and the exception is
 * rethrown, so no half-built button stays in the hierarchy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Dorberel.FourTeams
{
    internal static class HudClear
    {
        /// CLEAR button built from a template: an invisible hit area takes the template's button colours and
        /// the template's graphics are cloned in the team colour.
        internal static Button Create(HudStyle style, Transform parent, GameObject template, Transform header,
            Vector2 origin, int nativeTeam, Color teamColor)
        {
            if (template == null) return null;
            RectTransform source = template.transform as RectTransform;
            // Falls back to the first RectTransform among the template's children, inactive ones
            // included, when the template's own transform is not one.
            if (source == null) source = template.GetComponentInChildren<RectTransform>(true);
            if (source == null) return null;

            Selectable sourceButton = template.GetComponentInChildren<Selectable>(true);
            RectTransform root = HudStyle.Rect(parent, "ClearTeam", source, header, origin);
            try
            {
                style.FollowRect(root, source, header);
                Image hit = root.gameObject.AddComponent<Image>();
                hit.color = Color.clear;
                hit.raycastTarget = true;
                Button button = root.gameObject.AddComponent<Button>();
                button.targetGraphic = hit;
                // Without a source Selectable the button keeps default colours and no transition.
                button.transition = Selectable.Transition.None;
                if (sourceButton != null)
                {
                    button.colors = sourceButton.colors;
                    button.spriteState = sourceButton.spriteState;
                    // SpriteSwap becomes ColorTint, so the copied colours drive state feedback;
                    // other transitions are kept as they are.
                    button.transition = sourceButton.transition == Selectable.Transition.SpriteSwap
                        ? Selectable.Transition.ColorTint : sourceButton.transition;
                }

                foreach (Graphic graphic in template.GetComponentsInChildren<Graphic>(true))
                {
                    Graphic clone = style.Graphic(root, graphic, source, source.rect.center, nativeTeam, teamColor, true);
                    // The clone of the template's target graphic takes over as the tint target; if
                    // none matches, the transparent hit image stays the target.
                    if (sourceButton != null && graphic == sourceButton.targetGraphic && clone != null)
                        button.targetGraphic = clone;
                }
                return button;
            }
            catch
            {
                UnityEngine.Object.Destroy(root.gameObject);
                throw;
            }
        }
    }
}
