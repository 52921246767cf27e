/*
 * Routes Escape, Tab, Enter, arrow keys and the mouse wheel to whichever dialog scope was
 * activated most recently. The hub is one MonoBehaviour on the EventSystem's GameObject and keeps
 * a stack of scopes. Each frame it looks only at the top scope and dispatches keys to it in a
 * fixed priority. A scope sits on a dialog root, holds the selectables and ScrollRects the dialog
 * registers, pushes itself on Activate and pops itself on Deactivate or OnDisable. Initial focus
 * waits until a frame after activation, and Enter is ignored on the activation frame itself.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    /// <summary>Global Tab/submit/directional/wheel routing.</summary>
    public sealed class SelleRixDialogInputHub : MonoBehaviour
    {
        /// <summary>
        /// Set by EnsureExists; every static member reaches the stack through this single hub.
        /// </summary>
        private static SelleRixDialogInputHub instance;
        /// <summary>
        /// The last element receives input. Push keeps duplicates out, and Pop can remove a scope
        /// from any position.
        /// </summary>
        private readonly List<SelleRixDialogInputScope> scopeStack = new List<SelleRixDialogInputScope>();

        /// <summary>
        /// A scope that was destroyed or disabled still counts here until Update pops it.
        /// </summary>
        public static bool HasActiveScope => instance != null && instance.scopeStack.Count > 0;

        /// <summary>
        /// Reuses the current EventSystem's GameObject. If there is none, it creates one with an
        /// EventSystem and a StandaloneInputModule so selection and submit events work. Get-or-add
        /// keeps repeated calls from adding a second hub.
        /// </summary>
        public static void EnsureExists()
        {
            if (instance != null)
                return;

            var es = EventSystem.current;
            var host = es != null ? es.gameObject : new GameObject("EventSystem");

            if (es == null)
            {
                host.AddComponent<EventSystem>();
                host.AddComponent<StandaloneInputModule>();
            }

            instance = host.GetComponent<SelleRixDialogInputHub>();
            if (instance == null)
                instance = host.AddComponent<SelleRixDialogInputHub>();
        }

        /// <summary>
        /// Creates the hub on demand. Null and already-stacked scopes are ignored, so re-pushing
        /// never reorders the stack.
        /// </summary>
        internal static void Push(SelleRixDialogInputScope scope)
        {
            EnsureExists();
            if (scope == null || instance.scopeStack.Contains(scope))
                return;
            instance.scopeStack.Add(scope);
        }

        /// <summary>
        /// Does not create the hub. Removing from the middle leaves the top scope, and so the input
        /// target, unchanged.
        /// </summary>
        internal static void Pop(SelleRixDialogInputScope scope)
        {
            if (instance == null || scope == null)
                return;
            instance.scopeStack.Remove(scope);
        }

        private void Update()
        {
            if (scopeStack.Count == 0)
                return;

            var scope = scopeStack[scopeStack.Count - 1];
            // A dead top scope is dropped and input is skipped for this frame; the scope below
            // gets input from the next frame on. Only one stale entry is removed per frame.
            if (scope == null || !scope.isActiveAndEnabled)
            {
                scopeStack.RemoveAt(scopeStack.Count - 1);
                return;
            }

            // Runs before any key handling, so keys pressed on the frame focus arrives already act
            // on the new selection.
            scope.ApplyDeferredInitialFocusIfReady();

            // Escape takes precedence over every other key pressed in the same frame.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                scope.InvokeCancel();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Tab))
            {
                bool reverse = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                scope.MoveFocus(reverse);
                return;
            }

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // On the frame the scope was activated, Enter does nothing; from the next frame it
                // submits the focused control.
                if (scope.ShouldIgnoreSubmitKeys) return;
                scope.TrySubmitFocused();
                return;
            }

            // The scope's handler gets first refusal. If it declines, the arrow scrolls by one
            // wheel notch (+1 for up, -1 for down). If neither consumes it, handling falls through
            // to the later checks in the same frame.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                if (scope.TryHandleDirectionalKey(KeyCode.UpArrow))
                    return;
                if (TryScrollVertical(scope, 1f))
                    return;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                if (scope.TryHandleDirectionalKey(KeyCode.DownArrow))
                    return;
                if (TryScrollVertical(scope, -1f))
                    return;
            }

            // Left and Right only go to the handler; there is no scroll fallback.
            if (Input.GetKeyDown(KeyCode.LeftArrow) && scope.TryHandleDirectionalKey(KeyCode.LeftArrow))
                return;
            if (Input.GetKeyDown(KeyCode.RightArrow) && scope.TryHandleDirectionalKey(KeyCode.RightArrow))
                return;

            // Reached only when no earlier branch returned. A positive y raises
            // verticalNormalizedPosition, which scrolls toward the top.
            float scroll = Input.mouseScrollDelta.y;
            if (!Mathf.Approximately(scroll, 0f))
                TryScrollVertical(scope, scroll);
        }

        /// <summary>
        /// Priority: the rect under the pointer, then the rect containing focus, then the first
        /// registered rect that overflows.
        /// </summary>
        private static bool TryScrollVertical(SelleRixDialogInputScope scope, float delta)
        {
            if (scope.TryScrollUnderPointer(delta))
                return true;
            if (scope.TryScrollFocusedScrollRect(delta))
                return true;
            return scope.TryScrollFirstOverflow(delta);
        }
    }

    /// <summary>
    /// Attach's get-or-add plus DisallowMultipleComponent keep one scope per dialog root.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class SelleRixDialogInputScope : MonoBehaviour
    {
        /// <summary>
        /// Tab order is registration order. The list also decides whether the EventSystem's
        /// selection counts as this dialog's focus.
        /// </summary>
        private readonly List<Selectable> focusOrder = new List<Selectable>();
        /// <summary>
        /// Registration order decides which rect wins when several match a scroll request.
        /// </summary>
        private readonly List<ScrollRect> scrollRects = new List<ScrollRect>();
        private Selectable firstFocus;
        /// <summary>
        /// The last focus set by this scope; used when the EventSystem's selection is not one of
        /// the registered selectables.
        /// </summary>
        private Selectable focusedSelectable;
        private Action onCancel;
        private Func<KeyCode, bool> directionalKeyHandler;
        private bool isActive;
        /// <summary>
        /// -1 while inactive. It is compared with Time.frameCount to gate submit and deferred
        /// focus.
        /// </summary>
        private int activationFrame = -1;
        private bool pendingInitialFocus;

        public bool IsActive => isActive;
        public Selectable FocusedSelectable => focusedSelectable;

        /// <summary>True until <see cref="ApplyDeferredInitialFocusIfReady"/> runs on the frame after <see cref="Activate"/>.</summary>
        public bool ShouldIgnoreSubmitKeys => isActive && Time.frameCount == activationFrame;

        /// <summary>True if initial focus was requested at <see cref="Activate"/> but not applied yet.</summary>
        public bool HasPendingInitialFocus => pendingInitialFocus;

        /// <summary>
        /// Returns null for a null root, otherwise the existing scope or a newly added one.
        /// </summary>
        public static SelleRixDialogInputScope Attach(RectTransform root)
        {
            if (root == null)
                return null;

            var scope = root.GetComponent<SelleRixDialogInputScope>();
            if (scope == null)
                scope = root.gameObject.AddComponent<SelleRixDialogInputScope>();
            return scope;
        }

        public void SetCancelAction(Action cancel) => onCancel = cancel;

        public void SetFirstFocus(Selectable selectable) => firstFocus = selectable;

        public void SetDirectionalKeyHandler(Func<KeyCode, bool> handler) => directionalKeyHandler = handler;

        /// <summary>
        /// Adds a focus ring before registering. Duplicates are ignored, so a selectable keeps its
        /// first position in the Tab order.
        /// </summary>
        public void RegisterFocusable(Selectable selectable)
        {
            if (selectable == null || focusOrder.Contains(selectable))
                return;

            SelleRixSelectableFocusRing.Ensure(selectable);
            focusOrder.Add(selectable);
        }

        public void RegisterScrollRect(ScrollRect scrollRect)
        {
            if (scrollRect == null || scrollRects.Contains(scrollRect))
                return;

            scrollRects.Add(scrollRect);
        }

        /// <summary>
        /// Leaves the cancel action, the current focus and the active state untouched; register
        /// again afterwards to rebuild the dialog's navigation.
        /// </summary>
        public void ClearRegistrations()
        {
            focusOrder.Clear();
            scrollRects.Clear();
            firstFocus = null;
            directionalKeyHandler = null;
        }

        /// <summary>
        /// Repeated calls while active are ignored, so the activation frame is not pushed later.
        /// </summary>
        public void Activate()
        {
            if (isActive) return;

            isActive = true;
            activationFrame = Time.frameCount;
            pendingInitialFocus = true;
            SelleRixDialogInputHub.Push(this);
        }

        /// <summary>
        /// Also clears the EventSystem selection, whichever object currently holds it.
        /// </summary>
        public void Deactivate()
        {
            if (!isActive) return;

            isActive = false;
            pendingInitialFocus = false;
            activationFrame = -1;
            SelleRixDialogInputHub.Pop(this);
            ClearSelection();
        }

        /// <summary>
        /// Applies initial focus after the dialog view has been laid out.
        /// Called on the frame after Activate so view state can settle before any navigation.
        /// </summary>
        public bool ApplyDeferredInitialFocusIfReady()
        {
            // Example: activate on frame 100; the check fails while Time.frameCount is 100 and
            // focus is applied on the first Update at frame 101 or later.
            if (!isActive || !pendingInitialFocus) return false;
            if (Time.frameCount == activationFrame) return false;

            pendingInitialFocus = false;
            FocusFirst();
            return true;
        }

        /// <summary>Test hook: pretend the activation frame has elapsed so the next deferred-focus check passes.</summary>
        public void SimulateActivationFrameElapsedForTests()
        {
            if (!isActive) return;
            // Moving the activation frame one back makes both ShouldIgnoreSubmitKeys and the frame
            // check below pass in the current frame.
            activationFrame = Time.frameCount - 1;
        }

        /// <summary>Do not focus InputFields during Activate; TMP shows a caret until view layout settles.</summary>
        public void FocusFirst()
        {
            // Clearing the flag first means a direct call also cancels the deferred focus.
            pendingInitialFocus = false;

            var target = firstFocus;
            // Falls back to the first active registered selectable; if none is active, the
            // selection is left as it is.
            if (target == null || !IsSelectableActive(target))
                target = FindFirstActiveSelectable();

            if (target != null)
                SetSelected(target);
        }

        /// <summary>
        /// Does nothing when no cancel action is set.
        /// </summary>
        public void InvokeCancel() => onCancel?.Invoke();

        public bool TryHandleDirectionalKey(KeyCode key)
        {
            if (directionalKeyHandler == null)
                return false;
            // The handler returns true to consume the key and stop further handling.
            return directionalKeyHandler(key);
        }

        public void MoveFocus(bool reverse)
        {
            if (focusOrder.Count == 0) return;

            var current = GetFocusedSelectable();
            // -1 when nothing is focused or the focus is not registered.
            int currentIndex = current != null ? focusOrder.IndexOf(current) : -1;
            int step = reverse ? -1 : 1;
            int count = focusOrder.Count;
            int attempts = 0;
            int index = currentIndex;

            while (attempts < count)
            {
                // Wraps around. With count 3, forward from index 2 gives (2+1+3)%3 = 0, and
                // reverse from 0 gives (0-1+3)%3 = 2. With no focus, forward starts at 0 and
                // reverse at count-1.
                index = index < 0
                    ? (reverse ? count - 1 : 0)
                    : (index + step + count) % count;

                var candidate = focusOrder[index];
                if (IsSelectableActive(candidate))
                {
                    SetSelected(candidate);
                    ScrollFocusedIntoView(candidate);
                    return;
                }

                // At most count candidates are tried. When the current item is the only active
                // one, the last try lands back on it; when none is active, focus is left
                // unchanged.
                attempts++;
            }
        }

        /// <summary>
        /// Enter: button/toggle/dropdown use native submit; InputField focuses first, then opens composition on next Enter.
        /// </summary>
        public bool TrySubmitFocused()
        {
            // Checks in order: input field, button, toggle, dropdown, then a generic submit event.
            var selectable = GetFocusedSelectable();
            if (selectable == null) return false;

            var go = selectable.gameObject;

            var inputField = go.GetComponent<TMP_InputField>();
            if (inputField != null)
            {
                // A field already in editing state is left alone and false is returned; otherwise
                // the first Enter only starts editing.
                if (inputField.isFocused)
                    return false;

                inputField.ActivateInputField();
                return true;
            }

            var button = go.GetComponent<Button>();
            if (button != null && button.interactable)
            {
                // Invoked directly instead of through a submit event.
                button.onClick.Invoke();
                return true;
            }

            var toggle = go.GetComponent<Toggle>();
            if (toggle != null && toggle.interactable)
            {
                // Setting isOn raises the toggle's onValueChanged.
                toggle.isOn = !toggle.isOn;
                return true;
            }

            var dropdown = go.GetComponent<TMP_Dropdown>();
            if (dropdown != null && dropdown.interactable)
            {
                dropdown.Show();
                return true;
            }

            // For any other selectable, the return value reports whether a submit handler received
            // the event.
            return ExecuteEvents.Execute(
                go,
                new BaseEventData(EventSystem.current),
                ExecuteEvents.submitHandler);
        }

        /// <summary>
        /// Matches the first registered rect whose content or own transform contains the focused
        /// object. Unlike the other two scroll methods, it does not require the rect to be
        /// vertical.
        /// </summary>
        public bool TryScrollFocusedScrollRect(float scrollDelta)
        {
            if (Mathf.Approximately(scrollDelta, 0f)) return false;

            var focused = GetFocusedSelectable();
            var focusedGo = focused != null ? focused.gameObject : null;
            if (focusedGo == null) return false;

            foreach (var scrollRect in scrollRects)
            {
                if (scrollRect == null || scrollRect.content == null) continue;
                var scrollRoot = scrollRect.transform;
                if (focusedGo.transform.IsChildOf(scrollRect.content) ||
                    focusedGo.transform == scrollRoot ||
                    focusedGo.transform.IsChildOf(scrollRoot))
                {
                    return ApplyScrollDelta(scrollRect, scrollDelta);
                }
            }

            return false;
        }

        /// <summary>Mouse wheel / touchpad: prefer ScrollRect under the pointer (e.g. recent picker over a longer node list).</summary>
        public bool TryScrollUnderPointer(float scrollDelta)
        {
            // Uses the viewport, or the rect's own RectTransform when there is no viewport. A null
            // camera treats the rect as on a Screen Space - Overlay canvas.
            if (Mathf.Approximately(scrollDelta, 0f)) return false;

            var pointer = GetPointerScreenPosition();
            foreach (var scrollRect in scrollRects)
            {
                if (scrollRect == null || !scrollRect.vertical || scrollRect.content == null)
                    continue;

                var viewport = scrollRect.viewport != null
                    ? scrollRect.viewport
                    : scrollRect.transform as RectTransform;
                if (viewport == null) continue;

                if (!RectTransformUtility.RectangleContainsScreenPoint(viewport, pointer, null))
                    continue;

                // Returns on the first rect under the pointer even if its content fits. The result
                // is then false, and TryScrollVertical moves on to the focused rect.
                return ApplyScrollDelta(scrollRect, scrollDelta);
            }

            return false;
        }

        /// <summary>
        /// Unlike the pointer search, this skips rects whose content fits and keeps looking.
        /// </summary>
        public bool TryScrollFirstOverflow(float scrollDelta)
        {
            if (Mathf.Approximately(scrollDelta, 0f)) return false;

            foreach (var scrollRect in scrollRects)
            {
                if (scrollRect == null || !scrollRect.vertical || scrollRect.content == null) continue;
                if (ApplyScrollDelta(scrollRect, scrollDelta)) return true;
            }

            return false;
        }

        private static Vector2 GetPointerScreenPosition()
        {
            // The first touch takes precedence over the mouse position.
            if (Input.touchCount > 0)
                return Input.GetTouch(0).position;

            return Input.mousePosition;
        }

        /// <summary>
        /// Returns false when the content fits, so callers try their next option. Example: content
        /// 1000, view 400, sensitivity 40, delta 1 gives 40/600 ≈ 0.067 added to the position, and
        /// the result is clamped to 0..1.
        /// </summary>
        private static bool ApplyScrollDelta(ScrollRect scrollRect, float scrollDelta)
        {
            var viewport = scrollRect.viewport != null
                ? scrollRect.viewport
                : scrollRect.transform as RectTransform;
            float contentHeight = scrollRect.content.rect.height;
            float viewHeight = viewport != null
                ? viewport.rect.height
                : scrollRect.transform.GetComponent<RectTransform>().rect.height;

            if (contentHeight <= viewHeight)
                return false;

            // A sensitivity of zero or below falls back to 40.
            float sensitivity = scrollRect.scrollSensitivity > 0f
                ? scrollRect.scrollSensitivity
                : 40f;
            float denom = Mathf.Max(1f, contentHeight - viewHeight);
            float deltaNorm = (scrollDelta * sensitivity) / denom;
            scrollRect.verticalNormalizedPosition =
                Mathf.Clamp01(scrollRect.verticalNormalizedPosition + deltaNorm);
            return true;
        }

        private Selectable FindFirstActiveSelectable()
        {
            foreach (var candidate in focusOrder)
            {
                if (IsSelectableActive(candidate))
                    return candidate;
            }

            return null;
        }

        private static bool IsSelectableActive(Selectable selectable)
        {
            // All four conditions must hold, so a selectable that is disabled, non-interactable or
            // under an inactive parent is skipped.
            return selectable != null &&
                   selectable.isActiveAndEnabled &&
                   selectable.interactable &&
                   selectable.gameObject.activeInHierarchy;
        }

        private Selectable GetFocusedSelectable()
        {
            var es = EventSystem.current;
            // The EventSystem's selection wins only if it is registered here; otherwise the value
            // from the last SetSelected is used, even if the user has since selected something
            // else.
            if (es != null && es.currentSelectedGameObject != null)
            {
                var selectable = es.currentSelectedGameObject.GetComponent<Selectable>();
                if (selectable != null && focusOrder.Contains(selectable))
                    return selectable;
            }

            return focusedSelectable;
        }

        private void SetSelected(Selectable selectable)
        {
            focusedSelectable = selectable;
            var es = EventSystem.current;
            if (es != null && selectable != null)
                es.SetSelectedGameObject(selectable.gameObject);
        }

        private void ClearSelection()
        {
            focusedSelectable = null;
            var es = EventSystem.current;
            if (es != null)
                es.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Uses the nearest ScrollRect ancestor, which need not be a registered one.
        /// </summary>
        private static void ScrollFocusedIntoView(Selectable selectable)
        {
            if (selectable == null) return;

            var scrollRect = selectable.GetComponentInParent<ScrollRect>();
            if (scrollRect == null || scrollRect.content == null) return;

            var selectedRect = selectable.transform as RectTransform;
            if (selectedRect == null) return;

            // Forces a canvas update so the rect sizes reflect the latest layout before bounds are
            // measured.
            Canvas.ForceUpdateCanvases();
            var content = scrollRect.content;
            var viewport = scrollRect.viewport != null
                ? scrollRect.viewport
                : scrollRect.transform as RectTransform;
            if (viewport == null) return;
            // Both the item and the viewport are expressed in content space.
            var selectedBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(content, selectedRect);
            var viewBounds = new Bounds(content.InverseTransformPoint(viewport.TransformPoint(viewport.rect.min)), Vector3.zero);
            viewBounds.Encapsulate(content.InverseTransformPoint(viewport.TransformPoint(viewport.rect.max)));

            float contentHeight = content.rect.height;
            float viewHeight = viewport.rect.height;
            if (contentHeight <= viewHeight)
                return;

            // The y values are negated so they grow downward from the content's top.
            var selMin = -selectedBounds.max.y;
            var selMax = -selectedBounds.min.y;
            var viewMin = -viewBounds.max.y;
            var viewMax = -viewBounds.min.y;

            float scrollableHeight = contentHeight - viewHeight;
            float pos = scrollRect.verticalNormalizedPosition;

            // Only one edge is corrected, and the top edge is checked first. Example: scrollable
            // height 600 and the item 50 units below the viewport gives pos minus 50/600 ≈ 0.083,
            // which moves the view down.
            if (selMin < viewMin)
            {
                float overflow = viewMin - selMin;
                pos = Mathf.Clamp01(pos + (overflow / scrollableHeight));
            }
            else if (selMax > viewMax)
            {
                float overflow = selMax - viewMax;
                pos = Mathf.Clamp01(pos - (overflow / scrollableHeight));
            }

            scrollRect.verticalNormalizedPosition = pos;
        }

        /// <summary>
        /// Ensures a disabled dialog leaves the hub's stack and clears the selection.
        /// </summary>
        private void OnDisable() => Deactivate();
    }
}
