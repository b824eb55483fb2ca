namespace Flux
{
    /// <summary>The one rule tying a bend's angle, inner radius, thickness, K-factor, allowance (flat width) and deduction
    /// together: allowance = |angle| (r + k t); setback = (r + t) tan(|angle|/2) up to 90°, (r + t) beyond;
    /// deduction = 2 setback - allowance. Angles are the bend (exterior) angle in radians.</summary>
    public static class BendRule
    {
        /// <summary>The length of the neutral fibre through the bend: the flat width of the bend zone.</summary>
        public static double Allowance(double angle, double r, double t, double k) => Math.Abs(angle) * (r + k * t);

        /// <summary>Outside setback: from the tangent point of the bend to the virtual sharp of the outer faces.</summary>
        public static double Setback(double angle, double r, double t)
        {
            double a = Math.Abs(angle);
            return a <= Math.PI / 2 ? (r + t) * Math.Tan(a / 2) : r + t;
        }

        /// <summary>What the flat is shorter than the sum of the two outer flange lengths.</summary>
        public static double Deduction(double angle, double r, double t, double k) => 2 * Setback(angle, r, t) - Allowance(angle, r, t, k);

        /// <summary>The K-factor that gives this allowance (NaN for a straight bend or no thickness).</summary>
        public static double KFromAllowance(double allowance, double angle, double r, double t)
            => Math.Abs(angle) < 1e-9 || t <= 0 ? double.NaN : (allowance / Math.Abs(angle) - r) / t;

        /// <summary>The K-factor that gives this deduction.</summary>
        public static double KFromDeduction(double deduction, double angle, double r, double t)
            => KFromAllowance(2 * Setback(angle, r, t) - deduction, angle, r, t);
    }
}
