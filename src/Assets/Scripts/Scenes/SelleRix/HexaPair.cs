using System;
using Assets.Scripts.Util.HexagonUtil;
using Prefabs;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Two cells of a straight run of three; the third cell of the run is the one the pair belongs to.
    /// The link from as1 to as2 decides the operation (orthogonal runs add/subtract, diagonal runs
    /// multiply/divide, see <see cref="NumberSetOps"/>), the active number set does the arithmetic.
    /// </summary>
    public class HexaPair
    {
        public readonly HexaScript as1;
        public readonly HexaScript as2;

        public HexaPair(HexaScript as1, HexaScript as2)
        {
            this.as1 = as1;
            this.as2 = as2;
        }

        private NumberSetCombineKind Kind()
        {
            return NumberSetOps.KindFromLink(GridLinks.GetLinkValueType(as1.X, as1.Y, as2.X, as2.Y));
        }

        /// <summary>Value the third cell of the run must hold; null when it is not determined.</summary>
        public int? GetAssociatedValue()
        {
            int? v1 = as1.GetValue();
            int? v2 = as2.GetValue();
            if (v1 == null || v2 == null)
                return null;
            return NumberSetOps.Combine(NumberSet.Active, v1.Value, v2.Value, Kind());
        }

        /// <summary>Whether the run's equation holds with <paramref name="value"/> in the third cell.</summary>
        public bool AssociatedEquationHolds(int value)
        {
            int? v1 = as1.GetValue();
            int? v2 = as2.GetValue();
            if (v1 == null || v2 == null)
                return true;
            NumberSetSpec set = NumberSet.Active;
            int? lhs;
            int rhs;
            switch (Kind())
            {
                case NumberSetCombineKind.Add:
                    lhs = set.Add(v1.Value, v2.Value);
                    rhs = value;
                    break;
                case NumberSetCombineKind.RightSubtract:
                    lhs = set.Add(value, v2.Value);
                    rhs = v1.Value;
                    break;
                case NumberSetCombineKind.LeftSubtract:
                    lhs = set.Add(v2.Value, value);
                    rhs = v1.Value;
                    break;
                case NumberSetCombineKind.Multiply:
                    lhs = set.Multiply(v1.Value, v2.Value);
                    rhs = value;
                    break;
                case NumberSetCombineKind.RightDivide:
                    lhs = set.Multiply(value, v2.Value);
                    rhs = v1.Value;
                    break;
                default:
                    lhs = set.Multiply(v2.Value, value);
                    rhs = v1.Value;
                    break;
            }
            return lhs == rhs;
        }

        public bool IsGrounded()
        {
            return as1.IsGrounded && as2.IsGrounded;
        }

        public override bool Equals(object obj)
        {
            return obj is HexaPair other && Equals(as1, other.as1) && Equals(as2, other.as2);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(as1, as2);
        }

        public override string ToString()
        {
            return "HexaPair(" + as1 + ", " + as2 + ")";
        }
    }
}
