/*
 * Builds and runs a modal overlay where the user picks a number-set code and hands the chosen code
 * string to a callback. The choices are integers, a cyclic Zn, or a direct sum of two or three
 * cyclic groups. Show builds the UI hierarchy once through EnsureBuilt, seeds the state fields
 * from the current code, then refreshes the parameter dropdowns, preview and layout before
 * activating the root. Dropdown callbacks write kind, integerIndex and param1 to param3. BuildCode
 * turns those fields back into a code such as "Z5+Z7", which feeds both the live preview and
 * Apply. Layout metrics are recomputed from the dispatcher's settings whenever the layout is
 * applied.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix {
    public sealed class NumberSetConfiguratorPresenter {
        /// <summary>
        /// Name given to the root object; EnsureBuilt treats an existing root with any other name
        /// as stale and rebuilds it.
        /// </summary>
        private const string RootName = "NumberSetConfigurator_v3";
        /// <summary>
        /// Supplies the fallback parent canvas and the user's layout ratio setting; when null,
        /// parent lookup and metrics use their fallbacks.
        /// </summary>
        private readonly DispatcherScript disp;
        private GameObject root;
        private RectTransform panelRt;
        /// <summary>
        /// Cached metrics used to size widgets at build time and refreshed by every
        /// ApplyLayoutMetrics call.
        /// </summary>
        private DialogLayoutMetrics dialogMetrics;

        /// <summary>
        /// The kind dropdown's indices 0 to 3 map to Integers, Cyclic, DirectSum2 and DirectSum3;
        /// Permutation has no dropdown entry.
        /// </summary>
        private enum Kind {
            Integers,
            Cyclic,
            Permutation,
            DirectSum2,
            DirectSum3
        }

        private TMP_Dropdown kindDropdown;
        private TMP_Dropdown param1Dropdown;
        private TMP_Dropdown param2Dropdown;
        private TMP_Dropdown param3Dropdown;
        /// <summary>
        /// Popup list rects of each dropdown, kept so their heights can be resized to the option
        /// count.
        /// </summary>
        private RectTransform kindDropdownTemplateRt;
        private RectTransform param1DropdownTemplateRt;
        private RectTransform param2DropdownTemplateRt;
        private RectTransform param3DropdownTemplateRt;
        private TextMeshProUGUI previewLabel;

        private Kind kind = Kind.Integers;
        /// <summary>
        /// Index into the integer choices Z, N, N+0 (0, 1, 2), read only while kind is Integers.
        /// </summary>
        private int integerIndex;
        /// <summary>
        /// Moduli for cyclic and direct-sum choices, kept in 2..16 so that value minus 2 is a valid
        /// dropdown index; param1 also holds the permutation degree 3..5 for Permutation.
        /// </summary>
        private int param1 = 5;
        private int param2 = 5;
        private int param3 = 5;
        /// <summary>
        /// Replaced on each Show and invoked with the built code on Apply.
        /// </summary>
        private Action<string> onApplied;

        public NumberSetConfiguratorPresenter(DispatcherScript dispatcher) {
            disp = dispatcher;
        }

        /// <summary>
        /// Hide deactivates rather than destroys, so the same root is reused across Show calls.
        /// </summary>
        public bool IsOpen => root != null && root.activeSelf;

        /// <summary>
        /// Order matters: EnsureBuilt must run first because seeding writes into the dropdowns, and
        /// visibility is refreshed before the preview so the parameter dropdowns hold options for
        /// the new kind.
        /// </summary>
        public void Show(string currentCode, Action<string> applied, RectTransform parentOverride = null) {
            onApplied = applied;
            EnsureBuilt(parentOverride);

            // Reparents an already built root when a different override parent is given and
            // stretches it to fill that parent; a null override leaves the root where it is.
            if (parentOverride != null && root.transform.parent != parentOverride) {
                root.transform.SetParent(parentOverride, false);
                var rt = root.GetComponent<RectTransform>();
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
            }

            SeedFromCode(currentCode);
            RefreshParamVisibility();
            RefreshPreview();
            ApplyLayoutMetrics();
            root.SetActive(true);
            // Moving the overlay to the end of its parent's children makes it draw above its
            // siblings and receive raycasts first.
            root.transform.SetAsLastSibling();
        }

        public void Hide() {
            if (root != null) {
                root.SetActive(false);
            }
        }

        private void EnsureBuilt(RectTransform parentOverride = null) {
            // A root under another name is destroyed along with every cached widget reference, so
            // the build below starts from nothing.
            if (root != null && root.name != RootName) {
                UnityEngine.Object.Destroy(root);
                root = null;
                kindDropdown = null;
                param1Dropdown = null;
                param2Dropdown = null;
                param3Dropdown = null;
                kindDropdownTemplateRt = null;
                param1DropdownTemplateRt = null;
                param2DropdownTemplateRt = null;
                param3DropdownTemplateRt = null;
                previewLabel = null;
                panelRt = null;
            }

            if (root != null) {
                return;
            }

            // The parent falls back from the override, to the canvas under the upper menu, to the
            // dispatcher's own transform; if all are null the root is created without a parent.
            RectTransform parent = parentOverride ?? FindCanvasRect(disp) ?? (disp != null ? disp.transform as RectTransform : null);

            root = new GameObject(RootName, typeof(RectTransform));
            var rootRt = root.GetComponent<RectTransform>();
            rootRt.SetParent(parent, false);
            rootRt.anchorMin = Vector2.zero;
            rootRt.anchorMax = Vector2.one;
            rootRt.offsetMin = Vector2.zero;
            rootRt.offsetMax = Vector2.zero;
            // Full-screen translucent image whose raycastTarget blocks clicks to the UI behind the
            // dialog.
            var overlayImage = root.AddComponent<Image>();
            overlayImage.color = new Color(0, 0, 0, 0.45f);
            overlayImage.raycastTarget = true;

            var panelGo = new GameObject("Panel", typeof(RectTransform));
            panelRt = panelGo.GetComponent<RectTransform>();
            panelRt.SetParent(rootRt, false);
            NumberSetConfiguratorLayout.ApplyPanelAnchors(panelRt);
            var panelBg = panelGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplyPanelBackground(panelBg);

            // Resolved before any widget is created, since the scaffold helpers size the title,
            // dropdowns and buttons from these metrics.
            dialogMetrics = ResolveMetrics();

            var vlg = panelGo.AddComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(16, 16, 16, 16);
            vlg.spacing = 10f;
            vlg.childControlWidth = true;
            vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;

            // Preferred vertical fit lets the panel's height follow its rows, while width stays as
            // the anchors set it.
            var csf = panelGo.AddComponent<ContentSizeFitter>();
            csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            SelleRixUgUiDialogScaffold.CreateTitle(
                panelGo.transform,
                "Title",
                Conf.HexLocalization.Get("game.number_set.title"),
                dialogMetrics);

            kindDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(
                panelGo.transform,
                "KindDropdown",
                dialogMetrics,
                OnKindChanged,
                out kindDropdownTemplateRt);

            param1Dropdown = SelleRixUgUiDialogScaffold.CreateDropdown(
                panelGo.transform,
                "Param1Dropdown",
                dialogMetrics,
                OnParam1Changed,
                out param1DropdownTemplateRt);

            param2Dropdown = SelleRixUgUiDialogScaffold.CreateDropdown(
                panelGo.transform,
                "Param2Dropdown",
                dialogMetrics,
                OnParam2Changed,
                out param2DropdownTemplateRt);

            param3Dropdown = SelleRixUgUiDialogScaffold.CreateDropdown(
                panelGo.transform,
                "Param3Dropdown",
                dialogMetrics,
                OnParam3Changed,
                out param3DropdownTemplateRt);

            previewLabel = SelleRixUgUiDialogScaffold.CreateDimLabel(
                panelGo.transform,
                "Preview",
                "",
                dialogMetrics);
            previewLabel.alignment = TextAlignmentOptions.Center;
            previewLabel.color = Color.white;

            // Apply and Close split the row evenly because child width is force-expanded.
            var buttonsRow = new GameObject("ButtonsRow", typeof(RectTransform));
            buttonsRow.transform.SetParent(panelGo.transform, false);
            var hlg = buttonsRow.AddComponent<HorizontalLayoutGroup>();
            hlg.spacing = 12f;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = true;
            hlg.childForceExpandHeight = false;
            var rowLe = buttonsRow.AddComponent<LayoutElement>();
            rowLe.minHeight = dialogMetrics.ButtonHeight;
            rowLe.preferredHeight = dialogMetrics.ButtonHeight;
            rowLe.flexibleHeight = 0f;

            SelleRixUgUiDialogScaffold.CreateActionButton(
                buttonsRow.transform,
                "Apply",
                Conf.HexLocalization.Get("game.number_set.apply"),
                OnApply,
                dialogMetrics);

            // Close only hides the dialog; onApplied is not invoked.
            SelleRixUgUiDialogScaffold.CreateActionButton(
                buttonsRow.transform,
                "Close",
                Conf.HexLocalization.Get("panel.close"),
                Hide,
                dialogMetrics);

            // Options are filled only after every dropdown exists. The layout is then applied
            // again because option counts drive the template heights. RefreshParamVisibility later
            // replaces param1's list to suit the current kind.
            FillKindOptions();
            FillModulusOptions(param1Dropdown);
            FillModulusOptions(param2Dropdown);
            FillModulusOptions(param3Dropdown);
            ApplyLayoutMetrics();

            // The dialog is built hidden; Show activates it after seeding state.
            root.SetActive(false);
        }

        /// <summary>
        /// On a failed parse only kind and integerIndex reset, so the moduli keep their previous
        /// values and the kind dropdown sync below is skipped. Show still refreshes the parameter
        /// dropdowns right afterwards.
        /// </summary>
        private void SeedFromCode(string code) {
            if (!NumberSet.TryParse(code, out var spec)) {
                kind = Kind.Integers;
                integerIndex = 0;
                return;
            }

            switch (spec.Kind) {
                case NumberSetKind.Integers:
                    kind = Kind.Integers;
                    // Example: "N+0" gives integerIndex 2, the third integer entry; any other
                    // integer code maps to 0, the "Z" entry.
                    integerIndex = spec.Code switch {
                        "N" => 1,
                        "N+0" => 2,
                        _ => 0
                    };
                    break;
                case NumberSetKind.Cyclic:
                    kind = Kind.Cyclic;
                    // Only the first modulus is used, and out-of-range values are clamped below,
                    // so Z20 becomes 16.
                    param1 = spec.Moduli[0];
                    break;
                case NumberSetKind.Permutation:
                    // P3/P4/P5 not in UI dropdown → generic integers.
                    kind = Kind.Integers;
                    integerIndex = 0;
                    break;
                // This guarded case must precede the plain DirectSum case, or three-term sums
                // would fall into DirectSum2 and lose their third modulus. Two-term sums keep
                // param3 from the previous state.
                case NumberSetKind.DirectSum when spec.Moduli.Length >= 3:
                    kind = Kind.DirectSum3;
                    param1 = spec.Moduli[0];
                    param2 = spec.Moduli[1];
                    param3 = spec.Moduli[2];
                    break;
                case NumberSetKind.DirectSum:
                    kind = Kind.DirectSum2;
                    param1 = spec.Moduli[0];
                    param2 = spec.Moduli[1];
                    break;
            }

            // Clamping before the sync keeps each dropdown index (param minus 2) within 0..14.
            ClampParamsForKind();
            kindDropdown.SetValueWithoutNotify(DropdownIndexFromKind(kind));
            SyncParamDropdownsFromState();
        }

        /// <summary>
        /// Entry order must match KindFromDropdownIndex and DropdownIndexFromKind.
        /// </summary>
        private void FillKindOptions() {
            kindDropdown.ClearOptions();
            var options = new List<string> {
                Conf.HexLocalization.Get("game.number_set.kind.integers"),
                Conf.HexLocalization.Get("game.number_set.kind.cyclic"),
                Conf.HexLocalization.Get("game.number_set.kind.direct_sum2"),
                Conf.HexLocalization.Get("game.number_set.kind.direct_sum3")
            };
            kindDropdown.AddOptions(options);
        }

        /// <summary>
        /// Any index outside 0..3 falls back to Integers.
        /// </summary>
        private Kind KindFromDropdownIndex(int index) {
            switch (index) {
                case 0:
                    return Kind.Integers;
                case 1:
                    return Kind.Cyclic;
                case 2:
                    return Kind.DirectSum2;
                case 3:
                    return Kind.DirectSum3;
                default:
                    return Kind.Integers;
            }
        }

        /// <summary>
        /// Permutation hits the default branch and shows as index 0, the integers entry.
        /// </summary>
        private int DropdownIndexFromKind(Kind k) {
            switch (k) {
                case Kind.Integers:
                    return 0;
                case Kind.Cyclic:
                    return 1;
                case Kind.DirectSum2:
                    return 2;
                case Kind.DirectSum3:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Produces the 15 entries Z2 through Z16, so entry i stands for modulus i+2; the parameter
        /// callbacks and RefreshParamVisibility rely on that offset.
        /// </summary>
        private static void FillModulusOptions(TMP_Dropdown dropdown) {
            dropdown.ClearOptions();
            var options = new List<string>();
            for (int n = 2; n <= 16; n++) {
                options.Add("Z" + n);
            }

            dropdown.AddOptions(options);
        }

        private void FillIntegerOptions(TMP_Dropdown dropdown) {
            dropdown.ClearOptions();
            dropdown.AddOptions(new List<string> { "Z", "N", "N+0" });
        }

        /// <summary>
        /// Entry i stands for degree i+3, matching the offsets in RefreshParamVisibility and
        /// OnParam1Changed.
        /// </summary>
        private void FillPermOptions(TMP_Dropdown dropdown) {
            dropdown.ClearOptions();
            dropdown.AddOptions(new List<string> { "P3", "P4", "P5" });
        }

        /// <summary>
        /// param1Dropdown is shared among integer choices, moduli and permutation degrees, so its
        /// options are rebuilt for the current kind. Then as many parameter dropdowns are shown as
        /// the kind needs, with entries selected from state without firing change callbacks.
        /// Example: DirectSum2 with param1 5 and param2 7 selects indices 3 and 5. Layout is
        /// reapplied because option counts and visible rows change.
        /// </summary>
        private void RefreshParamVisibility() {
            switch (kind) {
                case Kind.Integers:
                    FillIntegerOptions(param1Dropdown);
                    param1Dropdown.gameObject.SetActive(true);
                    param2Dropdown.gameObject.SetActive(false);
                    param3Dropdown.gameObject.SetActive(false);
                    param1Dropdown.SetValueWithoutNotify(integerIndex);
                    break;
                case Kind.Cyclic:
                    FillModulusOptions(param1Dropdown);
                    param1Dropdown.gameObject.SetActive(true);
                    param2Dropdown.gameObject.SetActive(false);
                    param3Dropdown.gameObject.SetActive(false);
                    param1Dropdown.SetValueWithoutNotify(param1 - 2);
                    break;
                case Kind.Permutation:
                    FillPermOptions(param1Dropdown);
                    param1Dropdown.gameObject.SetActive(true);
                    param2Dropdown.gameObject.SetActive(false);
                    param3Dropdown.gameObject.SetActive(false);
                    param1Dropdown.SetValueWithoutNotify(param1 - 3);
                    break;
                case Kind.DirectSum2:
                    FillModulusOptions(param1Dropdown);
                    FillModulusOptions(param2Dropdown);
                    param1Dropdown.gameObject.SetActive(true);
                    param2Dropdown.gameObject.SetActive(true);
                    param3Dropdown.gameObject.SetActive(false);
                    param1Dropdown.SetValueWithoutNotify(param1 - 2);
                    param2Dropdown.SetValueWithoutNotify(param2 - 2);
                    break;
                case Kind.DirectSum3:
                    FillModulusOptions(param1Dropdown);
                    FillModulusOptions(param2Dropdown);
                    FillModulusOptions(param3Dropdown);
                    param1Dropdown.gameObject.SetActive(true);
                    param2Dropdown.gameObject.SetActive(true);
                    param3Dropdown.gameObject.SetActive(true);
                    param1Dropdown.SetValueWithoutNotify(param1 - 2);
                    param2Dropdown.SetValueWithoutNotify(param2 - 2);
                    param3Dropdown.SetValueWithoutNotify(param3 - 2);
                    break;
            }
            ApplyLayoutMetrics();
        }

        private void SyncParamDropdownsFromState() {
            RefreshParamVisibility();
        }

        /// <summary>
        /// Example: DirectSum3 with 2, 3 and 4 yields "Z2+Z3+Z4". Parameters the kind does not use
        /// are ignored, so DirectSum2 never emits param3.
        /// </summary>
        private string BuildCode() {
            switch (kind) {
                case Kind.Integers:
                    switch (integerIndex) {
                        case 1:
                            return "N";
                        case 2:
                            return "N+0";
                        default:
                            return "Z";
                    }
                case Kind.Cyclic:
                    return $"Z{param1}";
                case Kind.Permutation:
                    return $"P{param1}";
                case Kind.DirectSum2:
                    return $"Z{param1}+Z{param2}";
                case Kind.DirectSum3:
                    return $"Z{param1}+Z{param2}+Z{param3}";
                default:
                    return "Z";
            }
        }

        /// <summary>
        /// Integers leaves the parameters untouched. DirectSum2 also clamps param3, keeping it
        /// valid if the user later switches to DirectSum3.
        /// </summary>
        private void ClampParamsForKind() {
            switch (kind) {
                case Kind.Cyclic:
                    param1 = Mathf.Clamp(param1, 2, 16);
                    break;
                case Kind.Permutation:
                    param1 = Mathf.Clamp(param1, 3, 5);
                    break;
                case Kind.DirectSum2:
                case Kind.DirectSum3:
                    param1 = Mathf.Clamp(param1, 2, 16);
                    param2 = Mathf.Clamp(param2, 2, 16);
                    param3 = Mathf.Clamp(param3, 2, 16);
                    break;
            }
        }

        /// <summary>
        /// The user's ratio is used when every link from the dispatcher to the setting is non-null;
        /// otherwise the standard settings' value is used.
        /// </summary>
        private DialogLayoutMetrics ResolveMetrics() {
            float? ratio = disp?.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent;
            return DialogLayoutMetrics.Compute(ratio ?? Conf.GameSettings.Standard().MinimalYXRatioPercent);
        }

        /// <summary>
        /// Does nothing before the root exists. Metrics are re-resolved on each call, so a changed
        /// user setting takes effect on the next Show or kind change.
        /// </summary>
        private void ApplyLayoutMetrics() {
            if (root == null) {
                return;
            }

            dialogMetrics = ResolveMetrics();
            if (panelRt != null) {
                NumberSetConfiguratorLayout.ApplyPanelAnchors(panelRt);
                SelleRixUgUiDialogScaffold.ApplyOverlayPanelMetrics(panelRt, dialogMetrics);
            }

            ApplyOneDropdown(kindDropdown, kindDropdownTemplateRt);
            ApplyOneDropdown(param1Dropdown, param1DropdownTemplateRt);
            ApplyOneDropdown(param2Dropdown, param2DropdownTemplateRt);
            ApplyOneDropdown(param3Dropdown, param3DropdownTemplateRt);
        }

        private void ApplyOneDropdown(TMP_Dropdown dropdown, RectTransform templateRt) {
            if (dropdown == null) {
                return;
            }

            // A dropdown without an options list is laid out as if it had one entry.
            int optionCount = dropdown.options != null ? dropdown.options.Count : 1;
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(dropdown, templateRt, optionCount, dialogMetrics);
            if (templateRt != null) {
                var tSize = templateRt.sizeDelta;
                // Overwrites the template height after the scaffold's layout, so this dialog's own
                // height rule for the option count wins.
                tSize.y = NumberSetConfiguratorLayout.DropdownTemplateHeight(dialogMetrics, optionCount);
                templateRt.sizeDelta = tSize;
            }

            // The LayoutElement is added on first use and reused afterwards, pinning the dropdown
            // to a fixed height inside the panel's vertical layout.
            var le = dropdown.GetComponent<LayoutElement>();
            if (le == null) {
                le = dropdown.gameObject.AddComponent<LayoutElement>();
            }

            float h = NumberSetConfiguratorLayout.DropdownHeight(dialogMetrics);
            le.minHeight = h;
            le.preferredHeight = h;
        }

        /// <summary>
        /// The preview reads "Z5 — " followed by whatever FormatDisplayName returns for that code.
        /// </summary>
        private void RefreshPreview() {
            if (previewLabel == null) {
                return;
            }
            string code = BuildCode();
            string display = AllowedNumbers.FormatDisplayName(code);
            previewLabel.text = code + " — " + display;
        }

        /// <summary>
        /// Clamping comes before the refresh so the indices set on the parameter dropdowns stay in
        /// range.
        /// </summary>
        private void OnKindChanged(int index) {
            kind = KindFromDropdownIndex(index);
            ClampParamsForKind();
            RefreshParamVisibility();
            RefreshPreview();
        }

        /// <summary>
        /// The same index means different things per kind: integer choice, modulus (index+2) or
        /// permutation degree (index+3). The default branch covers both direct sums.
        /// </summary>
        private void OnParam1Changed(int index) {
            switch (kind) {
                case Kind.Integers:
                    integerIndex = index;
                    break;
                case Kind.Cyclic:
                    param1 = index + 2;
                    break;
                case Kind.Permutation:
                    param1 = index + 3;
                    break;
                default:
                    param1 = index + 2;
                    break;
            }
            RefreshPreview();
        }

        private void OnParam2Changed(int index) {
            param2 = index + 2;
            RefreshPreview();
        }

        private void OnParam3Changed(int index) {
            param3 = index + 2;
            RefreshPreview();
        }

        /// <summary>
        /// The callback receives the code built from current state before the dialog hides; with no
        /// callback the dialog simply closes.
        /// </summary>
        private void OnApply() {
            string code = BuildCode();
            onApplied?.Invoke(code);
            Hide();
        }

        /// <summary>
        /// Prefers a Canvas under the upper menu object, searching inactive children too, then
        /// falls back to the menu object's own RectTransform, which is null when it has none.
        /// </summary>
        private static RectTransform FindCanvasRect(DispatcherScript dispatcher) {
            if (dispatcher?.UpperMenuControllerGO == null) {
                return null;
            }

            var canvas = dispatcher.UpperMenuControllerGO.GetComponentInChildren<Canvas>(true);
            if (canvas != null) {
                return canvas.GetComponent<RectTransform>();
            }

            return dispatcher.UpperMenuControllerGO.GetComponent<RectTransform>();
        }
    }
}
