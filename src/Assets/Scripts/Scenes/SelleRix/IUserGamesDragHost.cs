using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// The "Manage games" panel as seen by its rows, drag sources and drop targets: they report
    /// pointer holds, hovers and drops to it.
    /// </summary>
    public interface IUserGamesDragHost
    {
        bool IsTransferActive { get; }
        UserGamesTransferSourceKind ActiveSource { get; }
        /// <summary>True when the play field holds something that can be dragged out (saved, shared).</summary>
        bool CanBeginFieldDrag { get; }

        void OnHoldPressBegan(
            UserGamesTransferSourceKind source,
            string storageFilePath,
            NodeInfo node,
            Vector2 screenPos,
            bool canArm,
            Image highlight);

        void OnHoldPressEnded(Vector2 screenPos);

        void OnHoldPressCancelled();

        void SetDropHover(UserGamesDropTarget target, bool hovered);

        void CompleteDrop(UserGamesTransferTargetKind target, string folderPath);
    }
}
