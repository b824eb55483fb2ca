/*
 * Edits the trim fixture's layout settings and exports its drawings. Each editable property writes
 * straight into the owner's trim settings and then calls Tech.DirtyFixture. The text boxes bind to
 * these properties by name through nameof, so renaming a property must keep that link. One button
 * builds a developer debug layout of plate cross-sections from the fixture builder's debug
 * dictionary. Another saves one DXF per plate plus the base plate into a folder named after the
 * owner, and a third opens those same drawings in the editor without writing files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Flux
{
    sealed class FixtureGlob : Glob
    {
        public FixtureGlob(TrimFixtureVM fixture) : base(fixture) {}

        public override void GetUI(List<GElement> set)
        {
            set.Add(new GHeader("Fixture"));

            // Each text box binds by property name with a minimum, maximum and step. For example,
            // plate counts run from 3 to 10 in steps of 1, and the mount offset from 50 to 300 in
            // steps of 10.
            set.Add(new GTextBox("X Plates", EGTag.None, this, nameof(PlatesX), 3, 10, 1));
            set.Add(new GTextBox("Y Plates", EGTag.None, this, nameof(PlatesY), 3, 10, 1));
            set.Add(new GTextBox("Mount offset", EGTag.Length, this, nameof(MountOffset), 50, 300, 10));
            set.Add(new GTextBox("Rib grid padding", EGTag.Length, this, nameof(RibGridPadding), 5, 25, 5));
            set.Add(new GTextBox("Base plate margin", EGTag.Length, this, nameof(BasePlateMargin), 50, 250, 10));

            set.Add(new GTextBox("Rib thickness", EGTag.Length, this, nameof(RibThickness), 2, 5, 0.5));
            set.Add(new GTextBox("Base thickness", EGTag.Length, this, nameof(BaseThickness), 3, 10, 0.5));

            set.Add(new GButton("Debug plates", DbgDumpPlates) { Developer = true });

            set.Add(new GButton("Save fixture DXFs", OutputFixtureDwgs));
            set.Add(new GButton("Show fixture dwgs", ShowFixtureDwgs) { Developer = true });
        }

        public override void GetTips(List<GElement> set)
        {
            set.Add(new GHeader("Fixture"));

            set.Add(new GInfo("X plates", PlatesX));
            set.Add(new GInfo("Y plates", PlatesY));
            set.Add(new GInfo("Mount offset", MountOffset));
            set.Add(new GInfo("Rib grid padding", RibGridPadding));
            set.Add(new GInfo("Base plate margin", BasePlateMargin));
            set.Add(new GInfo("Rib plate thickness", RibThickness));
            set.Add(new GInfo("Base plate thickness", BaseThickness));
        }

        /// <summary>
        /// Like every setter below, this one writes the settings value first and then marks the
        /// fixture dirty, so a rebuild sees the new value.
        /// </summary>
        int PlatesX
        {
            get => Settings.PlatesAlongX;
            set
            {
                Settings.PlatesAlongX = value;
                Tech.DirtyFixture();
            }
        }

        int PlatesY
        {
            get => Settings.PlatesAlongY;
            set
            {
                Settings.PlatesAlongY = value;
                Tech.DirtyFixture();
            }
        }

        float MountOffset
        {
            get => Settings.MountOffset;
            set
            {
                Settings.MountOffset = value;
                Tech.DirtyFixture();
            }
        }

        float RibThickness
        {
            get => Settings.RibThickness;
            set
            {
                Settings.RibThickness = value;
                Tech.DirtyFixture();
            }
        }

        float BaseThickness
        {
            get => Settings.BaseThickness;
            set
            {
                Settings.BaseThickness = value;
                Tech.DirtyFixture();
            }
        }

        float RibGridPadding
        {
            get => Settings.RibGridPadding;
            set
            {
                Settings.RibGridPadding = value;
                Tech.DirtyFixture();
            }
        }

        float BasePlateMargin
        {
            get => Settings.BasePlateMargin;
            set
            {
                Settings.BasePlateMargin = value;
                Tech.DirtyFixture();
            }
        }

        /// <summary>
        /// Produces two separate drawings, one for the plates along X and then one for the plates
        /// along Y.
        /// </summary>
        void DbgDumpPlates()
        {
            DbgDumpPlates(true);
            DbgDumpPlates(false);
        }

        void DbgDumpPlates(bool plateX)
        {
            // With no fixture built there is nothing to lay out, and no drawing is opened.
            if (Tech.Fixture is null) return;

            // The debug dictionary maps each plate to a Dictionary<string, object> of named data:
            // "xvisible" holds List<Segment>, "xsegments" holds a flat List<Point2f> and
            // "xsections" holds List<Pline>.
            var dict      = Tech.DbgFixtureBuilder.Dbg;
            var plateHal  = Tech.Owner.Settings.Trim.RibGridPadding;
            var fixture   = Tech.Fixture;
            var drawing   = new Drawing2();
            // The horizontal position of the current plate's column grows by one plate width per
            // iteration. vGap separates the vertical bands and hGap separates the columns.
            double offset = 0;
            double vGap   = 20;
            double hGap   = 20;

            var allSegsBottom = new List<Pline>();
            var allSegsTop    = new List<Pline>();
            foreach (var plate in fixture.Plates.Where(a => a.AlongX == plateX))
            {
                drawing.Layers.Add(new Layer2("xsection", Color32.Black, ELType.None, Layer2.EUse.PAD));
                drawing.Layers.Add(new Layer2("xsegment", Color32.DarkGreen, ELType.None, Layer2.EUse.PAD));
                drawing.Layers.Add(new Layer2("decoration", Color32.Gray(128), ELType.Dashed, Layer2.EUse.PAD));
                drawing.Layers.Add(new Layer2("constructions", Color32.Gray(192), ELType.None, Layer2.EUse.Construction));
                drawing.Layers.Add(new Layer2("xvisible", Color32.Black, ELType.None, Layer2.EUse.PAD | Layer2.EUse.SolidHatch));
                drawing.Layers.Add(new Layer2("fplate", Color32.Blue, ELType.None, Layer2.EUse.Cut));

                if (dict is not null && dict.TryGetValue(plate, out var rv))
                {
                    var dictSects = (Dictionary<string, object>)rv;
                    if (dictSects.TryGetValue("xvisible", out var xv))
                    {
                        var segs  = (List<Segment>)xv;
                        // The visible segments go in the third band, two band heights up. With
                        // ZSpan 100 and vGap 20 that is y = 240, while xsegments sit at 120 and
                        // sections at 0.
                        var lTran = Matrix2.Translation(offset, 2 * (fixture.MountBound.ZSpan.Length + vGap));
                        var layer = drawing.GetLayer("xvisible");
                        foreach (var seg in segs)
                        {
                            var pline = Pline.MakeLine(seg.A, seg.B);
                            // The untransformed line is also kept, so that after the loop every
                            // plate's segments can be overlaid together in one more column.
                            allSegsBottom.Add(pline);
                            var xform = pline.Clone().Xform(lTran);
                            drawing.Entities.Add(new E2Pline(xform) { Layer = layer });
                        }
                    }
                    if (dictSects.TryGetValue("xsegments", out var ss))
                    {
                        var segs  = (List<Point2f>)ss;
                        var lTran = Matrix2.Translation(offset, fixture.MountBound.ZSpan.Length + vGap);
                        var layer = drawing.GetLayer("xsegment");
                        // The points are read in pairs, (0,1), (2,3) and so on, with each pair
                        // forming one line in the middle band.
                        for (int i = 0; i < segs.Count; i += 2)
                        {
                            var pline = Pline.MakeLine(segs[i], segs[i + 1]);
                            allSegsTop.Add(pline);
                            var xform = pline.Clone().Xform(lTran);
                            drawing.Entities.Add(new E2Pline(xform) { Layer = layer });
                        }
                    }
                    if (dictSects.TryGetValue("xsections", out var sects))
                    {
                        var pls   = (List<Pline>)sects;
                        var lTran = Matrix2.Translation(offset, 0);
                        var layer = drawing.GetLayer("xsection");
                        drawing.Entities.AddRange(pls.Select(a => a.Clone().Xform(lTran)).Select(a => new E2Pline(a) { Layer = layer }));
                    }
                }

                // The plate's own contours are drawn at the base band on the cut layer, under its
                // debug sections.
                foreach (var pline in plate.Contours)
                {
                    var ent = new E2Pline(pline.Clone().Xform(Matrix2.Translation(offset, 0)));
                    ent.Layer = drawing.GetLayer("fplate");
                    drawing.Entities.Add(ent);
                }

                // The next column starts one gap, one plate span and twice the padding further
                // along. A plate along X with YSpan 500, padding 10 and gap 20 advances by 540.
                offset += hGap + (plate.AlongX ? fixture.MountBound.YSpan.Length : fixture.MountBound.XSpan.Length) + 2 * plateHal;
            }

            if (dict is not null)
            {
                // Decoration columns start half a gap plus the padding before the mount bound, and
                // each column is hSpace wide. The vertical divider i is placed at hStart +
                // (i+1)*hSpace.
                var hStart = (plateX ? fixture.MountBound.YMin : fixture.MountBound.XMin) - hGap / 2 - plateHal;
                var hSpace = (plateX ? fixture.MountBound.YSpan.Length : fixture.MountBound.XSpan.Length) + hGap + 2 * plateHal;

                var rgPlates = plateX ? fixture.CountPlateX : fixture.CountPlateY;
                for (int i = 0; i < rgPlates; i++)
                {
                    // Each divider starts half a gap above the top band and drops three band
                    // heights plus the mount offset.
                    var pThru = new Point2(hStart + (i + 1) * hSpace, fixture.MountBound.ZMax + 2 * (fixture.MountBound.ZSpan.Length + vGap) + vGap / 2);
                    var pStop = pThru - new Vector2(0, 3 * (fixture.MountBound.ZSpan.Length + vGap) + fixture.MountOffset);
                    drawing.Entities.Add(new E2Pline(Pline.MakeLine(pThru, pStop)) { Layer = drawing.GetLayer("decoration") });
                }

                // The horizontal guides mark the top of the section band and of the band above it,
                // and they run across every plate column plus one extra.
                var zCeil   = fixture.MountBound.ZMax + vGap / 2;
                var ptLeft  = new Point2(hStart, zCeil);
                var ptRight = ptLeft + new Vector2(rgPlates * hSpace + hSpace, 0);
                drawing.Entities.Add(new E2Pline(Pline.MakeLine(ptLeft, ptRight)) { Layer = drawing.GetLayer("decoration") });
                var zOffs = new Vector2(0, fixture.MountBound.ZSpan.Length + vGap);
                drawing.Entities.Add(new E2Pline(Pline.MakeLine(ptLeft + zOffs, ptRight + zOffs)) { Layer = drawing.GetLayer("decoration") });

                // The combined overlay goes at the final offset, to the right of the last plate,
                // drawn in grey at the same band heights as the per-plate copies.
                var lTran = Matrix2.Translation(offset, 2 * (fixture.MountBound.ZSpan.Length + vGap));
                foreach (var pline in allSegsBottom)
                    drawing.Entities.Add(new E2Pline(pline.Xform(lTran)) { Color = Color32.Gray(96), Layer = drawing.GetLayer("xsegment") });

                lTran = Matrix2.Translation(offset, fixture.MountBound.ZSpan.Length + vGap);
                foreach (var pline in allSegsTop)
                    drawing.Entities.Add(new E2Pline(pline.Xform(lTran)) { Color = Color32.Gray(96), Layer = drawing.GetLayer("xsegment") });
            }

            // Opens the assembled drawing in the editor.
            Hub.Edit(drawing);
        }

        void OutputFixtureDwgs()
        {
            var dlg = new FileDialog(FileDialog.Mode.Open, FileDialog.EPath.Startup);
            if (dlg.Run(BA.MainWin))
            {
                // The chosen dialog path is used as a parent folder, and a subfolder named after
                // the owner is created if it is absent.
                var path = Path.Combine(dlg.FileName, Tech.Owner.DisplayName);
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);

                var fixture = Tech.Fixture;
                // The file letters run through the X plates first and then carry on for the Y
                // plates. With 3 X plates and 4 Y plates the files are A, B, C and then D, E, F,
                // G.
                var chars   = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                for (int iXY = 0; iXY < 2; iXY++)
                {
                    var plateCt = iXY == 0 ? fixture.CountPlateX : fixture.CountPlateY;
                    var alongX  = iXY == 0;
                    for (int iPlate = 0; iPlate < plateCt; iPlate++)
                    {
                        var pathOut = Path.Combine(path, chars[iXY == 0 ? iPlate : fixture.CountPlateX + iPlate] + ".dxf");
                        DXFWriter.Save(fixture.CreateFixtureDwg(iPlate, alongX), pathOut, EUnit.Millimeter);
                    }
                }

                // The base plate is saved alongside the plates as baseplate.dxf. All files are
                // written in millimetres.
                DXFWriter.Save(fixture.EmitBasePlateDwg(), Path.Combine(path, "baseplate.dxf"), EUnit.Millimeter);
            }
        }

        /// <summary>
        /// Opens the same plate and base-plate drawings that OutputFixtureDwgs saves, in the same
        /// order, with one editor per drawing.
        /// </summary>
        void ShowFixtureDwgs()
        {
            var fixture = Tech.Fixture;
            for (int iXY = 0; iXY < 2; iXY++)
            {
                var plateCt = iXY == 0 ? fixture.CountPlateX : fixture.CountPlateY;
                var alongX  = iXY == 0;
                for (int iPlate = 0; iPlate < plateCt; iPlate++)
                    Hub.Edit(fixture.CreateFixtureDwg(iPlate, alongX));
            }

            Hub.Edit(fixture.EmitBasePlateDwg());
        }

        /// <summary>
        /// This is the same settings object DbgDumpPlates reads the padding from, so edits made
        /// here show up in the debug layout after a rebuild.
        /// </summary>
        TrimCAMSettings Settings => Tech.Owner.Settings.Trim;
        TrimTech        Tech     => ((TrimFixtureVM)Obj).Tech;
    }
}
