namespace Flux
{
    /// <summary>Drawing2 before cutting: joining the loose lines into contours. A drawing is also the filter of its
    /// part's settings dialog (SheafEdit shows every part setting as it is).</summary>
    public partial class Drawing2 : ISheafEditFilter
    {
        /// <summary>Largest gap (mm) bridged between the ends of two open polylines when bridging gaps</summary>
        public const double CAMGap = 0.05;

        /// <summary>Makes the part polylines ready for tooling: open polylines on one layer whose ends meet are joined
        /// into one (turned where needed), a polyline whose ends meet is closed, zero-length segments go. With
        /// bridgeGaps, ends up to CAMGap apart count as meeting (a line bridges them). Returns the number of
        /// polylines joined or closed.</summary>
        public int PrepareForCAM(bool bridgeGaps = true)
        {
            double gap = bridgeGaps ? CAMGap : GeoTol.Eps;
            int changes = 0;
            var open = E2PlinesStd.Where(a => !a.Pline.IsClosed && a.Pline.Count > 0).ToList();
            for (int i = 0; i < open.Count; i++)
            {   var ep = open[i];
                if (ep == null)
                    continue;                                                       // joined to an earlier one
                var pl = ep.Pline;
                for (bool joined = true; joined && !pl.IsClosed; )
                {   joined = false;
                    for (int j = 0; j < open.Count && !joined; j++)
                    {   var other = open[j];
                        if (j == i || other == null || other.Layer != ep.Layer)
                            continue;
                        var q = other.Pline;
                        if (pl.P2.DistTo(q.P1) > gap && pl.P2.DistTo(q.P2) > gap
                         && pl.P1.DistTo(q.P2) > gap && pl.P1.DistTo(q.P1) > gap)
                            continue;
                        q = q.Clone();
                        if (pl.P2.DistTo(q.P1) > gap && pl.P2.DistTo(q.P2) > gap)
                            pl.Reverse();                                               // join at our start: turn us
                        if (pl.P2.DistTo(q.P1) > gap)
                            q.Reverse();
                        joined = pl.TryAppend(q, gap);
                        if (joined)
                        {   Entities.Remove(other);
                            open[j] = null;
                            changes++;
                        }
                    }
                }
                if (!pl.IsClosed && pl.Count > 1 && pl.P1.DistTo(pl.P2) <= gap)
                {   pl.Close();
                    changes++;
                }
                pl.Cleanup(false);
                ep.Pline = pl;
            }
            foreach (var ep in E2PlinesStd.Where(a => a.Pline.IsClosed))
                ep.Pline.Cleanup(false);
            BoundDirty();
            return changes;
        }
    }
}
