using System.Globalization;

namespace Flux
{
    /// <summary>Converts a value to another type the way a settings control needs it (a spin box's double to the
    /// property's float, int or short, a number to an enum)</summary>
    public static class Converter
    {
        /// <summary>The value as the type (null stays null; numbers to integers are rounded)</summary>
        public static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is double or float && Type.GetTypeCode(type) is TypeCode.Int16 or TypeCode.Int32 or TypeCode.Int64 or TypeCode.Byte)
                value = Math.Round(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
