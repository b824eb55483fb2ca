using System.ComponentModel;
using System.Globalization;

namespace Flux
{
    /// <summary>The value of one field in a laser condition. ValueF, ValueN and ValueB view the same value as the
    /// field's type (the conditions table binds to them).</summary>
    public class LaserDBFieldValue : INotifyPropertyChanged
    {
        public LaserDBFieldValue(LaserDBField field, object value = null)
        {
            Field = field;
            mValue = value ?? field.Type switch {
                LaserDBField.EFieldType.Float   => 0f,
                LaserDBField.EFieldType.ULong   => 0,
                _                               => (object)false,
            };
        }

        public LaserDBField Field { get; }

        public object Value
        {
            get => mValue;
            set { mValue = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null)); }
        }
        object mValue;

        public float ValueF { get => System.Convert.ToSingle(mValue, CultureInfo.InvariantCulture); set => Value = value; }
        public int ValueN { get => System.Convert.ToInt32(mValue, CultureInfo.InvariantCulture); set => Value = value; }
        public bool ValueB { get => System.Convert.ToBoolean(mValue, CultureInfo.InvariantCulture); set => Value = value; }

        /// <summary>The value as written in the database file</summary>
        public string Text => mValue switch {
            float f => f.ToString(CultureInfo.InvariantCulture),
            bool b  => b ? "true" : "false",
            _       => System.Convert.ToString(mValue, CultureInfo.InvariantCulture),
        };

        /// <summary>Reads a value written by Text for the given field</summary>
        public static LaserDBFieldValue Parse(LaserDBField field, string text) => new(field, field.Type switch {
            LaserDBField.EFieldType.Float   => float.Parse(text, CultureInfo.InvariantCulture),
            LaserDBField.EFieldType.ULong   => int.Parse(text, CultureInfo.InvariantCulture),
            _                               => bool.Parse(text),
        });

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
