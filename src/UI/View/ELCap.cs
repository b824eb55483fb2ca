namespace Flux;

/// <summary>How a line ends.</summary>
public enum ELCap { Flat, Round, Square }
