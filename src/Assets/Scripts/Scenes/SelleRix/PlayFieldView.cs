/*
 * Holds two pieces of play-field display logic, both driven by the game settings. The static
 * helper decides how a hex cell looks: whether it is read-only, which state picks its colors, and
 * whether it gets a target bullseye. It also loads the bullseye sprite. The MonoBehaviour applies
 * zoom and pan by moving and scaling its own transform. ConfigureViewport must run first, because
 * gestures and transform updates do nothing until the viewport is configured.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Presentation state of play-field cells (read-only, coloring, target markers).</summary>
    public static class PlayFieldPresentation
    {
        public const float TargetBullseyeLocalZ = -3f;
        public const int TargetBullseyeSortingOrder = 250;
        public const string TargetBullseyeResourcePath = "PlayField/target";
        /// <summary>Fallback resource path for the bullseye sprite.</summary>
        public const string TargetBullseyeResourcePathFallback = "PlayField/target_512x512";

        public static readonly Color TargetBullseyeTint = new Color(1f, 0f, 1f, 0.5f);

        /// <summary>
        /// Fixed states (Disabled, Source and the target states) are read-only everywhere. Other
        /// states depend on the settings, which default to Mark when null.
        /// </summary>
        public static bool IsReadOnly(Prefabs.HexaState state, Conf.GameSettings settings, bool isPlayField, bool isStrictConstructionLocked)
        {
            if (state == Prefabs.HexaState.Disabled || state == Prefabs.HexaState.Source || state == Prefabs.HexaState.Target
                || state == Prefabs.HexaState.FutureTarget || state == Prefabs.HexaState.TargetAchieved)
            {
                return true;
            }

            Conf.ContradictingCellTreatment contradicting = settings != null
                ? settings.ContradictingCellTreatment
                : Conf.ContradictingCellTreatment.Mark;
            Conf.BaselessCellTreatment baseless = settings != null
                ? settings.BaselessCellTreatment
                : Conf.BaselessCellTreatment.Mark;

            if (state == Prefabs.HexaState.Conflict)
            {
                // Off the play field, a conflicting cell is always read-only, whatever the
                // settings say.
                if (!isPlayField)
                {
                    return true;
                }

                return contradicting == Conf.ContradictingCellTreatment.Disable;
            }

            // While strict construction is locked and baseless cells are set to Disable, every
            // remaining state on the play field becomes read-only.
            if (isPlayField && isStrictConstructionLocked && baseless == Conf.BaselessCellTreatment.Disable)
            {
                return true;
            }

            return false;
        }

        /// <summary>Maps a cell state to the state used for its colors.</summary>
        public static Prefabs.HexaState VisualStateForColors(Prefabs.HexaState state, Conf.GameSettings settings, bool isPlayField, bool isStrictConstructionLocked)
        {
            // Off the play field, and for source or target states, the logical state is also the
            // color state.
            if (!isPlayField)
            {
                return state;
            }

            if (state == Prefabs.HexaState.Source || Prefabs.HexaScript.IsAnyTargetState(state))
            {
                return state;
            }

            bool hl = settings != null && settings.HighlightDisabledCells;

            Conf.ContradictingCellTreatment contradicting = settings != null
                ? settings.ContradictingCellTreatment
                : Conf.ContradictingCellTreatment.Mark;
            Conf.BaselessCellTreatment baseless = settings != null
                ? settings.BaselessCellTreatment
                : Conf.BaselessCellTreatment.Mark;

            bool contradictingDisabled = state == Prefabs.HexaState.Conflict && contradicting == Conf.ContradictingCellTreatment.Disable;
            bool strictDisable = isStrictConstructionLocked && baseless == Conf.BaselessCellTreatment.Disable;

            // Hidden disabled cells are drawn as None. Example: a Conflict cell with contradicting
            // set to Disable and highlighting off maps to None.
            if ((state == Prefabs.HexaState.Disabled || contradictingDisabled || strictDisable) && !hl)
            {
                return Prefabs.HexaState.None;
            }

            // With highlighting on, a strict-lock disable is shown as Disabled whatever the cell's
            // own state is. A plain Disabled cell falls through and keeps its state.
            if (strictDisable && hl)
            {
                return Prefabs.HexaState.Disabled;
            }

            // When contradictions are treated as Error, the Conflict coloring is suppressed and
            // the cell is drawn as None.
            if (state == Prefabs.HexaState.Conflict && contradicting == Conf.ContradictingCellTreatment.Error)
            {
                return Prefabs.HexaState.None;
            }

            return state;
        }

        /// <summary>
        /// Picks the state for a filled cell that has no grounding. It becomes Error only on the
        /// play field when baseless cells are set to Error; otherwise it stays SetAndUngrounded.
        /// </summary>
        public static Prefabs.HexaState UngroundedFilledState(Conf.GameSettings settings, bool isPlayField)
        {
            if (!isPlayField)
            {
                return Prefabs.HexaState.SetAndUngrounded;
            }

            Conf.BaselessCellTreatment baseless = settings != null ? settings.BaselessCellTreatment : Conf.BaselessCellTreatment.Mark;
            if (baseless != Conf.BaselessCellTreatment.Error)
            {
                return Prefabs.HexaState.SetAndUngrounded;
            }

            return Prefabs.HexaState.Error;
        }

        /// <summary>
        /// Tries the main resource path first, then the fallback path. Returns null if neither path
        /// gives a sprite.
        /// </summary>
        public static Sprite LoadTargetBullseyeSprite()
        {
            Sprite sprite = LoadSprite(TargetBullseyeResourcePath);
            if (sprite != null)
            {
                return sprite;
            }

            return LoadSprite(TargetBullseyeResourcePathFallback);
        }

        private static Sprite LoadSprite(string resourcePath)
        {
            Sprite sprite = Resources.Load<Sprite>(resourcePath);
            if (sprite != null)
            {
                return sprite;
            }

            // If a single-sprite load fails, the first sprite that LoadAll finds at the same path
            // is used, for example when the asset holds several sprites.
            Sprite[] all = Resources.LoadAll<Sprite>(resourcePath);
            if (all == null || all.Length == 0)
            {
                return null;
            }

            return all[0];
        }

        public static bool ShouldHideTargetNumber(Prefabs.HexaState state, Conf.GameSettings settings, bool isPlayField,
            GameModeType gameMode, bool targetReached = false, bool hasRequiredTargetValue = true)
        {
            if (!isPlayField)
            {
                return false;
            }

            if (state == Prefabs.HexaState.TargetAchieved || state == Prefabs.HexaState.TargetMutable
                || state == Prefabs.HexaState.FutureTarget)
            {
                return false;
            }

            if (state == Prefabs.HexaState.Target)
            {
                return false;
            }

            return false;
        }

        public static bool ShouldShowTargetBullseye(Prefabs.HexaState state, Conf.GameSettings settings, bool isPlayField,
            GameModeType gameMode, bool hasRequiredTargetValue = true)
        {
            if (!isPlayField)
            {
                return false;
            }

            // The creator and tutorial modes never show the bullseye. Elsewhere, only Target and
            // TargetMutable cells on the play field show it.
            if (gameMode == GameModeType.Hexcreator || gameMode == GameModeType.Tutorial)
            {
                return false;
            }

            if (state == Prefabs.HexaState.TargetMutable)
            {
                return true;
            }

            if (state == Prefabs.HexaState.Target)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// SelleRix play-field zoom/pan. Math in <see cref="PlayFieldViewMath"/>; applied to this <see cref="Transform"/>.
    /// </summary>
    public sealed class PlayFieldView : MonoBehaviour
    {
        public bool AllowUserGestures { get; set; } = true;

        /// <summary>
        /// The view maps layout coordinates to world coordinates as world = layoutOrigin*(1-scale)
        /// + offset + layout*scale. Scale 1 with offset zero is the identity.
        /// </summary>
        private float scale = 1f;
        private Vector2 offset = Vector2.zero;
        private Vector2 layoutOrigin;
        private float viewportHalfWidth = 1f;
        private float viewportHalfHeight = 1f;
        private float posZ;
        /// <summary>
        /// Stays false until ConfigureViewport runs. Until then, gestures are ignored and the
        /// transform is left alone.
        /// </summary>
        private bool configured;

        public float Scale { get { return scale; } }
        public Vector2 Offset { get { return offset; } }
        public bool IsZoomed { get { return PlayFieldViewMath.IsZoomed(scale); } }

        public void ConfigureViewport(float left, float bottom, float right, float top)
        {
            // Width and height are kept at 0.01 or more, so a reversed or empty rectangle still
            // gives positive half sizes. Example: left -5, right 5 gives a half width of 5 and an
            // origin x of 0.
            float width = Mathf.Max(0.01f, right - left);
            float height = Mathf.Max(0.01f, top - bottom);
            viewportHalfWidth = width * 0.5f;
            viewportHalfHeight = height * 0.5f;
            layoutOrigin = new Vector2((left + right) * 0.5f, (bottom + top) * 0.5f);
            // Captures the current z so that later transform updates keep the field's depth.
            posZ = transform.position.z;
            configured = true;
            ApplyTransform();
        }

        public void SetView(float newScale, Vector2 newOffset)
        {
            // Offset clamping depends on the new scale, so the scale must be clamped first.
            scale = PlayFieldViewMath.ClampScale(newScale);
            offset = PlayFieldViewMath.ClampOffset(newOffset, scale, viewportHalfWidth, viewportHalfHeight);
            ApplyTransform();
        }

        public void ResetView()
        {
            scale = 1f;
            offset = Vector2.zero;
            ApplyTransform();
        }

        public void ApplyPinch(float scaleFactor, Vector3 worldCentroid)
        {
            if (!AllowUserGestures || !configured)
            {
                return;
            }

            if (scaleFactor <= 0f)
            {
                return;
            }

            // The centroid is converted with the old scale before scale is replaced. Doing this
            // after the change would anchor the zoom at the wrong layout point.
            Vector2 layoutCentroid = WorldToLayout(worldCentroid);
            float newScale = PlayFieldViewMath.ClampScale(scale * scaleFactor);
            Vector2 worldAnchor = new Vector2(worldCentroid.x, worldCentroid.y);
            scale = newScale;
            // Solves for the offset that keeps the layout point under the fingers fixed. Example:
            // origin (0,0), scale 1, centroid (1,0), factor 2: the offset becomes (-1,0), and
            // layout (1,0) still maps to world (1,0). The clamp that follows may shift this.
            offset = worldAnchor - layoutCentroid * scale - layoutOrigin * (1f - scale);
            offset = PlayFieldViewMath.ClampOffset(offset, scale, viewportHalfWidth, viewportHalfHeight);
            ApplyTransform();
        }

        public void ApplyPan(Vector2 worldDelta)
        {
            if (!AllowUserGestures || !configured)
            {
                return;
            }

            // Panning applies only while zoomed. At base scale the field stays put.
            if (!IsZoomed)
            {
                return;
            }

            offset = PlayFieldViewMath.ClampOffset(offset + worldDelta, scale, viewportHalfWidth, viewportHalfHeight);
            ApplyTransform();
        }

        public Vector2 WorldToLayout(Vector3 worldPos)
        {
            // Returns the raw xy when unconfigured or when the scale is near zero, which avoids
            // dividing by zero.
            if (!configured || Mathf.Abs(scale) < 0.0001f)
            {
                return new Vector2(worldPos.x, worldPos.y);
            }

            // This is the inverse of the mapping applied in ApplyTransform.
            return (new Vector2(worldPos.x, worldPos.y) - offset - layoutOrigin * (1f - scale)) / scale;
        }

        private void ApplyTransform()
        {
            if (!configured)
            {
                return;
            }

            // At scale 2 with layoutOrigin (2,0) and no offset, the transform moves to (-2,0).
            // Layout (2,0) then still lands on (2,0), so the zoom centers on the viewport.
            Vector2 worldOrigin = layoutOrigin * (1f - scale) + offset;
            transform.position = new Vector3(worldOrigin.x, worldOrigin.y, posZ);
            transform.localScale = new Vector3(scale, scale, 1f);
        }
    }
}
