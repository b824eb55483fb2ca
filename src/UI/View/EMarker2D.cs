namespace Flux;

/// <summary>Symbol drawn by <see cref="Lux.DrawMarker"/>, in a coordinate system.</summary>
public enum EMarker2D
{
    Plus, Plus0, Cross, CrossMark, AngleCross, Minus, Add, Circle, CircleH, Circular3, Diamond, FilledSquare,
    CheckMark, Zero, Down, Observer, AlignLeft, AlignCenter, AlignRight
}
