using Assets.Scripts.Scenes.SelleRix.Ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// A "Manage games" drop target (folder row, game row, Sharing / QR / Field zone): reports pointer
    /// hover and drop during a transfer to its host and tints its graphic while it is the hovered target.
    /// </summary>
    public sealed class UserGamesDropTarget : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDropHandler
    {
        public UserGamesTransferTargetKind TargetKind;
        /// <summary>Folder path of a folder row; file path of a game row; null for the zones.</summary>
        public string FolderPath;
        public IUserGamesDragHost Host;
        public Image TargetGraphic;

        private bool highlighted;
        private Color restColor;

        public void SetHighlighted(bool on)
        {
            if (TargetGraphic == null || on == highlighted)
                return;
            highlighted = on;
            if (on)
            {
                restColor = TargetGraphic.color;
                TargetGraphic.color = SelleRixUiStyleProvider.Current.ButtonBackgroundHover;
            }
            else
            {
                TargetGraphic.color = restColor;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Host?.SetDropHover(this, true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Host?.SetDropHover(this, false);
        }

        public void OnDrop(PointerEventData eventData)
        {
            Host?.CompleteDrop(TargetKind, FolderPath);
        }
    }
}
