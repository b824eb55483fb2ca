namespace Geo;

/// <summary>Direction in which a closed pline runs round its inside.</summary>
public enum EWinding { None, CCW, CW }
