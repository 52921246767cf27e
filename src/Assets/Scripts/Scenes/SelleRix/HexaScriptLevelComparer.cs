using System.Collections.Generic;
using Prefabs;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Orders cells by path level; cells on the same level by position, so a sorted set keeps each one.</summary>
    public class HexaScriptLevelComparer : IComparer<HexaScript>
    {
        public int Compare(HexaScript a, HexaScript b)
        {
            int byLevel = a.Lev.CompareTo(b.Lev);
            return byLevel != 0 ? byLevel : a.CompareTo(b);
        }
    }
}
