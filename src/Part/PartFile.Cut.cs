using System.Text.Json;
using System.Text.Json.Serialization;

namespace Flux
{
    internal static partial class PartFile
    {
        /// <summary>A cutting step as the part file keeps it: its kind, the drawing entity it cuts (its index) and what was
        /// set on it (Scrap null: no scrap cut)</summary>
        record CutRec(string Kind, int Entity, int CCId, bool UserModified, string Settings, float StartLie, bool? Reversed,
                      double[] Joints, bool EndJoint, bool StartsOnSheetEdge, bool EndsOnSheetEdge, PlineCut.CCChange[] CCChanges,
                      float[][] Corners, BevelData Bevel, PlineCut.BevelChangePoint[] BevelChanges, string Scrap, int ScrapCCId,
                      string Text, float FontHeight, double Angle, double[] At);

        /// <summary>An atom of the part's sequence as the part file keeps it: its step (its index among the steps as read
        /// back) and what the sequence table set on it (waypoints x, y, ...)</summary>
        record AtomRec(int Step, float[] Via, bool Stop, bool LowZ, bool PingPongOff, float Height, short Frame);

        /// <summary>
        /// Named float literals let StartLie be written as NaN when no approach lie is fixed.
        /// False, zero and null fields are left out and read back as those same defaults.
        /// </summary>
        static readonly JsonSerializerOptions sCutJson = new() {
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
        };

        /// <summary>The part's cutting: "CUTCFG|machine|page|retain sequence|settings", then a "CUT|step" line a step on a
        /// drawing entity or a marking (other steps on no entity are left out), then the sequence when it is made
        /// ("CUTSEQ|atoms")</summary>
        static void WriteCut(TextWriter w, Part part)
        {
            var tech = part.CutTech;
            // A cutting made for another drawing is not written, since its entity indexes would
            // not point into this part's drawing.
            if (tech == null || tech.Dwg != part.Dwg)
                return;
            var cfg = tech.Config;
            w.WriteLine($"CUTCFG|{Esc(cfg.Machine?.Id)}|{cfg.LaserPage?.Id ?? -1}|{tech.RetainNativeSeq}|{SettingsText(cfg)}");
            // ReadCut adds each written step and then its scrap right after it. Keeping that same
            // order here makes the atom step indexes match tech.Steps as read back.
            var kept = new List<CutStep>();                                         // the steps in the order ReadCut makes them
            // Scrap cuts are not written as steps of their own. Each one travels in its PlineCut's
            // record and is put back right after it.
            foreach (var s in tech.Steps.Where(a => a is not ScrapCut))
            {   var tc = s as TraceCut;
                var pc = s as PlineCut;
                var lt = s as LaserText;
                var rec = new CutRec(s.GetType().Name, part.Dwg.Entities.IndexOf(s.Entity), (s as LaserStep)?.CCId ?? -1, s.UserModified,
                    SettingsText(s), tc?.FixedApproachLie ?? float.NaN, tc?.mReversed, tc?.Wirejoints.ToArray(), tc?.EndJoint ?? false,
                    tc?.StartsOnSheetEdge ?? false, tc?.EndsOnSheetEdge ?? false, pc?.CCChanges.ToArray(),
                    pc?.CornerOverrules?.Values.Select(a => new[] { a.Node, (float)a.Treatment, a.Radius, a.DwellTime }).ToArray(),
                    tc?.BD, pc?.BevelChangePoints?.ToArray(), pc?.Scrap == null ? null : SettingsText(pc.Scrap), pc?.Scrap?.CCId ?? -1,
                    lt?.Text, lt?.FontHeight ?? 0, lt?.Angle ?? 0, lt == null ? null : [lt.Position.X, lt.Position.Y]);
                // A step on no entity is kept only when it is a marking, which is rebuilt at At.
                // An atom of a dropped step gets index -1 in CUTSEQ, so ReadCut then keeps the
                // fresh sequence instead.
                if (rec.Entity < 0 && lt == null)
                    continue;
                w.WriteLine($"CUT|{Esc(JsonSerializer.Serialize(rec, sCutJson))}");
                kept.AddRange(pc?.Scrap == null ? [s] : [s, pc.Scrap]);
            }
            if (tech.IsSequenceReady)
                w.WriteLine($"CUTSEQ|{Esc(JsonSerializer.Serialize(tech.Sequence.Atoms.Select(a => new AtomRec(kept.IndexOf(a.Step),
                    a.Waypoints?.SelectMany(p => new[] { p.X, p.Y }).ToArray(), a.MachineStop, a.LowZTravelAfter, a.PingPongOff,
                    a.SafeTraverseHeight, a.NFrame)), sCutJson))}");
        }

        /// <summary>Makes the part's cutting technology from the lines WriteCut wrote (none: the part has none yet)</summary>
        static void ReadCut(Part part, List<string[]> lines)
        {
            // Without a config line, or when the machine is unknown or does not cut, the part is
            // left with no cutting technology.
            if (lines.FirstOrDefault(a => a[0] == "CUTCFG") is not { } c || Machine.Get(Unesc(c[1]) ?? "", silent: true) is not CutMachine mc)
                return;
            var dwg = part.Dwg;
            var cfg = new CutConfig(mc, part.MatlName, part.Thickness, mc.Book.Pages.FirstOrDefault(a => a.Id == int.Parse(c[2])))
                { SHDict = Settings(Unesc(c[4])) };
            var tech = part.CutTech = new FlatTech(dwg, cfg) { RetainNativeSeq = bool.Parse(c[3]) };
            // Outer flags are refreshed from the drawing before any step is built on its plines.
            var outer = dwg.OuterPlinesStd.ToHashSet();
            foreach (var ep in dwg.E2Plines)
                ep.Pline.IsOuter = outer.Contains(ep.Pline);
            foreach (var r in lines.Where(a => a[0] == "CUT").Select(a => JsonSerializer.Deserialize<CutRec>(Unesc(a[1]), sCutJson)))
            {   var e = r.Entity >= 0 ? dwg.Entities[r.Entity] : null;
                CutStep s = r.Kind switch {
                    nameof(PlineCut) => new PlineCut((E2Pline)e, cfg),
                    nameof(StitchCut) => new StitchCut((E2Pline)e, cfg),
                    nameof(PointCut) => new PointCut(e, cfg),
                    nameof(LaserText) => new LaserText(e as E2Point ?? new E2Point(new Point2(r.At[0], r.At[1])), cfg) { Text = r.Text, FontHeight = r.FontHeight, Angle = r.Angle },
                    _ => null };
                if (s == null)
                    continue;
                s.SHDict = Settings(Unesc(r.Settings));
                if (s is LaserStep ls)
                    ls.CCId = r.CCId;
                if (s is TraceCut tc)
                {   tc.FixedApproachLie = r.StartLie;
                    tc.mReversed = r.Reversed;
                    tc.Wirejoints.AddRange(r.Joints ?? []);
                    tc.EndJoint = r.EndJoint;
                    tc.StartsOnSheetEdge = r.StartsOnSheetEdge;
                    tc.EndsOnSheetEdge = r.EndsOnSheetEdge;
                    tc.BD = r.Bevel;
                }
                // The PlineCut is added before its scrap, the order WriteCut counted in.
                tech.Steps.Add(s);
                if (s is PlineCut pc)
                {   foreach (var a in r.CCChanges ?? [])
                        pc.AddCCChange(a);
                    foreach (var a in r.Corners ?? [])
                        pc.AddCornerData(new CornerTreatmentOverride(new CornerData((int)a[0], (ECornerTreatment)a[1], a[2]), pc.Settings)
                            { Radius = a[2], DwellTime = a[3] });
                    foreach (var a in r.BevelChanges ?? [])
                        pc.AddBevelChangePoint(a);
                    if (r.Scrap != null)
                        tech.Steps.Add(pc.Scrap = new ScrapCut(pc) { SHDict = Settings(Unesc(r.Scrap)), CCId = r.ScrapCCId });
                }
                s.UserModified = r.UserModified;
            }
            // the sequence as it was (when its atoms are those of the steps read)
            if (lines.FirstOrDefault(a => a[0] == "CUTSEQ") is { } q && JsonSerializer.Deserialize<AtomRec[]>(Unesc(q[1]), sCutJson) is { } recs
                && tech.Sequence is var seq && seq.Count == tech.Steps.Count && recs.Select(a => a.Step).Order().SequenceEqual(Enumerable.Range(0, seq.Count)))
            {   var atoms = seq.Atoms.ToDictionary(a => a.Step);
                seq.Atoms.Clear();
                foreach (var r in recs)
                {   var a = atoms[tech.Steps[r.Step]];
                    a.Waypoints = r.Via?.Chunk(2).Select(p => new Point2f(p[0], p[1])).ToArray();
                    (a.MachineStop, a.LowZTravelAfter, a.PingPongOff, a.SafeTraverseHeight, a.NFrame) = (r.Stop, r.LowZ, r.PingPongOff, r.Height, r.Frame);
                    seq.Atoms.Add(a);
                }
                // Routing is redone once the saved order and waypoints are in place.
                seq.Reroute();
            }
        }

        /// <summary>The settings set at a site as one escaped text (Sheaf.Save), and back</summary>
        static string SettingsText(ISheafSite site)
        {
            var w = new StringWriter();
            new Sheaf(site).Save(w, true);
            return Esc(w.ToString());
        }

        static Dictionary<SH, object> Settings(string text)
        {
            var dict = new Dictionary<SH, object>();
            Sheaf.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text ?? "")), dict);
            // Empty or missing text gives null, not an empty dictionary.
            return dict.Count == 0 ? null : dict;
        }
    }
}
