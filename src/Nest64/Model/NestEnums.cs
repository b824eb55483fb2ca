namespace Flux
{
    /// <summary>Direction of the grain (rolling direction) of a sheet or of a part's drawing</summary>
    public enum EGrain { None, Horizontal, Vertical }

    /// <summary>A corner of a sheet, in the order of Bound2.GetCorner (counter-clockwise from bottom-left)</summary>
    public enum ECorner { BL, BR, TR, TL }

    /// <summary>How far a nest part is ready: file missing, no nestable outline, material not the job's, valid (tooled)</summary>
    public enum ENestPartState { Missing, Invalid, MaterialMismatch, Valid, Optimized = Valid }

    /// <summary>What is wrong with a layout's cutting (flags)</summary>
    [Flags]
    public enum ECutStatus { None = 0, Collisions = 1, OutsideSheet = 2, GrainMismatch = 4, NoTooling = 8 }

    /// <summary>Why a layout was not saved to the repository</summary>
    public enum EWhyNot { None, DirtyKids }

    public static class NestEnumExtensions
    {
        /// <summary>The longer names of the corners</summary>
        extension(ECorner)
        {
            public static ECorner LeftBottom => ECorner.BL;
            public static ECorner RightBottom => ECorner.BR;
            public static ECorner RightTop => ECorner.TR;
            public static ECorner LeftTop => ECorner.TL;
        }

        /// <summary>The unit vector from the corner along its edge, counter-clockwise round the sheet</summary>
        public static Vector2 DirectionVector(this ECorner c) => c switch
        {
            ECorner.BL => new Vector2(1, 0),
            ECorner.BR => new Vector2(0, 1),
            ECorner.TR => new Vector2(-1, 0),
            _ => new Vector2(0, -1),
        };

        public static Point2 GetCorner(this Bound2 b, ECorner c) => b.GetCorner((int)c);

        /// <summary>The problems named, comma separated</summary>
        public static string ToS(this ECutStatus s)
            => s == ECutStatus.None ? "" : string.Join(", ", Enum.GetValues<ECutStatus>().Where(a => a != 0 && s.HasFlag(a)).Select(a => a.ToString()));
    }
}
