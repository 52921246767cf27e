/*
 * Turns a StringStore into a flat, depth-indented list of rows and renders them as uGUI objects
 * inside a scroll view. UserGamesTreeFlatRows.Build walks the store depth-first from a fixed root
 * and only descends into folders whose full path is in an expansion set. UserGamesTreeListView
 * owns that set, the selected path and the last store, and calls Build on every Rebuild and every
 * arrow-key press. Rebuild destroys all row objects, creates one per flat row, sizes the content
 * from the summed row heights, then restores the previous scroll offset or scrolls to reveal a
 * newly selected row. Expand buttons and arrow keys change the expansion set, raise ExpandToggled
 * and rebuild at once. Keyboard handling does nothing until Rebuild has been given a store.
 */
using System.Collections.Generic;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SelleRixTheme = Assets.Scripts.Scenes.SelleRix.Ui.SelleRixUiStyleProvider;

namespace Assets.Scripts.Scenes.SelleRix
{
    // ------------------------------------------------------------------
    // UserGamesTreeFlatRows
    //
    // Builds a flat depth-indented list of rows from a StringStore,
    // in the order returned by StringStoreOps.List.
    // ------------------------------------------------------------------

    public sealed class TreeFlatRow
    {
        public NodeInfo Node { get; }
        public int Depth { get; }
        /// <summary>True when this node is a folder that has at least one child.</summary>
        public bool CanExpand { get; }
        public bool IsExpanded { get; }

        /// <summary>
        /// Immutable snapshot of one visible row; CanExpand and IsExpanded are fixed when the row
        /// is built, so they go stale once the expansion set changes.
        /// </summary>
        public TreeFlatRow(NodeInfo node, int depth, bool canExpand, bool isExpanded)
        {
            Node = node;
            Depth = depth;
            CanExpand = canExpand;
            IsExpanded = isExpanded;
        }
    }

    /// <summary>
    /// Stateless; the caller supplies both the store and the expansion set, so the same inputs
    /// always give the same row order.
    /// </summary>
    public static class UserGamesTreeFlatRows
    {
        /// <summary>
        /// Walks the store depth-first and emits one <see cref="TreeFlatRow"/> per visible node.
        /// Children of a folder appear only when that folder's FullPath is in
        /// <paramref name="expandedFolders"/>; root is always included.
        /// </summary>
        public static List<TreeFlatRow> Build(StringStore store, ISet<string> expandedFolders)
        {
            var rows = new List<TreeFlatRow>();
            // A null store yields an empty list rather than an exception, so callers only need to
            // check Count.
            if (store == null)
                return rows;
            // The root is synthesized here rather than read from the store, and its name and full
            // path are both "RingCreator".
            var rootNode = new NodeInfo("RingCreator", true, "RingCreator");
            bool isExpanded = expandedFolders == null || expandedFolders.Contains("RingCreator");
            AppendNode(store, rootNode, 0, expandedFolders, isExpanded, rows);
            return rows;
        }

        private static void AppendNode(StringStore store, NodeInfo node, int depth,
            ISet<string> expandedFolders, bool isExpanded,
            List<TreeFlatRow> rows)
        {
            // Only folders are probed for children, so a file row never has CanExpand set.
            bool hasChildren = node.IsFolder && HasChildren(store, node.FullPath);
            rows.Add(new TreeFlatRow(node, depth, hasChildren, isExpanded));

            // A file, a collapsed folder or an empty folder adds only its own row; recursion depth
            // equals the depth of the expanded path.
            if (!node.IsFolder || !isExpanded || !hasChildren)
                return;

            foreach (var child in StringStoreOps.List(store, node.FullPath))
            {
                bool childExpanded = expandedFolders != null && expandedFolders.Contains(child.FullPath);
                AppendNode(store, child, depth + 1, expandedFolders, childExpanded, rows);
            }
        }

        /// <summary>
        /// Returns true on the first item the enumeration yields, without walking the rest of that
        /// loop.
        /// </summary>
        private static bool HasChildren(StringStore store, string folderPath)
        {
            foreach (var _ in StringStoreOps.List(store, folderPath))
                return true;
            return false;
        }
    }

    // ------------------------------------------------------------------
    // UserGamesTreeListView
    //
    // Each row: indented single-line label + optional expand button
    // placed to its LEFT when a folder has children. Clicking the expand
    // button toggles the folder. Rebuild clears all rows and instantiates
    // them from the current store + expansion state — no in-place diff.
    // ------------------------------------------------------------------

    public sealed class UserGamesTreeListView
    {
        private readonly RectTransform content;
        private readonly ScrollRect scrollRect;
        /// <summary>
        /// Seeded with the root path so the root's children show on the first Rebuild. Entries are
        /// only removed by a collapse, so stale paths of deleted folders stay in the set.
        /// </summary>
        private readonly HashSet<string> expandedFolders = new HashSet<string> { "RingCreator" };
        /// <summary>
        /// Matched by exact FullPath; if the path is not among the visible rows, nothing is
        /// highlighted and keyboard navigation starts from the first row.
        /// </summary>
        private string selectedPath;
        /// <summary>
        /// One-shot flag: set by SelectRow and cleared by the next Rebuild, even when that Rebuild
        /// returns early.
        /// </summary>
        private bool revealSelection;
        /// <summary>
        /// Last store passed to Rebuild; key handling, payload loading in CreateRow and the
        /// expand-button listener all read it.
        /// </summary>
        private StringStore currentStore;

        /// <summary>
        /// Copied onto each row's interaction and drop-target components when the row is created,
        /// so a new value only affects rows built by later rebuilds.
        /// </summary>
        public IUserGamesDragHost DragHost;

        public event System.Action<NodeInfo> SelectionChanged;
        public event System.Action<NodeInfo> ExpandToggled;

        /// <summary>Indent per depth level.</summary>
        private const float DepthIndent = 16f;

        /// <summary>Vertical inset of the label on each side of the row.</summary>
        private const float LabelVerticalInset = 4f;

        /// <summary>
        /// Padding above the first row and below the last row of the scroll content.
        /// </summary>
        private const float ScrollEndPadding = 12f;

        /// <summary>
        /// Laid-out label line height per unit of font size.
        /// </summary>
        private const float FontLineHeightFactor = 1.35f;

        /// <summary>
        /// Collapse-toggle button size: a fixed square equal to row height, placed left of the label.
        /// </summary>
        public static float ExpandButtonWidthForRow(float rowHeight)
        {
            // Negative heights clamp to 0, so the label inset never becomes negative from this
            // term.
            return Mathf.Max(0f, rowHeight);
        }

        /// <summary>
        /// Rebuild falls back to computed values whenever its TreeRowHeight or TreeFontSize is not
        /// positive.
        /// </summary>
        private DialogLayoutMetrics layoutMetrics;

        public void SetLayoutMetrics(DialogLayoutMetrics metrics)
        {
            layoutMetrics = metrics;
        }

        public UserGamesTreeListView(RectTransform listContent, ScrollRect scroll = null)
        {
            content = listContent;
            scrollRect = scroll;
        }

        public string SelectedPath => selectedPath;

        // ------------------------------------------------------------------
        // Keyboard navigation (arrow keys). Without a selection the first
        // visible row is the current one.
        //
        // Up    = previous visible row (no-op at top)
        // Down  = next visible row (no-op at bottom)
        // Left  = collapse current folder (no-op if not expanded)
        // Right = expand current folder (no-op if not expandable or already expanded)
        // ------------------------------------------------------------------
        public bool TryHandleDirectionalKey(KeyCode key)
        {
            if (currentStore == null)
                return false;

            // Rows are rebuilt from current state instead of cached, so they reflect any expansion
            // change since the last Rebuild.
            var rows = UserGamesTreeFlatRows.Build(currentStore, expandedFolders);
            if (rows.Count == 0)
                return false;

            // With no selection, index 0 is treated as current: Up then returns false and Down
            // selects the second visible row, not the first.
            int idx = FindSelectedIndex(rows);
            if (idx < 0)
                idx = 0;

            switch (key)
            {
                case KeyCode.UpArrow:
                    // Returning false leaves the key for the caller to handle elsewhere.
                    if (idx <= 0) return false;
                    SelectRow(rows[idx - 1]);
                    return true;
                case KeyCode.DownArrow:
                    if (idx >= rows.Count - 1) return false;
                    SelectRow(rows[idx + 1]);
                    return true;
                case KeyCode.LeftArrow:
                {
                    var row = rows[idx];
                    // Left only collapses; it does not move the selection to the parent folder.
                    if (!row.CanExpand || !row.IsExpanded) return false;
                    // Only this folder's path is removed, so expanded descendants keep their
                    // entries and reappear expanded when it is reopened.
                    expandedFolders.Remove(row.Node.FullPath);
                    ExpandToggled?.Invoke(row.Node);
                    // revealSelection is not set here, so Rebuild keeps the current scroll offset.
                    Rebuild(currentStore);
                    return true;
                }
                case KeyCode.RightArrow:
                {
                    var row = rows[idx];
                    if (!row.CanExpand || row.IsExpanded) return false;
                    expandedFolders.Add(row.Node.FullPath);
                    ExpandToggled?.Invoke(row.Node);
                    Rebuild(currentStore);
                    return true;
                }
                default:
                    return false;
            }
        }

        private int FindSelectedIndex(System.Collections.Generic.List<TreeFlatRow> rows)
        {
            if (string.IsNullOrEmpty(selectedPath))
                return -1;
            for (int i = 0; i < rows.Count; i++)
                if (rows[i].Node.FullPath == selectedPath)
                    return i;
            return -1;
        }

        private void SelectRow(TreeFlatRow row)
        {
            // selectedPath is set before the event so handlers reading SelectedPath see the new
            // value, and the reveal flag is set before Rebuild, which consumes it.
            selectedPath = row.Node.FullPath;
            SelectionChanged?.Invoke(row.Node);
            revealSelection = true;
            Rebuild(currentStore);
        }

        public void SetSelectedPath(string path)
        {
            // Does not rebuild or raise SelectionChanged; the highlight appears on the next
            // Rebuild.
            selectedPath = path;
        }

        public void EnsureRootExpanded()
        {
            // Does not rebuild; the root's children appear on the next Rebuild.
            expandedFolders.Add("RingCreator");
        }

        public void Rebuild(StringStore store)
        {
            currentStore = store;
            bool reveal = revealSelection;
            revealSelection = false;
            // Read before the rows are destroyed, while content still has its previous height, as
            // a distance in units from the content top.
            float prevScrollTop = ScrollTopOffset();
            ClearRows();
            // Rows are cleared first, so a null store leaves the list empty.
            if (store == null || content == null)
                return;

            // An unset metric falls back to a row height derived from the standard game settings'
            // aspect ratio.
            float rowHeight = layoutMetrics.TreeRowHeight > 0f
                ? layoutMetrics.TreeRowHeight
                : MobileUiFontScale.ScaledTreeRowHeight(DialogLayoutMetrics.Compute(GameSettings.Standard().MinimalYXRatioPercent));
            float fontSize = layoutMetrics.TreeFontSize > 0f
                ? layoutMetrics.TreeFontSize
                : MobileUiFontScale.FontSizeFromControlHeight(rowHeight);
            var rows = UserGamesTreeFlatRows.Build(store, expandedFolders);
            float rowsHeightSum = 0f;
            int selectedIndex = -1;
            float selectedSumBefore = 0f, selectedHeight = 0f;
            for (int i = 0; i < rows.Count; i++)
            {
                float h = CreateRow(rows[i], rowHeight, fontSize);
                // Only the selected row's offset and height are recorded, and only when a reveal
                // is pending; if several rows matched, the last one would win.
                if (reveal && rows[i].Node.FullPath == selectedPath)
                {
                    selectedIndex = i;
                    selectedSumBefore = rowsHeightSum;
                    selectedHeight = h;
                }
                rowsHeightSum += h;
            }

            var group = content.GetComponent<VerticalLayoutGroup>();
            float spacing = group != null ? group.spacing : 0f;
            if (group != null)
            {
                // Top and bottom padding match ScrollEndPadding so the content height computed
                // below agrees with what the layout group lays out.
                int pad = Mathf.CeilToInt(ScrollEndPadding);
                group.padding = new RectOffset(0, 0, pad, pad);
            }
            // Example: row heights 40, 40 and 42 with spacing 2 give 12 + 12 + 122 + 4 = 150.
            float newH = rows.Count == 0
                ? rowHeight
                : ScrollContentHeight(rowsHeightSum, rows.Count, spacing, ScrollEndPadding, ScrollEndPadding);
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newH);

            // Forcing the layout and canvases makes content.rect.height reflect the new size
            // before RestoreScroll reads it.
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            Canvas.ForceUpdateCanvases();
            if (scrollRect != null)
            {
                // Top of the selected row measured from the content top. Example: index 2, earlier
                // rows 40 and 40, spacing 2 gives 12 + 80 + 4 = 96.
                float selTop = selectedIndex >= 0 ? ScrollEndPadding + selectedSumBefore + spacing * selectedIndex : -1f;
                RestoreScroll(prevScrollTop, content.rect.height, selTop, selectedHeight);
            }
        }

        private float ViewportHeight()
        {
            // Falls back to the ScrollRect's own rect when no viewport is assigned.
            var vp = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.transform as RectTransform;
            return vp != null ? vp.rect.height : 0f;
        }

        private float ScrollTopOffset()
        {
            if (scrollRect == null || content == null) return 0f;
            float range = content.rect.height - ViewportHeight();
            // A normalized position of 1 is the top. Example: content 1000, viewport 400, range
            // 600, normalized 0.25 gives 0.75 × 600 = 450.
            return range > 0f ? (1f - scrollRect.verticalNormalizedPosition) * range : 0f;
        }

        private void RestoreScroll(float scrollTop, float contentH, float selTop, float selH)
        {
            float viewH = ViewportHeight();
            float range = contentH - viewH;
            // If the content fits in the viewport there is nothing to scroll, so it pins to the
            // top.
            if (range <= 0f) { scrollRect.verticalNormalizedPosition = 1f; return; }
            if (selTop >= 0f)
            {
                // A row above the view is aligned to the top edge, and a row below it to the
                // bottom edge. Example: viewH 400, scrollTop 450 and selTop 96 gives 96; selTop
                // 900 with height 40 gives 540.
                if (selTop < scrollTop) scrollTop = selTop;
                else if (selTop + selH > scrollTop + viewH) scrollTop = selTop + selH - viewH;
            }
            // Clamping covers an old offset that exceeds the new range after a collapse shrank the
            // content.
            scrollRect.verticalNormalizedPosition = 1f - Mathf.Clamp(scrollTop, 0f, range) / range;
        }

        /// <summary>
        /// ScrollRect content height from per-row heights, uniform layout spacing, and end padding.
        /// </summary>
        public static float ScrollContentHeight(
            float rowsHeightSum,
            int rowCount,
            float spacing,
            float paddingTop,
            float paddingBottom)
        {
            // Zero rows still occupy the padding; negative spacing is treated as 0.
            if (rowCount <= 0)
                return paddingTop + paddingBottom;
            float gap = Mathf.Max(0f, spacing) * (rowCount - 1);
            return paddingTop + paddingBottom + rowsHeightSum + gap;
        }

        /// <summary>
        /// Logical row height needed to fit a single-line label; does not change tmp.fontSize.
        /// </summary>
        public static float RowHeightForLabel(float minHeight, float fontSize)
        {
            // Example: font 20 gives 20 × 1.35 + 8 = 35, so a minHeight of 40 wins and 40 is
            // returned.
            float lineH = Mathf.Max(0f, fontSize) * FontLineHeightFactor + LabelVerticalInset * 2f;
            return Mathf.Max(minHeight, lineH);
        }

        // ------------------------------------------------------------------
        // CreateRow — returns the row height so Rebuild can sum before sizing content.
        // ------------------------------------------------------------------
        private float CreateRow(TreeFlatRow row, float rowHeight, float fontSize)
        {
            // Example: depth 2 gives 8 + 2 × 16 = 40.
            float indent = 8f + (row.Depth * DepthIndent);   // 8 dp root inset + depth offset

            // Read the raw payload for file nodes so we can classify game-list / topic rows.
            string payload = null;
            if (!row.Node.IsFolder && currentStore != null)
            {
                // Any load failure is swallowed and the row is classified as if it had no payload.
                try { payload = currentStore.Load(row.Node.FullPath); }
                catch { payload = null; }
            }
            var kind = UserGamesEntryDisplay.Classify(row.Node.IsFolder, payload);
            int gameCount = kind == UserGamesEntryKind.GameList
                ? UserGamesEntryDisplay.TryCountGamesInList(payload)
                : 0;

            // Game-list rows get a slightly taller hit target so the count suffix is comfortable to read.
            float labelFontSize = UserGamesEntryDisplay.FontSizeForKind(fontSize, kind);
            // The row also grows past the minimum when the label font needs more height.
            float minH = kind == UserGamesEntryKind.GameList ? rowHeight + 2f : rowHeight;
            float actualRow = RowHeightForLabel(minH, labelFontSize);
            // The label inset always includes this width, even for rows without a button, so
            // labels at the same depth line up.
            float expandButtonWidth = ExpandButtonWidthForRow(actualRow);

            var go = new GameObject("TreeRow_" + row.Node.Name, typeof(RectTransform));
            go.transform.SetParent(content, false);
            var le = go.AddComponent<LayoutElement>();
            le.minHeight = actualRow;
            le.preferredHeight = actualRow;            // forces VLG to use the taller height

            var bgImg = go.AddComponent<Image>();
            bgImg.raycastTarget = true;

            // The selected row gets a translucent border-colored fill; every other row gets the
            // opaque field background.
            bool isSelected = !string.IsNullOrEmpty(selectedPath) && selectedPath == row.Node.FullPath;
            SelleRixUgUiStyles.ApplySolidFill(bgImg, isSelected
                ? new Color(SelleRixTheme.Current.FieldBorder.r, SelleRixTheme.Current.FieldBorder.g, SelleRixTheme.Current.FieldBorder.b, 0.65f)
                : new Color(SelleRixTheme.Current.FieldBackground.r, SelleRixTheme.Current.FieldBackground.g, SelleRixTheme.Current.FieldBackground.b, 1f));

            var rowInteraction = go.AddComponent<UserGamesTreeRowInteraction>();
            rowInteraction.Node = row.Node;
            rowInteraction.Host = DragHost;
            // Both branches add the same drop target and differ only in TargetKind; for files,
            // FolderPath holds the file's own path.
            if (row.Node.IsFolder)
            {
                var dropTarget = go.AddComponent<UserGamesDropTarget>();
                dropTarget.TargetKind = UserGamesTransferTargetKind.Folder;
                dropTarget.FolderPath = row.Node.FullPath;
                dropTarget.Host = DragHost;
                dropTarget.TargetGraphic = bgImg;
            }
            else
            {
                var dropTarget = go.AddComponent<UserGamesDropTarget>();
                dropTarget.TargetKind = UserGamesTransferTargetKind.StorageFile;
                dropTarget.FolderPath = row.Node.FullPath;
                dropTarget.Host = DragHost;
                dropTarget.TargetGraphic = bgImg;
            }

            // The label starts after the indent plus the button slot.
            float labelLeftInset = indent + expandButtonWidth;

            // --- Label sub-object ---
            var labelGo = new GameObject("Label", typeof(RectTransform));
            labelGo.transform.SetParent(go.transform, false);
            var labelRt = labelGo.GetComponent<RectTransform>();
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            labelRt.offsetMin = new Vector2(labelLeftInset, LabelVerticalInset);
            // A 6-unit right margin and the vertical inset on both edges.
            labelRt.offsetMax = new Vector2(-6f, -LabelVerticalInset);

            var tmp = labelGo.AddComponent<TextMeshProUGUI>();
            tmp.text = UserGamesEntryDisplay.FormatRowLabel(row.Node.Name, kind, gameCount);
            tmp.alignment = TextAlignmentOptions.MidlineLeft;
            tmp.fontStyle = UserGamesEntryDisplay.IsFolderBold(kind) ? FontStyles.Bold : FontStyles.Normal;
            // Single-line label; long names are not wrapped onto a second line.
            SelleRixUgUiStyles.SetWordWrapping(tmp, false);

            // Raycasts are off so pointer events reach the row background that the interaction and
            // drop-target components use.
            tmp.raycastTarget = false;
            ApplyTreeLabel(tmp, labelFontSize, SelleRixTheme.Current.BodyText);

            // --- Expand button (inline to the LEFT, only if folder has children) ---
            if (row.CanExpand)
            {
                // The button sits at the indent, in the slot the label already leaves free.
                CreateExpandButton(go.transform, row, actualRow, labelFontSize, indent, expandButtonWidth);
            }

            return actualRow;
        }

        private void CreateExpandButton(Transform parent, TreeFlatRow row, float rowHeight, float fontSize, float leftPad, float buttonWidth)
        {
            // Fixed square on the LEFT edge: width == row height, full row height, pivot/left-edge at leftPad.
            var btnGo = new GameObject("Expand", typeof(RectTransform));
            btnGo.transform.SetParent(parent, false);
            var btnRt = btnGo.GetComponent<RectTransform>();
            btnRt.anchorMin = new Vector2(0f, 0f);
            btnRt.anchorMax = new Vector2(0f, 1f);
            btnRt.pivot = new Vector2(0f, 0.5f);
            btnRt.sizeDelta = new Vector2(buttonWidth, 0f);
            // Anchored to the left edge with full height from the anchors; sizeDelta y is 0, so
            // only the width is set.
            btnRt.anchoredPosition = new Vector2(leftPad, 0f);

            var img = btnGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(img, SelleRixTheme.Current.FieldBorder);

            var btn = btnGo.AddComponent<Button>();
            btn.targetGraphic = img;

            var labelGo = new GameObject("Text", typeof(RectTransform));
            labelGo.transform.SetParent(btnGo.transform, false);
            var labelRt = labelGo.GetComponent<RectTransform>();
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            labelRt.offsetMin = labelRt.offsetMax = Vector2.zero;

            var tmp = labelGo.AddComponent<TextMeshProUGUI>();
            tmp.text = row.IsExpanded ? "−" : "+";
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.raycastTarget = false;
            ApplyTreeLabel(tmp, fontSize, SelleRixTheme.Current.BodyText);

            // The listener checks the set at click time instead of the row's IsExpanded snapshot,
            // so it toggles correctly even if the state changed since creation.
            var captured = row.Node;
            btn.onClick.AddListener(() =>
            {
                if (expandedFolders.Contains(captured.FullPath))
                    expandedFolders.Remove(captured.FullPath);
                else
                    expandedFolders.Add(captured.FullPath);
                ExpandToggled?.Invoke(captured);
                // Rebuild replaces every row, including the one holding this button.
                Rebuild(currentStore);
            });
        }

        private static void ApplyTreeLabel(TextMeshProUGUI tmp, float fontSize, Color color)
        {
            // The shared styling is applied first, then sizing is pinned to one value so text
            // never auto-shrinks below the size the row height was computed for.
            MobileUiFontScale.ApplyTmpLabel(tmp, fontSize, color);
            tmp.enableAutoSizing = false;
            tmp.fontSize = fontSize;       // honour the computed row height; no auto-shrink
            tmp.fontSizeMin = fontSize;
            tmp.fontSizeMax = fontSize;
        }

        private void ClearRows()
        {
            if (content == null) return;
            // Iterates backwards because destroying a child shifts later indices; DestroyImmediate
            // removes rows at once, so the layout rebuilt later in the same call never sees the
            // old rows.
            for (int i = content.childCount - 1; i >= 0; i--)
            {
                var child = content.GetChild(i);
                if (child == null)
                    continue;
                Object.DestroyImmediate(child.gameObject);
            }
        }
    }
}
