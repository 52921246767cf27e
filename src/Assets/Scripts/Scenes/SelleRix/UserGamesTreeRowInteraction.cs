/*
 * Forwards pointer down, pointer up and cancel on a file or folder row to its drag host, which
 * runs the tap-hold-drag logic. On press the row picks the storage folder or file source kind and
 * asks the classifier whether a drag may be armed, with protected roots flagged. It then passes
 * the position, the node and the row's Image to the host.
 */
using Assets.Scripts.Conf;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Attaches to file/folder rows; pointer down/up drive tap–hold–drag.</summary>
    public sealed class UserGamesTreeRowInteraction : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, ICancelHandler
    {
        public NodeInfo Node;
        public IUserGamesDragHost Host;

        public void OnPointerDown(PointerEventData eventData)
        {
            // Without a host or a node the press is ignored. Up and cancel are skipped only when
            // the host is missing.
            if (Host == null || Node == null) return;
            var source = Node.IsFolder
                ? UserGamesTransferSourceKind.StorageFolder
                : UserGamesTransferSourceKind.StorageFile;
            bool canArm = UserGamesTapDragClassifier.CanArmDrag(
                source,
                Node.IsFolder,
                canArmZone: true,
                isProtectedRoot: StringStoreOps.IsProtectedRoot(Node.FullPath));
            Host.OnHoldPressBegan(source, Node.FullPath, Node, eventData.position, canArm, GetComponent<Image>());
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
