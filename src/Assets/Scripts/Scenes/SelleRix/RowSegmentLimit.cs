/*
 * Checks whether a path of grid cells keeps every straight run of cells along each axis within a
 * fixed size, and picks the label key and text for a message field. For each axis, every path cell
 * is walked backward to the last in-grid cell on its line, the anchor, and then its distance from
 * that anchor is counted with forward steps. Cells that share an anchor lie on one line, so they
 * are grouped together, sorted by distance and scanned into segments. A gap in distance or a
 * middle cell ends a segment, and any segment larger than the limit fails the whole path.
 * CandidateAllowed runs the same check on the path with one proposed cell added.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Util.HexagonUtil;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Segment-row rule: on each axis, a run of consecutive path cells ending at a
    /// target-value vertex may hold at most 3 cells. A gap in the run starts a new segment.
    /// </summary>
    public static class RowSegmentLimit
    {
        /// <summary>
        /// Largest number of cells one segment may hold; a segment of 4 cells fails the path.
        /// </summary>
        public const int MaxMovesPerRowSegment = 3;

        /// <summary>
        /// Holds the two step functions of one axis: forward moves one cell along the line and
        /// backward moves the opposite way.
        /// </summary>
        private readonly struct AxisStep
        {
            public readonly Func<int, int, ValueTuple<int, int>> forward;
            public readonly Func<int, int, ValueTuple<int, int>> backward;

            public AxisStep(Func<int, int, ValueTuple<int, int>> forward, Func<int, int, ValueTuple<int, int>> backward)
            {
                this.forward = forward;
                this.backward = backward;
            }
        }

        public static bool PathSatisfiesRowLimit(
            IReadOnlyList<(int x, int y, bool isMiddle)> path,
            int columns = -1,
            int halfRowCount = -1)
        {
            // A null or empty path has no segments, so it passes.
            if (path == null || path.Count == 0)
                return true;

            bool square = true;
            // Negative arguments select defaults; with square set true these are 10 columns and 12
            // rows.
            if (columns < 0)
                columns = 10;
            if (halfRowCount < 0)
                halfRowCount = square ? 12 : 22;

            var pathSet = new HashSet<(int, int)>();
            foreach (var cell in path)
                pathSet.Add((cell.x, cell.y));

            foreach (var axis in AxisSteps(square))
            {
                // Keyed by anchor, so each list gathers the path cells that lie on one line of
                // this axis, with their distance along it.
                var ranges = new Dictionary<(int, int), List<(int dist, int x, int y)>>();
                foreach (var cell in path)
                {
                    if (!TryCanonicalAnchor(cell.x, cell.y, axis.backward, columns, halfRowCount, square, out var anchor))
                        continue;
                    // Cells whose anchor cannot reach them with forward steps are left out of
                    // every segment on this axis.
                    if (!TryDistanceFromAnchor(cell.x, cell.y, anchor, axis.forward, columns, halfRowCount, square, out int dist))
                        continue;
                    if (!ranges.TryGetValue(anchor, out var list))
                    {
                        list = new List<(int, int, int)>();
                        ranges[anchor] = list;
                    }
                    list.Add((dist, cell.x, cell.y));
                }

                var middleSet = new HashSet<(int, int)>();
                foreach (var cell in path)
                {
                    if (cell.isMiddle)
                        middleSet.Add((cell.x, cell.y));
                }

                foreach (var kv in ranges)
                {
                    // After sorting, consecutive distances mean adjacent cells. A duplicate cell
                    // repeats a distance, which does not equal the last distance plus 1, so it
                    // counts as a gap.
                    kv.Value.Sort((a, b) => a.dist.CompareTo(b.dist));
                    var seg = new List<(int, int)>();
                    int? lastDist = null;
                    foreach (var item in kv.Value)
                    {
                        int dist = item.dist;
                        int x = item.x;
                        int y = item.y;

                        // Example: for distances 0, 1, 2, 4, reaching 4 checks a segment of 3
                        // cells, which passes, and then starts a new segment.
                        if (lastDist.HasValue && dist != lastDist.Value + 1)
                        {
                            if (seg.Count > MaxMovesPerRowSegment)
                                return false;
                            seg.Clear();
                        }

                        // A middle cell closes the running segment, and the check counts only the
                        // cells before it; the middle cell then starts a fresh segment.
                        if (middleSet.Contains((x, y)) && seg.Count > 0)
                        {
                            if (seg.Count > MaxMovesPerRowSegment)
                                return false;
                            seg.Clear();
                            seg.Add((x, y));
                        }
                        else
                            seg.Add((x, y));

                        // The middle cell's own segment is closed at once, so it never joins the
                        // next run. Example: plain cells at 0 to 2 and a middle cell at 3 pass,
                        // while four plain cells at 0 to 3 fail at the end.
                        if (middleSet.Contains((x, y)))
                        {
                            if (seg.Count > MaxMovesPerRowSegment)
                                return false;
                            seg.Clear();
                        }

                        lastDist = dist;
                    }

                    // Checks the last open segment, which no gap or middle cell closed.
                    if (seg.Count > MaxMovesPerRowSegment)
                        return false;
                }
            }

            return true;
        }

        public static bool CandidateAllowed(
            IReadOnlyList<(int x, int y, bool isMiddle)> path,
            int candidateX,
            int candidateY,
            bool isMiddle,
            int columns = -1,
            int halfRowCount = -1)
        {
            // Builds a new list, so the caller's path is left unchanged. Order does not matter,
            // because the check groups cells by line and sorts them.
            var combined = new List<(int, int, bool)>(path.Count + 1);
            foreach (var cell in path)
                combined.Add(cell);
            combined.Add((candidateX, candidateY, isMiddle));
            return PathSatisfiesRowLimit(combined, columns, halfRowCount);
        }

        /// <summary>
        /// True for exactly the eight two-step link values listed.
        /// </summary>
        public static bool IsSkip2Link(LinkValueType link)
        {
            return link == LinkValueType.Up2 ||
                   link == LinkValueType.Down2 ||
                   link == LinkValueType.UpLeft2 ||
                   link == LinkValueType.UpRight2 ||
                   link == LinkValueType.DownLeft2 ||
                   link == LinkValueType.DownRight2 ||
                   link == LinkValueType.Left2 ||
                   link == LinkValueType.Right2;
        }

        /// <summary>
        /// The square grid yields four axes (vertical, horizontal and two diagonals), and the hex
        /// grid yields three. Each axis appears once, so a line is never checked twice.
        /// </summary>
        private static IEnumerable<AxisStep> AxisSteps(bool square)
        {
            if (square)
            {
                yield return new AxisStep(
                    (x, y) => SquareUtil.UpIdx(x, y),
                    (x, y) => SquareUtil.DownIdx(x, y));
                yield return new AxisStep(
                    (x, y) => SquareUtil.RightIdx(x, y),
                    (x, y) => SquareUtil.LeftIdx(x, y));
                yield return new AxisStep(
                    (x, y) => SquareUtil.UpRightIdx(x, y),
                    (x, y) => SquareUtil.DownLeftIdx(x, y));
                yield return new AxisStep(
                    (x, y) => SquareUtil.UpLeftIdx(x, y),
                    (x, y) => SquareUtil.DownRightIdx(x, y));
            }
            else
            {
                yield return new AxisStep(
                    (x, y) => HexaUtil.UpIdx(x, y),
                    (x, y) => HexaUtil.DownIdx(x, y));
                yield return new AxisStep(
                    (x, y) => HexaUtil.UpRightIdx(x, y),
                    (x, y) => HexaUtil.DownLeftIdx(x, y));
                yield return new AxisStep(
                    (x, y) => HexaUtil.UpLeftIdx(x, y),
                    (x, y) => HexaUtil.DownRightIdx(x, y));
            }
        }

        /// <summary>
        /// In the hex layout, even columns hold small = halfRowCount - halfRowCount/2 rows and odd
        /// columns hold large = halfRowCount/2. Example: 23 gives 12 rows in even columns and 11 in
        /// odd ones.
        /// </summary>
        private static bool IndexExists(int x, int y, int columns, int halfRowCount, bool square)
        {
            if (x < 0 || x >= columns)
                return false;
            if (square)
                return y >= 0 && y < halfRowCount;

            int large = halfRowCount / 2;
            int small = halfRowCount - large;
            int rows = x % 2 == 0 ? small : large;
            return y >= 0 && y < rows;
        }

        /// <summary>
        /// Steps backward until the next step would leave the grid, so the anchor is the first
        /// in-grid cell of the line; every exit shown returns true.
        /// </summary>
        private static bool TryCanonicalAnchor(
            int x, int y,
            Func<int, int, ValueTuple<int, int>> backward,
            int columns, int halfRowCount, bool square,
            out (int, int) anchor)
        {
            int cx = x, cy = y;
            while (true)
            {
                var (nx, ny) = backward(cx, cy);
                if (!IndexExists(nx, ny, columns, halfRowCount, square))
                {
                    anchor = (cx, cy);
                    return true;
                }
                cx = nx;
                cy = ny;
            }
        }

        /// <summary>
        /// Counts forward steps from the anchor to the cell. It fails if a step leaves the grid,
        /// and it stops once the count passes 100.
        /// </summary>
        private static bool TryDistanceFromAnchor(
            int x, int y,
            (int, int) anchor,
            Func<int, int, ValueTuple<int, int>> forward,
            int columns, int halfRowCount, bool square,
            out int dist)
        {
            dist = 0;
            int cx = anchor.Item1, cy = anchor.Item2;
            while (cx != x || cy != y)
            {
                var (nx, ny) = forward(cx, cy);
                if (!IndexExists(nx, ny, columns, halfRowCount, square))
                    return false;
                dist++;
                cx = nx;
                cy = ny;
                if (dist > 100)
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Shared "list_message vs game_message" choice between preview and reload forms.
    /// </summary>
    public static class SaveMessageFieldChoice
    {
        public const string ListMessageLabelKey = "panel.list_message";
        public const string GameMessageLabelKey = "panel.game_message_single";

        /// <summary>
        /// The game message label is used when the toggle is hidden or when current-game-only is
        /// set; otherwise the list message label is used.
        /// </summary>
        public static string LabelKey(bool showCurrentGameOnlyToggle, bool currentGameOnly)
        {
            return !showCurrentGameOnlyToggle || currentGameOnly
                ? GameMessageLabelKey
                : ListMessageLabelKey;
        }

        /// <summary>
        /// Uses the same condition as LabelKey, so the value shown always matches the label; a null
        /// message becomes an empty string.
        /// </summary>
        public static string ResolveFieldValue(
            bool showCurrentGameOnlyToggle,
            bool currentGameOnly,
            string listMsg,
            string gameMsg)
        {
            return !showCurrentGameOnlyToggle || currentGameOnly
                ? gameMsg ?? string.Empty
                : listMsg ?? string.Empty;
        }
    }
}
