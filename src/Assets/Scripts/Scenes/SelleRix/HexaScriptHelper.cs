using System.Collections.Generic;
using Assets.Scripts.Util.HexagonUtil;
using Prefabs;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Searches over runs of three cells: pairs of cells that lie in such a run (neighbours or
    /// two apart on a line) and the cells that complete a run with a pair.
    /// </summary>
    public static class HexaScriptHelper
    {
        /// <summary>Pairs of the given cells that lie in a run of three.</summary>
        public static HashSet<HexaPair> FindConnectedPairs(List<HexaScript> cells)
        {
            var result = new HashSet<HexaPair>();
            for (int i = 0; i < cells.Count; i++)
            {
                for (int j = i + 1; j < cells.Count; j++)
                {
                    AddIfLinked(result, cells[i], cells[j]);
                }
            }
            return result;
        }

        /// <summary>Cells of the field that complete a run of three with one of the pairs.</summary>
        public static HashSet<HexaScript> FindConnectedHexasByPairList(HashSet<HexaPair> pairs)
        {
            var result = new HashSet<HexaScript>();
            foreach (HexaPair pair in pairs)
            {
                foreach (HexaScript hex in CompletingCells(pair))
                {
                    result.Add(hex);
                }
            }
            return result;
        }

        /// <summary>Pairs inside optional ∪ mandatory with at least one cell in mandatory.</summary>
        public static HashSet<HexaPair> FindConnectedPairsByOptAndMandSet(SortedSet<HexaScript> optional, SortedSet<HexaScript> mandatory)
        {
            var all = new List<HexaScript>(mandatory);
            foreach (HexaScript hex in optional)
            {
                if (!mandatory.Contains(hex))
                    all.Add(hex);
            }
            var result = new HashSet<HexaPair>();
            int mandCount = mandatory.Count;
            for (int i = 0; i < mandCount; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    AddIfLinked(result, all[i], all[j]);
                }
            }
            return result;
        }

        /// <summary>Candidates that complete a run of three with one of the pairs; they are removed from the candidates.</summary>
        public static SortedSet<HexaScript> FindRemoveCellsConnectedByPairs(SortedSet<HexaScript> candidates, HashSet<HexaPair> pairs)
        {
            var result = new SortedSet<HexaScript>();
            foreach (HexaPair pair in pairs)
            {
                foreach (HexaScript hex in CompletingCells(pair))
                {
                    if (candidates.Contains(hex))
                        result.Add(hex);
                }
            }
            candidates.ExceptWith(result);
            return result;
        }

        private static void AddIfLinked(HashSet<HexaPair> pairs, HexaScript a, HexaScript b)
        {
            if (a == null || b == null || a == b)
                return;
            if (GridLinks.GetLinkValueType(a.X, a.Y, b.X, b.Y) == LinkValueType.None)
                return;
            pairs.Add(a.CompareTo(b) < 0 ? new HexaPair(a, b) : new HexaPair(b, a));
        }

        private static List<HexaScript> CompletingCells(HexaPair pair)
        {
            var result = new List<HexaScript>();
            ICellGrid<HexaScript> grid = pair.as1.MyFieldScript?.HpArr;
            if (grid == null)
                return result;
            int dx = pair.as2.X - pair.as1.X;
            int dy = pair.as2.Y - pair.as1.Y;
            if (dx % 2 == 0 && dy % 2 == 0)
            {
                // two apart: the middle cell completes the run
                AddCell(result, grid, pair.as1.X + dx / 2, pair.as1.Y + dy / 2);
            }
            else
            {
                // neighbours: the cells before and after them on the line
                AddCell(result, grid, pair.as1.X - dx, pair.as1.Y - dy);
                AddCell(result, grid, pair.as2.X + dx, pair.as2.Y + dy);
            }
            return result;
        }

        private static void AddCell(List<HexaScript> list, ICellGrid<HexaScript> grid, int x, int y)
        {
            HexaScript hex = grid.GetObj(x, y);
            if (hex != null)
                list.Add(hex);
        }
    }
}
