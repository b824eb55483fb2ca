namespace Flux;

/// <summary>The segments the extend tool proposes: extended to the nearest boundary (or by the typed offset, negative
/// shortens), dragged along its own line or circle, or two segments joined at their crossing.</summary>
internal sealed partial class Extender
{
    /// <summary>The picked segment with its end nearer the mouse moved: by the typed offset if one is given, else to
    /// the nearest crossing with the boundary; null if it cannot be extended. pt is the new end.</summary>
    Segment? MakeExtendSegment(
        out Point2 pt)
    {
        pt = Point2.Nil;

        if ((mE2P == null && mE2B == null) ||
            mSeg.IsCircle)
        {
            return null;
        }

        var len = mSeg.Length;

        if (len < MinExtend)
        {
            return null;
        }

        if (Offset != 0d)
        {
            return SegmentEdit.ExtendedBy(mSeg, Left, Offset, out pt);
        }

        var best = Left ? double.MinValue : double.MaxValue;

        foreach (var pline in Boundary)
        {
            ExtendToPline(pline, ref best, MinExtend / len);
        }

        if (best == double.MinValue ||
            best == double.MaxValue)
        {
            return null;
        }

        pt = mSeg.GetPointAt(best);

        return SegmentEdit.WithEnd(mSeg, Left, pt);
    }

    /// <summary>The dragged segment: its end nearer the pick follows the mouse along the segment's line (or circle).</summary>
    Segment MakeDragSegment(
        out Point2 pt)
    {
        pt = SegmentEdit.OnCarrier(mSeg, PtRecent);

        return SegmentEdit.WithEnd(mSeg, Left, pt);
    }

    /// <summary>The first picked segment and the one under the mouse, each trimmed or extended to their crossing
    /// (the one nearest the picks), keeping the side each was picked on; null if they do not cross.</summary>
    Segment[] MakeJoinSegments(
        out Point2 pt)
    {
        pt = Point2.Nil;

        if (mJoin == null ||
            mE2P == null ||
            (mJoin.Item1 == mE2P && mJoin.Item3 == mIndex))
        {
            return null;
        }

        return SegmentEdit.Join(mJoin.Item2, mJoin.Item4, mSeg, mLie, out pt);
    }
}
