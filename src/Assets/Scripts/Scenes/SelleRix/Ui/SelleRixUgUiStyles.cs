/*
 * Applies colors from the current palette to uGUI and TextMeshPro components, and builds the
 * procedural sprites those components use. Every Apply method reads the palette through P at the
 * moment it is called. A component styled before the palette changes keeps its old colors until it
 * is styled again. Each Apply method returns without effect on a null argument. Each generated
 * texture and sprite is marked HideAndDontSave, so it is not saved with a scene and is not
 * released by unused-asset cleanup. The solid, circle and ring sprites are cached in static fields
 * and reused while their Unity objects are alive.
 */
using Assets.Scripts.Conf;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    /// <summary>
    /// Shared visual defaults for UI.
    /// </summary>
    public static class SelleRixUgUiStyles
    {
        /// <summary>
        /// Lazily created 1x1 white sprite shared by every ApplySolidFill call; the Image color
        /// supplies the visible fill.
        /// </summary>
        private static Sprite solidWhiteSprite;

        /// <summary>
        /// Filled-circle sprites keyed by diameter in pixels.
        /// </summary>
        private static readonly Dictionary<int, Sprite> filledCircleSprites = new Dictionary<int, Sprite>();

        /// <summary>
        /// Ring sprites keyed by the (diameter, thickness) pair, so two thicknesses at the same
        /// size get separate textures.
        /// </summary>
        private static readonly Dictionary<(int, int), Sprite> circleRingSprites = new Dictionary<(int, int), Sprite>();

        /// <summary>
        /// Evaluated on every access, so styling always uses whatever palette ApplyStyleCode last
        /// installed.
        /// </summary>
        private static SelleRixUiPalette P => SelleRixUiStyleProvider.Current;


        public static void ApplyPanelBackground(Image image)
        {
            if (image == null)
            {
                return;
            }

            image.color = P.PanelBackground;
        }

        public static void ApplyPanelBackground(SpriteRenderer spriteRenderer)
        {
            if (spriteRenderer == null)
            {
                return;
            }

            spriteRenderer.color = P.PanelBackground;
        }

        public static void ApplySolidFill(Image image, Color color)
        {
            if (image == null)
            {
                return;
            }

            // The white sprite makes the Image render as flat color whatever sprite it had before,
            // and Simple stops sliced or tiled settings from an earlier sprite from applying.
            image.sprite = GetSolidWhiteSprite();
            image.type = Image.Type.Simple;
            image.color = color;
        }

        private static Sprite GetSolidWhiteSprite()
        {
            // Rebuilds only when the sprite was never made or its Unity object has been destroyed.
            if (IsAlive(solidWhiteSprite))
            {
                return solidWhiteSprite;
            }

            Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.hideFlags = HideFlags.HideAndDontSave;
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();
            // Pivot is centered, and a pixels-per-unit of 1 makes the single pixel span one unit.
            solidWhiteSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
            solidWhiteSprite.hideFlags = HideFlags.HideAndDontSave;
            return solidWhiteSprite;
        }

        /// <summary>
        /// Filled circle suitable for round toggle handles and indicators.
        /// </summary>
        public static Sprite GetFilledCircleSprite(int diameter = 32)
        {
            // A hit needs both a cache entry and a live object; a destroyed entry is regenerated
            // and overwritten further down.
            if (filledCircleSprites.TryGetValue(diameter, out Sprite cached) && IsAlive(cached))
            {
                return cached;
            }

            Texture2D texture = new Texture2D(diameter, diameter, TextureFormat.RGBA32, false);
            texture.hideFlags = HideFlags.HideAndDontSave;
            // Centers sit between pixel indices. For diameter 32, center and outerRadius are both
            // 15.5. Pixel (0,15) lies at about 15.51 and stays clear, while (1,15) lies at about
            // 14.51 and is white. Every pixel is either fully white or fully clear, so the edge is
            // hard.
            float center = (diameter - 1) * 0.5f;
            float outerRadius = diameter * 0.5f - 0.5f;
            for (int y = 0; y < diameter; y++)
            {
                for (int x = 0; x < diameter; x++)
                {
                    float dx = x - center;
                    float dy = y - center;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    texture.SetPixel(x, y, dist <= outerRadius ? Color.white : Color.clear);
                }
            }
            texture.Apply();

            // Pixels-per-unit equals the diameter, so the sprite is one unit across at any
            // resolution.
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, diameter, diameter), new Vector2(0.5f, 0.5f), diameter);
            sprite.hideFlags = HideFlags.HideAndDontSave;
            filledCircleSprites[diameter] = sprite;
            return sprite;
        }

        /// <summary>
        /// 9-sliced capsule suitable for wide toggle tracks where the corners stay round while the
        /// middle stretches.
        /// </summary>
        public static Sprite GetSlicedCapsuleSprite(int diameter = 64)
        {
            // Reuses the cached circle texture. Unlike the other getters, this method creates and
            // returns a new Sprite on every call.
            Sprite circle = GetFilledCircleSprite(diameter);
            // A border of half the diameter on every side leaves no center region: for 64, each
            // side gets 32 pixels, so the four quarter circles stay fixed while the edge strips
            // stretch.
            float border = diameter * 0.5f;
            Sprite sliced = Sprite.Create(
                circle.texture,
                new Rect(0f, 0f, diameter, diameter),
                new Vector2(0.5f, 0.5f),
                diameter,
                0,
                SpriteMeshType.FullRect,
                new Vector4(border, border, border, border));
            sliced.hideFlags = HideFlags.HideAndDontSave;
            return sliced;
        }

        /// <summary>
        /// Ring (disc with a transparent hole) suitable for focus indicators that
        /// hug a circular button.
        /// </summary>
        public static Sprite GetCircleRingSprite(int diameter = 32, int thickness = 3)
        {
            var key = (diameter, thickness);
            if (circleRingSprites.TryGetValue(key, out Sprite cached) && IsAlive(cached))
            {
                return cached;
            }

            Texture2D texture = new Texture2D(diameter, diameter, TextureFormat.RGBA32, false);
            texture.hideFlags = HideFlags.HideAndDontSave;
            // Pixels whose distance falls between innerRadius and outerRadius inclusive are white.
            // For 32 and 3, that band runs from 12.5 to 15.5. When thickness is at least
            // outerRadius, innerRadius is zero or below and the result is a filled disc.
            float center = (diameter - 1) * 0.5f;
            float outerRadius = diameter * 0.5f - 0.5f;
            float innerRadius = outerRadius - thickness;
            for (int y = 0; y < diameter; y++)
            {
                for (int x = 0; x < diameter; x++)
                {
                    float dx = x - center;
                    float dy = y - center;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    bool inRing = dist <= outerRadius && dist >= innerRadius;
                    texture.SetPixel(x, y, inRing ? Color.white : Color.clear);
                }
            }
            texture.Apply();

            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, diameter, diameter), new Vector2(0.5f, 0.5f), diameter);
            sprite.hideFlags = HideFlags.HideAndDontSave;
            circleRingSprites[key] = sprite;
            return sprite;
        }

        /// <summary>
        /// Object resolves to UnityEngine.Object here, whose overloaded != also treats destroyed
        /// objects as null.
        /// </summary>
        private static bool IsAlive(Object obj)
        {
            return obj != null;
        }

        public static void ApplyActionButton(Button button)
        {
            if (button == null)
            {
                return;
            }

            // Prefers the button's target graphic and falls back to an Image on the same
            // GameObject. With neither, only the ColorBlock and the label are updated.
            Image background = button.targetGraphic as Image;
            if (background == null)
            {
                background = button.GetComponent<Image>();
            }

            if (background != null)
            {
                background.color = P.ButtonBackground;
            }

            // ColorBlock is a struct, so it is copied, edited and assigned back. The selected
            // state reuses the normal background, so keyboard selection looks the same as rest.
            ColorBlock colors = button.colors;
            colors.normalColor = P.ButtonBackground;
            colors.highlightedColor = P.ButtonBackgroundHover;
            colors.pressedColor = P.ButtonBackgroundPressed;
            colors.selectedColor = P.ButtonBackground;
            colors.disabledColor = P.ButtonBackgroundDisabled;
            button.colors = colors;

            // Only the first TextMeshProUGUI found on the button or its active children is
            // recolored.
            TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null)
            {
                label.color = P.ButtonText;
            }
        }

        /// <summary>
        /// Keeps keyboard/gamepad selection from tinting selectables differently from their normal state.
        /// </summary>
        public static void SuppressKeyboardSelectionTint(Selectable selectable)
        {
            if (selectable == null)
            {
                return;
            }

            ColorBlock cb = selectable.colors;
            // The selected state copies whatever normal color is already set, so call this after
            // any method that sets normalColor.
            cb.selectedColor = cb.normalColor;
            selectable.colors = cb;
        }

        public static void ApplyTitleLabel(TextMeshProUGUI tmp)
        {
            if (tmp == null)
            {
                return;
            }

            tmp.color = P.TitleText;
        }

        public static void ApplyBodyLabel(TextMeshProUGUI tmp)
        {
            if (tmp == null)
            {
                return;
            }

            tmp.color = P.BodyText;
        }

        public static void SetWordWrapping(TextMeshProUGUI tmp, bool enable)
        {
            if (tmp == null)
            {
                return;
            }

            // Normal wraps at the rect width; NoWrap keeps each line unbroken.
            tmp.textWrappingMode = enable ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }

        public static void ApplyWarningLabel(TextMeshProUGUI tmp)
        {
            if (tmp == null)
            {
                return;
            }

            tmp.color = P.WarningText;
        }

        public static void ApplyInputField(TMP_InputField inputField, Image focusBorder = null)
        {
            if (inputField == null)
            {
                return;
            }

            Image field = inputField.targetGraphic as Image;
            if (field == null)
            {
                field = inputField.GetComponent<Image>();
            }

            if (field != null)
            {
                field.color = P.FieldBackground;
            }

            if (inputField.textComponent != null)
            {
                inputField.textComponent.color = P.FieldText;
                // Uses TMP's default font asset only when none is assigned, then gives the text a
                // material from its font if it has none.
                if (inputField.textComponent.font == null && TMP_Settings.defaultFontAsset != null)
                {
                    inputField.textComponent.font = TMP_Settings.defaultFontAsset;
                }

                if (inputField.textComponent.font != null && inputField.textComponent.fontSharedMaterial == null)
                {
                    inputField.textComponent.fontSharedMaterial = inputField.textComponent.font.material;
                }
            }

            TextMeshProUGUI placeholder = inputField.placeholder as TextMeshProUGUI;
            if (placeholder != null)
            {
                placeholder.color = P.BodyTextDim;
            }

            // Visible white text cursor with a custom width, blink rate and selection tint.
            inputField.customCaretColor = true;
            inputField.caretColor = new Color(1f, 1f, 1f, 1f);
            // Width is 3 × scale ÷ 2, rounded, and never below 3. A scale of 4 gives 6, while a
            // scale of 1 gives 1.5, which rounds to 2 and is clamped to 3.
            inputField.caretWidth = Mathf.Max(3, Mathf.RoundToInt(3f * MobileUiDpiScale.ComputeScale() / 2f));
            inputField.caretBlinkRate = 0.85f;
            inputField.selectionColor = new Color(0.35f, 0.55f, 0.95f, 0.45f);

            // Keep the last committed text visible once the user finishes editing.
            inputField.resetOnDeActivation = false;

            // Without an explicit viewport, the text component's parent RectTransform is used as
            // the area the text scrolls within.
            if (inputField.textViewport == null && inputField.textComponent != null)
            {
                RectTransform parent = inputField.textComponent.rectTransform.parent as RectTransform;
                if (parent != null)
                {
                    inputField.textViewport = parent;
                }
            }

            if (focusBorder != null)
            {
                // Sets only the resting border color; focus changes come from
                // WireInputFieldFocusBorder.
                focusBorder.color = P.FieldBorder;
            }
        }

        public static void WireInputFieldFocusBorder(TMP_InputField inputField, Image focusBorder)
        {
            if (inputField == null || focusBorder == null)
            {
                return;
            }

            // Listeners are added rather than replaced, so each call adds another pair. The
            // focused color is a fixed light blue that ignores the palette, while deselect reads
            // the palette at event time.
            inputField.onSelect.AddListener(_ => focusBorder.color = new Color(0.75f, 0.88f, 1f, 1f));
            inputField.onDeselect.AddListener(_ => focusBorder.color = P.FieldBorder);
        }

        public static void ApplyDropdown(TMP_Dropdown dropdown)
        {
            if (dropdown == null)
            {
                return;
            }

            Image dropImage = dropdown.targetGraphic as Image;
            if (dropImage != null)
            {
                dropImage.color = P.FieldBackground;
            }

            if (dropdown.captionText != null)
            {
                dropdown.captionText.color = P.FieldText;
            }

            // Without a template, only the closed control is tinted.
            if (dropdown.template == null)
            {
                return;
            }

            // Tint the template's Viewport and item surfaces too so the open panel reads as part
            // of the dialog.
            Image templatePanel = dropdown.template.Find("Viewport")?.GetComponent<Image>();
            if (templatePanel != null)
            {
                templatePanel.color = P.FieldBackground;
            }

            // Paths and names match TMP's default dropdown hierarchy; if any object is renamed,
            // that step is silently skipped. Options cloned from this item when the list opens
            // inherit these colors.
            Transform itemTransform = dropdown.template.Find("Viewport/Content/Item");
            if (itemTransform != null)
            {
                Image itemBg = itemTransform.Find("Item Background")?.GetComponent<Image>();
                if (itemBg != null)
                {
                    itemBg.color = P.FieldBackground;
                }

                TextMeshProUGUI itemLabel = itemTransform.Find("Item Label")?.GetComponent<TextMeshProUGUI>();
                if (itemLabel != null)
                {
                    itemLabel.color = P.FieldText;
                }
            }
        }
    }
}
