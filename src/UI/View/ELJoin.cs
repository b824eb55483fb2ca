namespace Flux;

/// <summary>How two segments of a line meet.</summary>
public enum ELJoin { Miter, Round, Bevel }
