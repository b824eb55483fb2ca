using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Flux
{
    public static partial class BA
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The value at a dotted path of fields and properties ("Settings.RItemDefault.HeaderBold"), static ones
        /// included, or null if a step is missing (or there is no object)</summary>
        public static object GetField(object obj, string path)
        {
            if (obj == null) return null;
            foreach (var name in path.Split('.'))
            {
                if (obj == null) return null;
                var m = FindMember(obj.GetType(), name);
                if (m == null) return null;
                obj = GetValue(m, obj);
            }
            return obj;
        }

        /// <summary>Sets the value at a dotted path, converting it to the member's type; structs on the way are written back.
        /// Returns false if a step is missing or the member cannot be written.</summary>
        public static bool SetField(object obj, string path, object value)
        {
            if (obj == null) return false;
            int dot = path.IndexOf('.');
            var m = FindMember(obj.GetType(), dot < 0 ? path : path[..dot]);
            if (m == null) return false;
            if (dot < 0)
            {   if (m is PropertyInfo { CanWrite: false }) return false;
                if (!TryChangeType(value, MemberType(m), out var v)) return false;
                SetValue(m, obj, v);
                return true;
            }
            object child = GetValue(m, obj);
            if (!SetField(child, path[(dot + 1)..], value)) return false;
            if (child.GetType().IsValueType)
            {   if (m is PropertyInfo { CanWrite: false }) return false;
                SetValue(m, obj, child); // the child is a boxed copy: write it back
            }
            return true;
        }

        /// <summary>The declared type of the member at a dotted path starting from the type, or null</summary>
        public static Type GetFieldType(Type type, string path)
        {
            foreach (var name in path.Split('.'))
            {
                var m = type == null ? null : FindMember(type, name);
                if (m == null) return null;
                type = MemberType(m);
            }
            return type;
        }

        static MemberInfo FindMember(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, AnyInstance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
                var f = t.GetField(name, AnyInstance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        static Type MemberType(MemberInfo m) => m is PropertyInfo p ? p.PropertyType : ((FieldInfo)m).FieldType;
        static object GetValue(MemberInfo m, object obj) => m is PropertyInfo p ? p.GetValue(obj) : ((FieldInfo)m).GetValue(obj);
        static void SetValue(MemberInfo m, object obj, object v)
        {
            if (m is PropertyInfo p) p.SetValue(obj, v);
            else ((FieldInfo)m).SetValue(obj, v);
        }

        static bool TryChangeType(object value, Type type, out object result)
        {
            result = value;
            if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (type.IsInstanceOfType(value)) return true;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (target.IsEnum)
                    result = value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
                else
                    result = System.Convert.ChangeType(value, target, InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException or ArgumentException)
            {
                return false;
            }
        }

        /// <summary>A deep copy of the object: ICloneable objects clone themselves, arrays, lists and fields are copied
        /// member by member; shared references stay shared in the copy. Strings, delegates and types are not copied.</summary>
        public static T Clone<T>(T obj) => (T)DeepCopy(obj, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));

        static object DeepCopy(object obj, Dictionary<object, object> done)
        {
            if (obj == null) return null;
            var type = obj.GetType();
            if (type.IsPrimitive || type.IsEnum || obj is string or Delegate or Type or MemberInfo or decimal) return obj;
            if (!type.IsValueType && done.TryGetValue(obj, out var copied)) return copied;
            if (obj is Array arr)
            {
                var a = (Array)arr.Clone();
                done[obj] = a;
                if (arr.Rank == 1 && !type.GetElementType().IsPrimitive)
                    for (int i = 0; i < arr.Length; i++) a.SetValue(DeepCopy(arr.GetValue(i), done), i);
                return a;
            }
            if (!type.IsValueType && obj is ICloneable c)
                return done[obj] = c.Clone();
            object copy = type.IsValueType ? obj : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType) done[obj] = copy;
            for (var t = type; t != null; t = t.BaseType)
                foreach (var f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, DeepCopy(f.GetValue(obj), done));
            return copy;
        }
    }
}
