namespace Flux;

/// <summary>The label of a setting: a string id, translated when shown.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NomAttribute(int strID) : Attribute
{
    public int StrID { get; } = strID;
}

/// <summary>The heading of the group a setting starts: a string id, translated when shown.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class GroupNomAttribute(int strID) : Attribute
{
    public int StrID { get; } = strID;
}

/// <summary>The tooltip of a setting: a string id, or a picture under wad:ui/info/.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class InfoAttribute : Attribute
{
    public InfoAttribute(int strID) => StrID = strID;
    public InfoAttribute(string imageFilename) => ImageFilename = imageFilename;

    public int StrID { get; }
    public string ImageFilename { get; }
}

/// <summary>A bool panel property shown as a switch labelled by <see cref="Tag"/>.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class BoolSWAttribute(EGTag tag) : Attribute
{
    public EGTag Tag { get; } = tag;
}

/// <summary>A string[] panel property that lists the translated names of <see cref="EnumType"/>.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class StringsOfAttribute(Type enumType) : Attribute
{
    public Type EnumType { get; } = enumType;
}
