/*
 * Holds one puzzle as jagged int arrays of rows, plus codes for number representation, allowed
 * numbers and targeting mode. FromJson and FromDict read a parsed dictionary and resolve the
 * representation first, because every value token is parsed with its Spec. ToJson writes the same
 * keys back and leaves out optional keys that are at their defaults. Target rows may be [v], [x,
 * y] or [x, y, v]; source, solution and state rows are read only as triples. The bounds methods
 * scan targets, sources and solution for a cell box, and the strip and prepare methods reshape the
 * arrays by GameSaveKind before a save.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using Newtonsoft.Json;

using System;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.App;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    public class Game
    {
        /// <summary>
        /// Target rows: length 1 is value only, 2 is position only, 3 is both.
        /// HasRequiredTargetValue and HasTargetLocation tell the shapes apart, and the getters rely
        /// on them.
        /// </summary>
        public int[][] t;
        /// <summary>
        /// Source rows, always three elements after FromDict or the copy constructor; the getSource
        /// accessors read index 2 without a length check.
        /// </summary>
        public int[][] s;

        /// <summary>
        /// Solution rows [x, y, v]; null means no solution, and ToJson then leaves out the "sol"
        /// key.
        /// </summary>
        public int[][] sol;
        /// <summary>
        /// List-play state rows in the same triple form; null leaves out the "st" key.
        /// </summary>
        public int[][] st;

        /// <summary>
        /// Written by ToJson only when non-empty; FromDict passes it through GameMessage.Clamp.
        /// </summary>
        public string msg;

        // Number representation code (default "10").
        public string r;

        // Allowed value set code (default "Z").  //#numbersubset
        public string n;

        // One-player-game targeting mode.
        public TargetingMode tm = TargetingMode.ValueAndPosition;

        /// <summary>
        /// Optional; written only when it has a value, and FromDict reads it with int.Parse, so
        /// non-integer text throws.
        /// </summary>
        public int? gv;

        /// <summary>
        /// These properties are recomputed from the raw fields on each access, so changing r, n or
        /// tm takes effect at once.
        /// </summary>
        public string RepresentationCode => NumberRepresentation.NormalizeCode(r);
        public bool IsDecimalRepresentation => NumberRepresentation.IsDecimalCode(r);
        public NumberRepresentation.Spec Representation => NumberRepresentation.Get(RepresentationCode);
        public string AllowedNumbersCode => AllowedNumbers.NormalizeCode(n);
        public bool IsDefaultAllowedNumbers => AllowedNumbers.IsAllIntegersCode(n);
        /// <summary>
        /// Comes from CreatorTargeting.Resolve with the whole game, not from tm alone; ToJson,
        /// HasRequiredTargetValue and OmitPositionOnlyTargetValues all use this value.
        /// </summary>
        public TargetingMode TargetingModeResolved => CreatorTargeting.Resolve(this);
        public bool IsDefaultTargetingMode => TargetingModeResolved == TargetingMode.ValueAndPosition;

        public Game()
        {
            // Empty arrays rather than null, so getSourceCount, which reads s.Length, and ToJson
            // work on a fresh game.
            t = new int[0][];
            s = new int[0][];
            sol = null;
            st = null;
            gv = null;
            r = "10";
            n = "Z";
            tm = TargetingMode.ValueAndPosition;
        }
        //Deeper copy
        public Game(Game src)
        {
            // Null or empty targets become an empty array; each row goes through
            // CloneXyValueEntry, so [v] and [x, y] shapes are kept.
            if (src.t == null || src.t.Length == 0)
            {
                t = new int[0][];
            }
            else
            {
                t = new int[src.t.Length][];
                for (int tIdx = 0; tIdx < src.t.Length; tIdx++)
                {
                    t[tIdx] = CloneXyValueEntry(src.t[tIdx], allowMissingValue: true);
                }
            }

            // src.s must be non-null here. Each source row is made three long: a null row becomes
            // [0, 0, 0] and [x, y] gets value 0.
            s = new int[src.s.Length][];
            for (int sIdx = 0; sIdx < src.s.Length; sIdx++) 
            {
                s[sIdx] = CloneXyValueEntry(src.s[sIdx], allowMissingValue: false);
            }

            if(src.sol != null)
            {
                // Solution rows are copied element by element, so every src.sol row must be
                // non-null with at least three elements.
                sol = new int[src.sol.Length][];
                for(int solIdx = 0; solIdx < src.sol.Length; solIdx++)
                {
                    sol[solIdx] = new int[3];
                    (sol[solIdx][0], sol[solIdx][1], sol[solIdx][2]) = (src.sol[solIdx][0], src.sol[solIdx][1], src.sol[solIdx][2]);
                }
            }

            if (src.st != null)
            {
                st = new int[src.st.Length][];
                for (int stIdx = 0; stIdx < src.st.Length; stIdx++)
                {
                    // State rows are made into triples in the same way as sources.
                    st[stIdx] = CloneXyValueEntry(src.st[stIdx], allowMissingValue: false);
                }
            }

            gv = src.gv;
            msg = src.msg;
            // Null codes fall back to the same defaults as the parameterless constructor.
            r = src.r ?? "10";
            n = src.n ?? "Z";
            tm = src.tm;
        }

        public bool TargetExists()
        {
            return t != null && t.Length > 0;
        }

        public int TargetCount => t != null ? t.Length : 0;

        public bool HasRequiredTargetValue()
        {
            return HasRequiredTargetValue(0);
        }

        public bool HasRequiredTargetValue(int tIdx)
        {
            // In position-only mode no target asks for a value, whatever the row shape.
            if (TargetingModeResolved == TargetingMode.PositionOnly)
            {
                return false;
            }

            // Example: [7] and [3, 4, 7] give true, [3, 4] gives false; an index out of range or a
            // null row gives false instead of throwing.
            return TargetExists()
                && tIdx >= 0
                && tIdx < t.Length
                && t[tIdx] != null
                && (t[tIdx].Length == 1
                    || t[tIdx].Length >= 3);
        }

        public bool HasTargetLocation()
        {
            return HasTargetLocation(0);
        }

        public bool HasTargetLocation(int tIdx)
        {
            // True for [x, y] and [x, y, v] rows, false for [v].
            return TargetExists()
                && tIdx >= 0
                && tIdx < t.Length
                && t[tIdx] != null
                && t[tIdx].Length >= 2;
        }

        public (int x, int y, int val) getTarget(int tIdx)
        {
            // Needs a three-element row; a [v] or [x, y] row throws IndexOutOfRangeException, so
            // check HasRequiredTargetValue and HasTargetLocation first.
            return (t[tIdx][0], t[tIdx][1], t[tIdx][2]);
        }

        public (int x, int y, int val) getTarget()
        {
            return getTarget(0);
        }

        public (int x, int y) getTargetHexCoord(int tIdx)
        {
            return (t[tIdx][0], t[tIdx][1]);
        }

        public (int x, int y) getTargetHexCoord()
        {
            return getTargetHexCoord(0);
        }

        public int getTargetX(int tIdx)
        {
            return t[tIdx][0];
        }

        public int getTargetY(int tIdx)
        {
            return t[tIdx][1];
        }

        public int getTargetValue(int tIdx)
        {
            // A [v] row keeps its value at index 0, a triple at index 2; an [x, y] row throws
            // here.
            return t[tIdx].Length == 1 ? t[tIdx][0] : t[tIdx][2];
        }

        public int getTargetX()
        {
            return getTargetX(0);
        }

        public int getTargetY()
        {
            return getTargetY(0);
        }

        public int getTargetValue()
        {
            return getTargetValue(0);
        }

        /// <summary>Deep copy one xy-value row. Missing value (length 1 or 2) is only legal when <paramref name="allowMissingValue"/> is true.</summary>
        private static int[] CloneXyValueEntry(int[] src, bool allowMissingValue)
        {
            // A null row becomes a zero-filled row, three long for triples and two long when a
            // missing value is allowed.
            if (src == null)
            {
                if (!allowMissingValue)
                {
                    return new int[3];
                }
                return new int[2];
            }

            if (allowMissingValue && src.Length == 1)
            {
                return new int[] { src[0] };
            }

            if (allowMissingValue && src.Length == 2)
            {
                return new int[] { src[0], src[1] };
            }

            // Every other case returns three elements: [5, 6] without allowMissingValue becomes
            // [5, 6, 0], longer rows are cut to three, and a one-element row without
            // allowMissingValue throws on src[1].
            return new int[] { src[0], src[1], src.Length >= 3 ? src[2] : 0 };
        }

        public int getSourceCount()
        {
            // Throws if s is null; the constructors never leave it null.
            return s.Length;
        }
        public (int x, int y, int val) getSource(int sourceIdx)
        {
            return (s[sourceIdx][0], s[sourceIdx][1], s[sourceIdx][2]);
        }

        public (int x, int y) getSourceHexCoord(int sourceIdx)
        {
            return (s[sourceIdx][0], s[sourceIdx][1]);
        }

        public int getSourceX(int sourceIdx)
        {
            return s[sourceIdx][0];  
        }

        public int getSourceY(int sourceIdx)
        {
            return s[sourceIdx][1];
        }

        public int getSourceValue(int sourceIdx)
        {
            return s[sourceIdx][2];
        }

        /// <summary>
        /// Debug text used only by ToString; it marks a null or empty row as "ERROR" instead of
        /// throwing.
        /// </summary>
        private string XyValueToString(int[] arr)
        {
            if (arr == null || arr.Length < 1)
            {
                return "ERROR";
            }

            if (arr.Length == 1)
            {
                return "{v:" + arr[0] + "}";
            }

            if (arr.Length == 2)
            {
                return "{x:" + arr[0] + ",y:" + arr[1] + "}";
            }

            return "{x:" + arr[0] + ",y:" + arr[1] + ",v:" + arr[2] + "}";
        }
        private string XyValueArrToString(int[][] arr)
        {
            // A null array gives the marker text instead of "[]".
            if (arr == null)
            {
                return "-arr-error-";
            }
            string ret = "[";
            bool first = true;
            for(int i =0; i < arr.Length; i++)
            {
                if(first)
                {
                    first = false;
                }
                else
                {
                    ret += ",";
                }
                ret += XyValueToString(arr[i]);                
            }
            return ret + "]";
        }


        /// <summary>
        /// The any flag records whether a cell has been seen; the first cell sets both min and max.
        /// </summary>
        private struct IdxBounds
        {
            public bool any;
            public int minX, maxX, minY, maxY;
        }

        /// <summary>
        /// For each extreme it keeps both coordinates of the cell that reached it, for example
        /// minXX and minXY are the x and y of the cell with the smallest x.
        /// </summary>
        private struct IdxBoundsHex
        {
            public bool any;
            public int minXX, maxXX, minYX, maxYX;
            public int minXY, maxXY, minYY, maxYY;
        }

        /// <summary>
        /// Cartesian axis-aligned min/max over all target, source, and solution cells.
        /// </summary>
        public (int minX, int minY, int maxX, int maxY) GetIdxBounds()
        {
            // With no cells, any stays false and all four results are 0.
            var b = new IdxBounds { any = false, minX = 0, minY = 0, maxX = 0, maxY = 0 };

            if (t != null)
            {
                for (int i = 0; i < t.Length; i++)
                {
                    // [v] target rows have no position and are skipped; source and solution rows
                    // are read at [0] and [1] with no null or length check.
                    if (t[i] != null && t[i].Length >= 2)
                    {
                        IdxBoundsExpand(t[i][0], t[i][1], ref b);
                    }
                }
            }

            if (s != null)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    IdxBoundsExpand(s[i][0], s[i][1], ref b);
                }
            }

            if (sol != null)
            {
                for (int i = 0; i < sol.Length; i++)
                {
                    IdxBoundsExpand(sol[i][0], sol[i][1], ref b);
                }
            }


            return (b.minX, b.minY, b.maxX, b.maxY);
        }

        /// <summary>
        /// Returns the cells that reach each extreme, minimums first and then maximums, each as an
        /// x, y pair: the smallest-x cell, then the smallest-y cell. It scans the same rows as
        /// GetIdxBounds.
        /// </summary>
        public (int minXX, int minXY, int minYX, int minYY, int maxXX, int maxXY, int maxYX, int maxYY) GetIdxBoundCoords()
        {
            var b = new IdxBoundsHex { any = false, minXX = 0, minXY = 0, minYX = 0, minYY = 0, maxXX = 0, maxXY = 0, maxYX = 0, maxYY = 0 };

            if (t != null)
            {
                for (int i = 0; i < t.Length; i++)
                {
                    if (t[i] != null && t[i].Length >= 2)
                    {
                        IdxBoundsExpandHex(t[i][0], t[i][1], ref b);
                    }
                }
            }

            if (s != null)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    IdxBoundsExpandHex(s[i][0], s[i][1], ref b);
                }
            }

            if (sol != null)
            {
                for (int i = 0; i < sol.Length; i++)
                {
                    IdxBoundsExpandHex(sol[i][0], sol[i][1], ref b);
                }
            }

            return (b.minXX, b.minXY, b.minYX, b.minYY, b.maxXX, b.maxXY, b.maxYX, b.maxYY);
        }

        private static void IdxBoundsExpand(int x, int y, ref IdxBounds b)
        {
            if (!b.any)
            {
                b.minX = b.maxX = x;
                b.minY = b.maxY = y;
                b.any = true;
                return;
            }

            if (x < b.minX)
            {
                b.minX = x;
            }

            if (y < b.minY)
            {
                b.minY = y;
            }

            if (x > b.maxX)
            {
                b.maxX = x;
            }

            if (y > b.maxY)
            {
                b.maxY = y;
            }
        }

        private static void IdxBoundsExpandHex(int x, int y, ref IdxBoundsHex b)
        {
            if (!b.any)
            {
                b.minXX = b.maxXX = b.minYX = b.maxYX = x;
                b.minXY = b.maxXY = b.minYY = b.maxYY = y;
                b.any = true;
                return;
            }


            // The x comparisons are strict, so among cells with the same extreme x the first one
            // seen is kept.
            if (x < b.minXX)
            {
                b.minXX = x;
                b.minXY = y;
            }
            if (x > b.maxXX)
            {
                b.maxXX = x;
                b.maxXY = y;
            }
            // When y ties the current minimum, a cell with even x takes its place. Example: min y
            // is held by (3, 2); (4, 2) replaces it, and a later (5, 2) does not.
            if (y < b.minYY || (y == b.minYY && x % 2 == 0))
            {
                b.minYX = x;
                b.minYY = y;
            }
            // When y ties the current maximum, a cell with a nonzero x % 2 takes its place;
            // negative odd x gives -1 and counts here.
            if (y > b.maxYY || (y == b.maxYY && x % 2 != 0))
            {
                b.maxYX = x;
                b.maxYY = y;
            }
        }

        /// <summary>
        /// Integer cell at the midpoint of the <see cref="GetIdxBounds"/> box, each axis rounded with Math.Round.
        /// </summary>
        public (int x, int y) GetRoundedCenterIdx()
        {
            var (minX, minY, maxX, maxY) = GetIdxBounds();

            // Math.Round rounds halves to the even neighbour. Example: x bounds 0 and 5 give 2.5,
            // which rounds to 2; bounds 1 and 6 give 3.5, which rounds to 4.
            int midX = (int)(Math.Round((minX + maxX) / 2f) + 0.1);
            int midY = (int)(Math.Round((minY + maxY) / 2f) + 0.1);
            return (midX, midY);
        }

        public override string ToString()
        {
            // Includes only targets and sources, for logging.
            return "{TARGET:" + XyValueArrToString(t) + ", SOURCE:" + XyValueArrToString(s) + "}";
        }

        /// <summary>Displayed text for a cell value using this game's canonical representation.</summary>
        public string FormatValue(int value)
        {
            // A finite allowed-number set comes before the representation; TryParseValue checks in
            // the same order, so text produced here parses back through the same branch.
            if (NumberSet.TryParse(AllowedNumbersCode, out NumberSetSpec numberSet) && numberSet.IsFinite)
            {
                return numberSet.Format(value);
            }
            return Representation.Format(value);
        }

        /// <summary>Parses displayed text into an integer for puzzle check/validation.</summary>
        public bool TryParseValue(string text, out int value)
        {
            if (NumberSet.TryParse(AllowedNumbersCode, out NumberSetSpec numberSet) && numberSet.IsFinite)
            {
                return numberSet.TryParse(text, out value);
            }
            return Representation.TryParse(text, out value);
        }

        private void AppendXyValueArr(StringBuilder sb, int[][] arr, bool allowMissingValue = false)
        {
            // Any representation other than decimal writes values as JSON strings formatted by the
            // Spec; decimal writes plain integers.
            AppendXyValueArr(sb, arr, Representation, !IsDecimalRepresentation, allowMissingValue);
        }

        internal static void AppendXyValueArr(StringBuilder sb, int[][] arr, NumberRepresentation.Spec spec, bool asString, bool allowMissingValue = false)
        {
            // Coordinates are always plain integers and only the value goes through
            // AppendValueToken; a null array gives "[]".
            sb.Append('[');
            if (arr != null)
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }

                    var entry = arr[i];
                    if (allowMissingValue && entry != null && entry.Length == 1)
                    {
                        sb.Append("[");
                        AppendValueToken(sb, entry[0], spec, asString);
                        sb.Append("]");
                        continue;
                    }

                    // A null or too-short row is written as zeros; without allowMissingValue a
                    // one-element row is replaced as well, so its value is not written.
                    if (entry == null || entry.Length < 2)
                    {
                        entry = new int[2];
                    }

                    sb.Append("[").Append(entry[0]).Append(", ").Append(entry[1]);
                    // With allowMissingValue an [x, y] row stays two long; otherwise the missing
                    // value is written as 0, so [3, 4] becomes [3, 4, 0].
                    if (allowMissingValue && entry.Length < 3)
                    {
                        sb.Append("]");
                        continue;
                    }

                    if (entry.Length < 3)
                    {
                        entry = new[] { entry[0], entry[1], 0 };
                    }

                    sb.Append(", ");
                    AppendValueToken(sb, entry[2], spec, asString);
                    sb.Append("]");
                }
            }
            sb.Append(']');
        }

        private static void AppendValueToken(StringBuilder sb, int value, NumberRepresentation.Spec spec, bool asString)
        {
            if (asString)
            {
                sb.Append(MyJsonUtil.ToJson(spec.Format(value)));
            }
            else
            {
                sb.Append(value);
            }
        }

        public string ToJson()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append('{');
            sb.Append("\"t\":");
            // Only targets may keep [v] and [x, y] shapes; every other array is written as
            // triples.
            AppendXyValueArr(sb, t, allowMissingValue: true);

            sb.Append(",\"s\":");
            AppendXyValueArr(sb, s);

            if (sol != null)
            {
                sb.Append(",\"sol\":");
                AppendXyValueArr(sb, sol);
            }

            if (st != null)
            {
                sb.Append(",\"st\":");
                AppendXyValueArr(sb, st);
            }

            // The representation code appears whenever values were written as strings, so FromDict
            // can pick the Spec needed to parse them.
            if (!IsDecimalRepresentation)
            {
                sb.Append(",\"r\":");
                sb.Append(MyJsonUtil.ToJson(RepresentationCode));
            }

            if (!IsDefaultAllowedNumbers)  //#numbersubset
            {
                sb.Append(",\"n\":");
                sb.Append(MyJsonUtil.ToJson(AllowedNumbersCode));
            }

            TargetingMode resolvedTm = TargetingModeResolved;
            if (resolvedTm != TargetingMode.ValueAndPosition)
            {
                // Writes the integer cast of the resolved mode, not the raw tm field.
                sb.Append(",\"tm\":").Append((int)resolvedTm);
            }

            if (gv.HasValue)
            {
                sb.Append(",\"gv\":").Append(gv.Value);
            }

            if (!string.IsNullOrEmpty(msg))
            {
                sb.Append(",\"msg\":");
                sb.Append(MyJsonUtil.ToJson(msg));
            }

            sb.Append('}');
            return sb.ToString();
        }


        public void StripSolution()
        {
            sol = null;  
        }

        /// <summary>Removes the list-play state block written in list mode.</summary>
        public void StripState()
        {
            st = null;  
        }

        /// <summary>
        /// Moves the solution into the list-play state when no state is present, then strips the solution.
        /// </summary>
        public void PrepareForListPlayRestore()
        {
            // Existing non-empty state is kept. Otherwise each solution row is copied into st,
            // with null rows left null; the solution is cleared in every case.
            if (st == null || st.Length == 0)
            {
                if (sol != null && sol.Length > 0)
                {
                    st = new int[sol.Length][];
                    for (int i = 0; i < sol.Length; i++)
                    {
                        if (sol[i] == null)
                        {
                            st[i] = null;
                        }
                        else
                        {
                            st[i] = new int[sol[i].Length];
                            Array.Copy(sol[i], st[i], sol[i].Length);
                        }
                    }
                }
            }

            StripSolution();
        }

        /// <summary>Applies the list-play save rules before writing a game resource.</summary>
        public void ApplyLoadSaveKind(GameSaveKind kind)
        {
            // TaskOnly drops both solution and state; WithSolution keeps the solution and drops
            // state; WithState keeps state and drops the solution. TaskOnly and WithState also
            // trim position-only target values, and any other kind changes nothing.
            switch (kind)
            {
                case GameSaveKind.TaskOnly:
                    StripSolution();
                    StripState();
                    OmitPositionOnlyTargetValues();
                    break;
                case GameSaveKind.WithSolution:
                    StripState();
                    break;
                case GameSaveKind.WithState:
                    StripSolution();
                    OmitPositionOnlyTargetValues();
                    break;
            }
        }

        /// <summary>
        /// Converts position-only target rows back to xy form (v element is not stored).
        /// </summary>
        public void OmitPositionOnlyTargetValues()
        {
            // Acts only when the resolved mode is PositionOnly. Example: [3, 4, 7] is replaced by
            // a new [3, 4]; [x, y] and [v] rows stay as they are.
            if (TargetingModeResolved != TargetingMode.PositionOnly || t == null)
            {
                return;
            }

            for (int i = 0; i < t.Length; i++)
            {
                int[] entry = t[i];
                if (entry != null && entry.Length >= 3)
                {
                    t[i] = new int[] { entry[0], entry[1] };
                }
            }
        }

        public int[][] CopyTargets()
        {
            if (t == null)
            {
                return Array.Empty<int[]>();
            }

            int[][] copy = new int[t.Length][];
            for (int i = 0; i < t.Length; i++)
            {
                // Unlike the copy constructor, null rows stay null here instead of becoming [0,
                // 0].
                copy[i] = t[i] == null ? null : CloneXyValueEntry(t[i], allowMissingValue: true);
            }
            return copy;
        }

        /// <summary>Parses a numeric value token respecting the game's number representation.</summary>
        internal static int ParseValueToken(object token, NumberRepresentation.Spec spec)
        {
            if (token == null)
            {
                throw new InvalidOperationException("Missing cell value.");
            }

            // Numbers from the JSON parser arrive as int, long or double. A long outside the int
            // range wraps, and a double is cut toward zero, so 7.9 gives 7.
            if (token is int v)
            {
                return v;
            }
            if (token is long l)
            {
                return (int)l;
            }
            if (token is double d)
            {
                return (int)d;
            }

            // Any other token is parsed as text by the representation; the plain int.TryParse
            // fallback runs only for code "10", and anything still unparsed throws with the text
            // and the code.
            string text = token.ToString();
            if (spec.TryParse(text, out int parsed))
            {
                return parsed;
            }

            // Plain integer fallback for the decimal representation.
            if (spec.Code == "10" && int.TryParse(text, out int legacy))
            {
                return legacy;
            }

            throw new InvalidOperationException("Cannot parse cell value '" + text + "' for representation " + spec.Code);
        }

        /// <summary>Parses the current 2D JSON data format</summary>        
        public static Game FromJson(string str)
        {
            
            // A null parse result throws with the whole input string in the message.
            Dictionary<string, object> gDict = MyJsonUtil.FromJson(str);
            if (gDict == null)
            {
                throw new InvalidOperationException("String " + str + " cannot be parsed to the game");
            }
            return FromDict(gDict);
        }


        /// <summary>Parses a game from a Dictionary. Here, the dictionary is usually an output of MiniJson.</summary>        
        public static Game FromDict(Dictionary<string, object> gDict)
        {
            if (gDict == null)
            {
                throw new ArgumentNullException(nameof(gDict));
            }

            // The representation is read first because t, s, sol and st values are all parsed with
            // its Spec; an unknown code throws.
            string r = "10";
            if (gDict.TryGetValue("r", out object rObj) && rObj != null)
            {
                r = NumberRepresentation.NormalizeCode(rObj.ToString());
                if (!NumberRepresentation.TryGet(r, out _))
                {
                    throw new InvalidOperationException("Unknown number representation r=" + rObj);
                }
            }

            var spec = NumberRepresentation.Get(r);

            // number subset: optional key "n" //#numbersubset
            string n = "Z";
            if (gDict.TryGetValue("n", out object nObj) && nObj != null)
            {
                n = AllowedNumbers.ParseCodeOrThrow(nObj);
            }

            // 2D format optional key "tm"
            TargetingMode tm = TargetingMode.ValueAndPosition;
            if (gDict.TryGetValue("tm", out object tmObj) && tmObj != null)
            {
                tm = ParseTargetingMode(tmObj);
            }

            // 2D format required key "t"
            if (!gDict.TryGetValue("t", out object tObj) || tObj == null)
            {
                throw new InvalidOperationException("There is no key \"t\" (=target)");
            }

            // The cast throws InvalidCastException if "t" is not a list. Targets accept [v] and
            // [x, y] rows; s, sol and st need triples.
            int[][] t = ParseTriplesList((List<object>)tObj, spec, allowMissingValue: true);

            // 2D format required key "s"
            if (!gDict.TryGetValue("s", out object sObj) || sObj == null)
            {
                throw new InvalidOperationException("There is no key \"s\" (=source)");
            }

            int[][] s = ParseTriplesList((List<object>)sObj, spec, allowMissingValue: false);

            // 2D format optional key "sol"
            int[][] sol = null;
            if (gDict.TryGetValue("sol", out object solObj) && solObj != null)
            {
                sol = ParseTriplesList((List<object>)solObj, spec, allowMissingValue: false);
            }

            // 2D format optional key "st" (one-player list-play state = successful attempts)
            int[][] st = null;
            if (gDict.TryGetValue("st", out object stObj) && stObj != null)
            {
                st = ParseTriplesList((List<object>)stObj, spec, allowMissingValue: false);
            }

            // 2D format optional key "msg"
            string msg = null;
            if (gDict.TryGetValue("msg", out object msgObj) && msgObj != null)
            {
                msg = GameMessage.Clamp(msgObj.ToString());
            }

            // 2D format optional key "gv"
            int? gv = null;
            if (gDict.TryGetValue("gv", out object gvObj) && gvObj != null)
            {
                gv = int.Parse(gvObj.ToString());
            }

            // The initializer overwrites the constructor defaults, and tm is stored as parsed;
            // TargetingModeResolved still goes through CreatorTargeting.
            return new Game
            {
                t = t,
                s = s,
                sol = sol,
                st = st,
                msg = msg,
                gv = gv,
                r = r,
                n = n,
                tm = tm
            };
        }

        internal static TargetingMode ParseTargetingMode(object tmObj)
        {
            // Never throws: null, empty or unknown text all give ValueAndPosition. Numbers and
            // integer text go through ClampTargetingMode, and aliases are matched ignoring case,
            // so "Pos" gives PositionOnly and "3" gives ValueAndPosition.
            if (tmObj == null)
            {
                return TargetingMode.ValueAndPosition;
            }

            if (tmObj is int num)
            {
                return ClampTargetingMode(num);
            }
            if (tmObj is long lng)
            {
                return ClampTargetingMode((int)lng);
            }
            if (tmObj is double dbl)
            {
                return ClampTargetingMode((int)dbl);
            }

            string text = tmObj.ToString()?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return TargetingMode.ValueAndPosition;
            }
            if (int.TryParse(text, out int parsed))
            {
                return ClampTargetingMode(parsed);
            }
            if (string.Equals(text, "p", StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "pos", StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "position", StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "positiononly", StringComparison.OrdinalIgnoreCase))
            {
                return TargetingMode.PositionOnly;
            }
            if (string.Equals(text, "v", StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "val", StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "value", StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "valueonly", StringComparison.OrdinalIgnoreCase))
            {
                return TargetingMode.ValueOnly;
            }

            return TargetingMode.ValueAndPosition;
        }

        private static TargetingMode ClampTargetingMode(int value)
        {
            // Only 1 and 2 are mapped; every other integer, negatives included, gives
            // ValueAndPosition.
            switch (value)
            {
                case 1:
                    return TargetingMode.PositionOnly;
                case 2:
                    return TargetingMode.ValueOnly;
                default:
                    return TargetingMode.ValueAndPosition;
            }
        }

        internal static int[][] ParseTriplesList(List<object> list, NumberRepresentation.Spec spec, bool allowMissingValue = false)
        {
            // A null list gives an empty array. Each item must itself be a list or the cast
            // throws.
            if (list == null)
            {
                return Array.Empty<int[]>();
            }

            int[][] output = new int[list.Count][];
            for (int i = 0; i < list.Count; i++)
            {
                var item = (List<object>)list[i];
                // With allowMissingValue, [v] and [x, y] items are kept at their own length;
                // otherwise an item needs three elements, extra elements are ignored, and [2, 3,
                // 9] becomes [2, 3, 9].
                if (allowMissingValue && item != null && item.Count == 1)
                {
                    output[i] = new[]
                    {
                        ParseValueToken(item[0], spec)
                    };
                    continue;
                }
                if (item == null || item.Count < 2)
                {
                    throw new InvalidOperationException("Expected an array of at least [x, y] or [v].");
                }

                if (allowMissingValue && item.Count == 2)
                {
                    output[i] = new int[2];
                    // Coordinates are parsed from their text with int.Parse and never through the
                    // representation, so only values may be formatted strings.
                    output[i][0] = int.Parse(item[0].ToString());
                    output[i][1] = int.Parse(item[1].ToString());
                    continue;
                }

                if (item.Count < 3)
                {
                    throw new InvalidOperationException("Expected an array of [x, y, v].");
                }

                output[i] = new int[3];
                output[i][0] = int.Parse(item[0].ToString());
                output[i][1] = int.Parse(item[1].ToString());
                output[i][2] = ParseValueToken(item[2], spec);
            }

            return output;
        }
    }
}
