/*
 * Plain holder for the colours and sizes of one dialog style, with no logic of its own. The fields
 * are public and have no initialisers, so an instance made with new keeps default values until
 * each field is assigned.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    /// <summary>Colours and sizes of the dialogs' UI style (SelleRixUiStyleProvider.Current).</summary>
    public class SelleRixUiPalette
    {
        public Color PanelBackground;
        public Color PanelBackgroundSemiTransparent;
        public Color ModalOverlay;
        public Color TitleText;
        public Color BodyText;
        public Color BodyTextDim;
        public Color WarningText;
        public Color ButtonBackground;
        public Color ButtonBackgroundHover;
        public Color ButtonBackgroundPressed;
        public Color ButtonBackgroundDisabled;
        public Color ButtonText;
        public Color ButtonBorder;
        public Color FieldBackground;
        public Color FieldBorder;
        public Color FieldText;
        /// <summary>
        /// The float fields are sizes rather than colours: one minimum button height and the font
        /// sizes per text role. Nothing here clamps them.
        /// </summary>
        public float ButtonMinHeightStandard;
        public float FontSizeTitle;
        public float FontSizeBody;
        public float FontSizeButton;
        public float FontSizeRadio;
        public float FontSizeTree;
        public float FontSizeMessage;
    }
}
