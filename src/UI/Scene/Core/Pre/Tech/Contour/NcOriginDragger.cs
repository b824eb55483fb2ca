/*
 * Drags the NC origin in the screen plane. It snaps to the nearest snap point within 20 pixels and
 * otherwise follows the cursor. Finishing away from any snap point restores the original location.
 */
namespace Flux;

class NcOriginDragger : DragInScreenPlane
{
    NcOriginPresenter mNcOrg;
    readonly Point3 mOldNcLocation;
    readonly Vector3 mPickOffset;
    List<Point3> mNcOrgSnapPts;
    Action mFinished;
    readonly double mThreshold;

    public NcOriginDragger(NcOriginPresenter ncOrg, Point3 pickPt, Action finished) : base(20)
    {
        mOldNcLocation = ncOrg.NcOriginPt;
        mNcOrg = ncOrg;
        mPickOffset = pickPt - ncOrg.NcOriginPt;
        mNcOrgSnapPts = ncOrg.GetNcOriginSnaps().ToList();
        mFinished = finished;
        mThreshold = 20.0 / Lux.UIScene.PixelsPerMM;
    }
    
    protected override void Action(EAct act)
    {
        var nearestPt = GetNearestSnapPoint();
        if (act == EAct.Cancel) 
            throw new NotImplementedException("DragInPlane does not handle Cancel yet");

        if (act == EAct.Finish)
        {
            // When a snap point is found, nothing is assigned here, because the last Delta already
            // placed the origin on it.
            if (nearestPt == null)
                mNcOrg.NcOriginPt = mOldNcLocation;
            mFinished();
            return;
        }
        mNcOrg.NcOriginPt = nearestPt ?? (Pt - mPickOffset);
    }

    Point3? GetNearestSnapPoint()
    {
        var dist = mThreshold;
        var pickPt = PDef.Snap(Pt - mPickOffset);
        Point3? snapPt = null;
        for (int idx = mNcOrgSnapPts.Count - 1; idx >= 0; --idx)
        {
            // Candidates are compared after snapping but returned raw.
            var d = pickPt.DistTo(PDef.Snap(mNcOrgSnapPts[idx]));
            if (d < dist)
            {
                dist = d;
                snapPt = mNcOrgSnapPts[idx];
            }
        }
        return snapPt;
    }
}
