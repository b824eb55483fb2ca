/*
 * Exposes one segment of a polyline entity as its own selectable object (PlineSegProxy, holding
 * the entity and a segment index). Its glob draws the segment on the PathMachine layer. The glob
 * lets the user select matching arcs, step to the previous or next segment, or go up to the owning
 * polyline.
 */
namespace Flux;

[Glob(Draw = true)]
internal class PlineSegProxyGlob : Glob
{
    private readonly PlineSegProxy mPSP;
    private readonly Pline mPline;

    public PlineSegProxyGlob(PlineSegProxy psp) : base(psp)
        => (mPSP, mPline) = (psp, psp.EPline.Pline);

    public override void GetUI(List<GElement> set)
    {
        Header(nameof(Segment));

        //__________Similar
        var seg = mPline[mPSP.NSeg];
        // Similar-segment selection is offered only for curved segments spanning PiHalf.
        if (seg.IsCurved && seg.AngularSpan.EQ(PiHalf))
            Selection(EGTag.SimilarSegs, SelectSimilarSegs);

        //__________Navigation
        Navigate(GNavigate.EDir.Up, EGTag.SelectPline, SelectPline);
        Navigate(GNavigate.EDir.Prev, EGTag.PrevSeg, () => SelectSeg(-1));
        Navigate(GNavigate.EDir.Next, EGTag.NextSeg, () => SelectSeg(+1));
    }

    public override void OnDraw()
    {
        var seg = mPline[mPSP.NSeg];
        Lux.Layer = ELayer.PathMachine;
        Lux.DrawPline(seg.ToPline());
    }

    private void SelectPline() => BHub.Selection = mPSP.EPline;

    private void SelectSimilarSegs()
    {
        var sel = new List<PlineSegProxy>();

        var seg = mPline[mPSP.NSeg];
        for (var nSeg = 0; nSeg < mPline.Count; nSeg++)
        {
            var seg0 = mPline[nSeg];
            // Matches on both radius and angular span within EQ tolerance, and includes the
            // current segment.
            if (seg0.IsCurved && seg0.Radius.EQ(seg.Radius) && seg0.AngularSpan.EQ(seg.AngularSpan))
                sel.Add(new PlineSegProxy(mPSP.EPline, nSeg));
        }

        BHub.Selection = sel;
    }

    private void SelectSeg(int delta)
    {
        var nCount = mPline.Count;
        // Wraps around in both directions: with 4 segments, 0 - 1 gives (0-1+4)%4 = 3, and 3 + 1
        // gives 0.
        var nNext = (mPSP.NSeg + delta + nCount) % nCount;
        BHub.Selection = new PlineSegProxy(mPSP.EPline, nNext);
    }
}

//===========================================
internal class PlineSegProxy
{
    public readonly E2Pline EPline;
    public readonly int NSeg;

    public PlineSegProxy(E2Pline ep, int nSeg)
        => (EPline, NSeg) = (ep, nSeg);
}
