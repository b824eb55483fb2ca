namespace Flux;

/// <summary>Marks a member used only through reflection or bindings, so that it is not taken for dead code.</summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class UsedAttribute : Attribute;

/// <summary>A property or enum value that settings panels and tables leave out.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class SkipAttribute : Attribute;

/// <summary>A setting left out of the settings panel under a Trumpf licence.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class SkipTrumpfAttribute : Attribute;

/// <summary>A setting shown also when the settings panel shows less.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class SalientAttribute : Attribute;

/// <summary>An array of enum values edited as an ordered list.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class OrderedAttribute : Attribute;

/// <summary>A setting that gets a wide control.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class WideAttribute : Attribute;

/// <summary>A text setting edited on several lines.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class MultiLineAttribute : Attribute;

/// <summary>A shading setting that may not be set to invisible (its slider starts above "edge").</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NeverInvisibleAttribute : Attribute;

/// <summary>A bool setting whose check box shows the opposite of the value.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class InvertUIAttribute : Attribute;

/// <summary>An enum value offered apart from the common ones in a table's menu of values.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class EccentricAttribute : Attribute;

/// <summary>A panel tag (EGTag value) whose element is not ganged when several objects are edited at once.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class NoGangAttribute : Attribute;

/// <summary>A class whose panel elements report their changes through Hub.Modified.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class HubModifyAttribute : Attribute;

/// <summary>An int property of a panel that holds the index of a choice.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ChoiceAttribute : Attribute;
