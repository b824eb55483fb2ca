/*
 * Drags a contour entry marker in the screen plane. The marker follows the cursor but jumps to the
 * nearest sampled contour point within 20 pixels. Finish keeps that point's contour offset, or
 * restores the original marker and offset if no point was near.
 */
namespace Flux;

[DragOp(Draw = false)]
class ContourEntryDragger : DragInScreenPlane
{
    ContourEntryPresenter mContourEntry;
    readonly (Point3, double) mOld;
    readonly Vector3 mPickOffset;
    readonly double mThreshold;
    readonly List<(Point3, Point3, double)> mSamplePts; // (rawPt, snapped, contourOffset)
    Action mFinished;

    public ContourEntryDragger(ContourEntryPresenter contourEntry, Point3 pickPt, Action finished) : base(20)
    {
        mContourEntry = contourEntry;
        mOld = (contourEntry.MarkerPosition, contourEntry.ContourEntryOffset);
        mPickOffset = pickPt - contourEntry.MarkerPosition;
        mFinished = finished;
        // Each sample keeps its raw point, its snapped point and its contour offset. Matching uses
        // the snapped point, while the marker is placed at the raw point.
        mSamplePts = contourEntry.GetContourPoints().Select(a => (a.Item1, PDef.Snap(a.Item1), a.Item2)).ToList();
        // Converts 20 screen pixels to model millimetres.
        mThreshold = 20.0 / Lux.UIScene.PixelsPerMM;
    }
    
    protected override void Action(EAct act)
    {
        var nearestPt = GetNearestPointInfoIndex();
        if (act == EAct.Cancel) 
            throw new NotImplementedException("DragInPlane does not handle Cancel yet");

        if (act == EAct.Finish)
        {
            if (nearestPt == null)
            {
                mContourEntry.ContourEntryOffset = mOld.Item2;
                mContourEntry.MarkerPosition = mOld.Item1;
            }
            else
                mContourEntry.ContourEntryOffset = nearestPt.Value.Item2;
            mFinished();
            return;
        }
        if (nearestPt == null)
        {
            // With no sample in range, the marker follows the cursor and keeps the grab offset.
            mContourEntry.MarkerPosition = Pt - mPickOffset;
            return;
        }
        mContourEntry.MarkerPosition = nearestPt.Value.Item1;
    }

    public override void OnDraw()
    {
        Lux.Color = Color32.Red;
        var shift = new Vector3(0, 0, 10);
        Lux.Draw(EDraw.Point, mSamplePts.Select(a => a.Item2 + shift));
        
        Lux.Color = Color32.DarkRed;
        shift = new Vector3(0, 0, 5);
        Lux.Draw(EDraw.Point, mSamplePts.Select(a => a.Item1 + shift));
    }

    (Point3, double)? GetNearestPointInfoIndex()
    {
        var dist = mThreshold;
        // Removing the pick offset measures from where the marker would be, not from the cursor.
        var pickPt = PDef.Snap(Pt - mPickOffset);
        int index = -1;
        // The scan runs from the end and uses a strict less-than, so when two samples are at equal
        // distance, the one with the higher index wins.
        for (int idx = mSamplePts.Count - 1; idx >= 0; --idx)
        {
            var d = pickPt.DistTo(mSamplePts[idx].Item2);
            if (d < dist)
            {
                dist = d;
                index = idx;
            }
        }

        // Returns the raw point and its contour offset, not the snapped point.
        return index != -1 ? (mSamplePts[index].Item1, mSamplePts[index].Item3) : null;
    }
}
