using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Makes a "Manage games" zone (Sharing clipboard, Field content) draggable: a press starts a hold
    /// on the host, which arms the drag after the hold time; release and cancel end it.
    /// </summary>
    public sealed class UserGamesDragSource : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, ICancelHandler
    {
        public UserGamesTransferSourceKind SourceKind;
        public IUserGamesDragHost Host;
        public Image Highlight;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (Host == null)
                return;
            bool canArm = UserGamesTapDragClassifier.CanArmDrag(SourceKind, false, Host.CanBeginFieldDrag);
            Host.OnHoldPressBegan(SourceKind, null, null, eventData.position, canArm, Highlight);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Host?.OnHoldPressEnded(eventData.position);
        }

        public void OnCancel(BaseEventData eventData)
        {
            Host?.OnHoldPressCancelled();
        }
    }
}
