namespace Flux
{
    /// <summary>A column of the laser conditions table (power, speed, gas pressure...): its name, type, limits
    /// and, for choices, the values allowed. The fields are declared at the top of a laser database file.</summary>
    public class LaserDBField
    {
        public enum EFieldType { Float, ULong, Bool }

        public LaserDBField(string name, EFieldType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public EFieldType Type { get; }

        /// <summary>Factor from the metric value to the inch value shown (1 when the field has no length unit)</summary>
        public double MetricToInch { get; set; } = 1;

        public double FMin { get; set; } = double.MinValue;
        public double FMax { get; set; } = double.MaxValue;
        public int NMin { get; set; } = int.MinValue;
        public int NMax { get; set; } = int.MaxValue;

        /// <summary>The float values the field may take (null: any within FMin..FMax)</summary>
        public List<float> AllowedFValues { get; set; }
        /// <summary>The names of the choices of an integer field (the value is the index)</summary>
        public List<string> AllowedSValues { get; set; }
        /// <summary>The integer values the field may take</summary>
        public List<int> AllowedNValues { get; set; }

        public override string ToString() => Name;
    }
}
