using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Общие параметры шрифта строки сообщения/прогресса, чтобы game-bar и edit-bar визуально
    /// совпадали: один диапазон auto-fit, одинаковый резерв края, одинаковый тултип при переполнении.
    /// </summary>
    public static class GameMessageBarTextFit
    {
        /// <summary>Базовый верхний размер auto-fit до масштаба десктопных настроек.</summary>
        public const float FontSizeMaxBase = 22f;

        /// <summary>Базовый минимальный размер auto-fit до масштаба десктопных настроек.</summary>
        public const float FontSizeMinBase = 16f;

        /// <summary>
        /// Базовый размер кода позиции и представления до масштаба.
        /// </summary>
        public const float RepresentationCodeFontSizeBase = 16f;

        public const float LevelExpressionFontSizeMin = 8f;

        /// <summary>
        /// Доля ширины центрального края, в который должно помещаться текущее сообщение,
        /// без перехода на горизонтальный скролл.
        /// </summary>
        public const float MessageZoneWidthPercent = 0.75f;

        /// <summary>
        /// Начало зоны, в которой полностью помещается строка прогресса выполнения.
        /// </summary>
        public const float ProgressZoneStartPercent = 0.75f;

        /// <summary>
        /// Конец зоны прогресса выполнения.
        /// </summary>
        public const float ProgressZoneEndPercent = 1f;

        /// <summary>
        /// Доля ширины центрального края у каждой границы, в которой прокрутка не активирует авто-повтор.
        /// </summary>
        public const float EdgeZoneWidthPercent = 0.1f;

        /// <summary>
        /// Доля длины всего центрального края, которую перемещает один клик по стрелке.
        /// </summary>
        public const float ScrollStepNormalized = 0.25f;

        /// <summary>Минимальная ширина выпадающего списка представления.</summary>
        public const float RepresentationDropdownMinWidth = 108f;

        /// <summary>Базовая высота пункта выпадающего списка представления.</summary>
        public const float RepresentationDropdownItemHeightBase = 26f;

        /// <summary>Минимальная ширина тултипа представления.</summary>
        public const float RepresentationTooltipWidth = 280f;

        /// <summary>Длительность показа краткого информационного тултипа, сек.</summary>
        public const float InfoTooltipVisibleSeconds = 4f;

        /// <summary>
        /// Средняя ширина знакоместа представления в долях размера шрифта.
        /// </summary>
        public const float AverageRepresentationGlyphWidthEm = 0.55f;

        /// <summary>
        /// Предпочитаемая доля ширины приложения для тултипа представления;
        /// не меньше <see cref="RepresentationTooltipWidth"/>.
        /// </summary>
        public const float RepresentationTooltipWidthFraction = 0.55f;

        /// <summary>Зарезервированный вертикальный интервал пункта выпадающего списка, сверх символа.</summary>
        public const float RepresentationDropdownItemVerticalPadding = 4f;

        public static float ScaledFontSizeMax()
        {
            return MobileUiFontScale.ScaledTmpFontSize(FontSizeMaxBase);
        }

        public static float ScaledFontSizeMin()
        {
            return MobileUiFontScale.ScaledTmpFontSize(FontSizeMinBase);
        }

        public static float RepresentationCodeFontSize()
        {
            return MobileUiFontScale.ScaledTmpFontSize(RepresentationCodeFontSizeBase);
        }

        public static float RepresentationTooltipFontSize()
        {
            return RepresentationCodeFontSize();
        }

        public static float RepresentationTooltipMaxWidth(float appWidth)
        {
            float relative = Mathf.Max(1f, appWidth) * RepresentationTooltipWidthFraction;
            return Mathf.Max(RepresentationTooltipWidth, relative);
        }

        public static float RepresentationDropdownItemHeight(float fontSize)
        {
            return Mathf.Max(ScaledFontSizeMin(), fontSize)
                + RepresentationDropdownItemVerticalPadding;
        }

        /// <summary>Базовый текст, цвет и перенос (не переопределяет auto-fit диапазон).</summary>
        public static void ApplyBaseTextStyle(TMP_Text tmp)
        {
            if (tmp == null)
            {
                return;
            }

            if (tmp.font == null && TMP_Settings.defaultFontAsset != null)
            {
                tmp.font = TMP_Settings.defaultFontAsset;
            }

            tmp.color = SelleRixUiTheme.ButtonText;
            tmp.alignment = TextAlignmentOptions.MidlineLeft;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Overflow;
        }

        /// <summary>
        /// Размер шрифта подписи (Label1, Label2): берётся пользовательский размер и ограничивается
        /// высотой control-а, чтобы лейбл не выскакивал за его границы. При неизмеренном (0) или
        /// фиктивном (-1) значении высоты размер не ограничивается.
        /// </summary>
        public static float CaptionFontSizeForControlHeight(float preferredFontSize, float controlHeight)
        {
            float baseSize = Mathf.Max(8f, preferredFontSize);
            if (controlHeight < 1f)
            {
                return baseSize;
            }

            float heightSize = Mathf.Max(8f, controlHeight * 0.85f);
            return Mathf.Min(baseSize, heightSize);
        }

        /// <summary>
        /// Подпись представления числа: auto-fit от заданного размера до 8,
        /// выравнивание задаётся вызывающим (правый край Label1 / левый край Label2).
        /// </summary>
        public static void ApplyRepresentationCaptionStyle(
            TMP_Text tmp,
            TextAlignmentOptions alignment,
            float fontSize)
        {
            if (tmp == null)
            {
                return;
            }

            ApplyBaseTextStyle(tmp);
            float size = Mathf.Max(8f, fontSize);
            tmp.enableAutoSizing = true;
            tmp.fontSizeMax = size;
            tmp.fontSizeMin = 8f;
            tmp.fontSize = size;

            tmp.alignment = alignment;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Ellipsis;
            tmp.raycastTarget = false;
            tmp.margin = Vector4.zero;
        }

        /// <summary>
        /// Дробное выражение уровня: auto-fit от заданного размера до
        /// <see cref="LevelExpressionFontSizeMin"/>, без многоточия.
        /// </summary>
        public static void ApplyLevelExpressionStyle(
            TMP_Text tmp,
            TextAlignmentOptions alignment,
            float preferredFontSize)
        {
            if (tmp == null)
            {
                return;
            }

            ApplyBaseTextStyle(tmp);
            float size = Mathf.Max(LevelExpressionFontSizeMin, preferredFontSize);
            tmp.enableAutoSizing = true;
            tmp.fontSizeMax = size;
            tmp.fontSizeMin = LevelExpressionFontSizeMin;
            tmp.fontSize = size;

            tmp.alignment = alignment;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Overflow;
            tmp.raycastTarget = false;
            tmp.margin = Vector4.zero;
        }

        /// <summary>Компактный фиксированный шрифт для пунктов списка представления.</summary>
        public static void ApplyRepresentationDropdownItemStyle(
            TMP_Text tmp,
            TextAlignmentOptions alignment,
            float fontSize)
        {
            ApplyRepresentationCodeStyle(
                tmp,
                alignment,
                fontSize,
                TextOverflowModes.Overflow);
        }

        /// <summary>
        /// Код позиции и представления чисел: фиксированный шрифт (не меньше 10) без авто-размера;
        /// выравнивание и режим переполнения задаёт вызывающий.
        /// </summary>
        public static void ApplyRepresentationCodeStyle(
            TMP_Text tmp,
            TextAlignmentOptions alignment,
            float fontSize,
            TextOverflowModes overflow)
        {
            if (tmp == null)
            {
                return;
            }

            ApplyBaseTextStyle(tmp);
            float size = Mathf.Max(10f, fontSize);
            tmp.enableAutoSizing = false;
            tmp.fontSize = size;
            tmp.fontSizeMin = size;
            tmp.fontSizeMax = size;

            tmp.alignment = alignment;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = overflow;
            tmp.raycastTarget = false;
            tmp.margin = Vector4.zero;
        }

        /// <summary>Нужна ли горизонтальная прокрутка: предпочитаемая ширина больше видимой с учётом допуска.</summary>
        public static bool NeedsHorizontalScroll(float preferredWidth, float viewportWidth, float epsilon = 1f)
        {
            return preferredWidth > viewportWidth + epsilon;
        }

        public static void ApplyAutoSizeRange(TMP_Text tmp)
        {
            if (tmp == null)
            {
                return;
            }

            ApplyBaseTextStyle(tmp);
            tmp.enableAutoSizing = true;
            tmp.fontSizeMax = ScaledFontSizeMax();
            tmp.fontSizeMin = ScaledFontSizeMin();
        }

        public static void LockToMinFontSize(TMP_Text tmp)
        {
            if (tmp == null)
            {
                return;
            }

            ApplyBaseTextStyle(tmp);
            tmp.enableAutoSizing = false;
            tmp.fontSize = ScaledFontSizeMin();
        }
    }
}
