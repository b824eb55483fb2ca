/*
 * Hosts one Part in a document tab. It picks a view (skin) from those the part's current data
 * supports, and keeps a matching edit agent for that view. Activate makes this editor the static
 * Current and hooks up keys, tooltips and undo; deactivating undoes each of these. The Show*
 * commands run the part's switch operations and then set DocSkin, which goes through the Skin
 * setter; that setter re-runs the silent switch and swaps the agent, but only for the current
 * editor. Status-bar edits swap tab fields for text or prompt boxes, whose key and focus handlers
 * commit the value and refresh the tab. Capture and Apply produce and restore PartUndoSnapshots.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Flux.Controls;
using static Flux.FX;
using static Flux.Debug;

namespace Flux
{   public class PartEditor : IFluxDocEditor, INotifyPropChanged, IUndoSite
    {   public PartEditor(Part part)
        {  Part = part;
           // PossibleSkins is never empty, because it adds a blank Drawing when nothing else
           // exists, so index 0 is always valid. mSkin and mAgent are set directly, skipping the
           // Skin and Agent setters: no switch operation runs, and the Agent setter would call
           // Activate on a null mAgent. The editor stays on a BlankAgent until Activate.
           var skin = PossibleSkins[0];
           var agent = MakeAgent(EPartView.None);
           mSkin = skin;
           mAgent = agent;

         // Warns when the part was saved by a newer build number than the running one. The message
         // is posted so it runs after construction.
         if (Part.Info.FXBuildNo > FX.BuildNo)
            _=BA.Post(() => FX.Out(EOut.Status|EOut.Warning, 4403, AppName, Part.Info.FXBuildNo));
        }
      #region Public methods

        public void RunWorkflow()
            => FX.IssueCmd(ECmd.RemoteMessage, this);

        /// <summary>
        /// In a boost session an existing folding blocks bending. Outside one, a folding that
        /// contains any pre-bend operation is discarded before switching.
        /// </summary>
        public void ShowBending()
        {   if (BoostSession && Part.FoldTech!=null)
            return;

            if (Part.FoldTech is not null)
            {   if (Part.FoldTech.Ops.Any(a => a.IsPreBend))
                    Part.FoldTech = null;
            }

            using (new Hourglass())
            {   var resu = Part.DoSwitchToBending();
                // A part flagged NotBendable loses whatever bending the switch produced, so the
                // view falls through to the cancel check.
                if (Part.Flags.HasFlag(EPartFlags.NotBendable))
                    Part.BendTech = null;

                // With a bending, the view goes to Bending even when it has errors. If there is no
                // bending and the user cancelled, it falls back to the Model view.
                var bt = Part.BendTech;
                if (bt is not null)
                {   DocSkin = EPartView.Bending.XL();
                    // Outputs are generated only for error-free bendings. CodeGenerated then
                    // records the active time so far, which Closed later reports.
                    if (bt.ErrorCount==0)
                    {   bt.GenAllOutputs(false);
                        CodeGenerated();
                    }
                }
                else if (resu == EResult.Cancel)
                      DocSkin = EPartView.Model.XL();
            }
        }

        public void ShowCutting()
        {   Part.DoSwitchToCutting(EDoFlags.None, null, null);
            if (Part.CutTech is not null)
                DocSkin = EPartView.Cutting.XL();
        }

        public void ShowFolding()
        {   if (BoostSession && Part.BendTech!=null)
                return;

            var resu = EResult.OK;
            // The first folding asks the user for a fold machine, starting from the default one.
            // Later calls re-fold without asking.
            if (Part.FoldTech is null)
            {   var fm = UI.PickMC(FoldMachine.Default) as FoldMachine;
                resu = Part.DoSwitchToFolding(fm: fm);
            }
            else resu = Part.DoSwitchToFolding();      // the folding of the model of the current flat (as B)

            var ft = Part.FoldTech;
            if (ft is not null)
            {   DocSkin = EPartView.FoldIt.XL();
                // Outputs are written only outside trial licences, for error-free foldings of
                // parts that have a file name. The argument says whether to ask before overwriting
                // existing files.
                if (!Permit.Trial && ft.ErrorCount==0 && !Part.Info.FileName.IsBlank())
                {
                    ft.GenAllOutputs(UI.AskBeforeOverwrite);
                }
            }
            else if (resu == EResult.Cancel)
                 DocSkin = EPartView.Model.XL();
        }

        public void ShowModel()
        {   Part.DoSwitchTo3D();
            if (Part.Model is not null)
                DocSkin = EPartView.Model.XL();
        }

        public void ShowDrawing()
        {   if (Part.Dwg==null)
                Part.DoUnfold();
            if (Part.Dwg is not null)
                DocSkin = EPartView.Drawing.XL();
        }

        /// <summary>
        /// A layout is created only once. Creation needs a successful cutting switch, a drawing
        /// with at least one entity, and a cutting result. The undo mark carries the Layout view,
        /// which Capture stores in the snapshot's Skin.
        /// </summary>
        public void ShowLayout()
        {   if (Part.Layout == null)
            {   if (Part.DoSwitchToCutting(EDoFlags.None, null, null).IsBad())
                    return;

                if (!Part.Dwg.Entities.Any())
                    return;

                if (Part.CutTech is not null)
                {   Part.Layout = new Layout(Part, false);
                    Undo.Mark(6483.XL(), EPartView.Layout);
                }
            }

            if (Part.Layout is not null)
                DocSkin = EPartView.Layout.XL();
        }

        public void ShowKB40Pallet()
        {   var kb40a = Part.FoldTech?.QPallet;
            if (kb40a != null)
                DocSkin = EPartView.KB40.XL();
        }

        public void NextSkin()
        {   var skins = DocSkins;
            // Cycles through the localized skin names and wraps around. With 3 skins and the
            // current one at index 2, the index becomes 3 % 3 = 0. An unmatched name gives -1,
            // then 0, so the first skin.
            var idx = skins.IndexOf(DocSkin);
            idx = ++idx % skins.Count;
            DocSkin = skins[idx];
        }
      #endregion
      #region IFluxDocEditor Members ...................................................
        public bool Modified => Part.IsDirty;

        /// <summary>
        /// Returns whether the tab may close. A repository check-in result, when there is one,
        /// decides alone: close unless it is 2.
        /// </summary>
        public bool Closing()
        {   var blindcheckin
             = BHub.Repo?.Checkin(Part.Info.FileName, this.Part);

            if (blindcheckin.HasValue)
                return blindcheckin != 2;

            if (!Part.IsDirty)
                return true;

            // With the NoSave debug switch, dirty parts close without asking.
            if (Debug.GetBool(EDbg.NoSave))
                return true;

            {   var resu = MsgBox.Display(MsgBox.EStyle.YesNo|MsgBox.EStyle.Cancel|MsgBox.EStyle.DefaultYes, 835.XL(), 836.XL(), null);
                // Yes closes only if the save succeeds, No closes and discards changes, and Cancel
                // keeps the tab open.
                if (resu == MsgBox.EResult.Yes)
                    return Part.Save();
                return resu == MsgBox.EResult.No;
            }
         }

        /// <summary>
        /// Maps keys to view commands. Editing views are barred in viewer permits, the Model view
        /// in boost sessions, and Workflow with Ctrl, Shift or diagnostic mode. The command is
        /// posted so it runs after key handling; returning true marks the key as consumed.
        /// </summary>
        bool KeyWatch(Key key)
        {   Action action
             = key switch
               {   Key.N    => ShowLayout,
                   Key.D2   => ShowDrawing,
                   Key.K    => ShowKB40Pallet,
                   Key.F6   => NextSkin,
                   Key.B when !Permit.Viewer => ShowBending,
                   Key.L when !Permit.Viewer => ShowCutting,
                   Key.F when !Permit.Viewer => ShowFolding,
                   Key.D3 when !BoostSession => ShowModel,
                   Key.W when !UI.CtrlPressed && !UI.ShiftPressed && !Diagnostic => RunWorkflow,
                   _        => null
               };

            if (action != null)
            {   BA.Post(action);
                return true;
            }
            return false;
         }
      #endregion
      #region Sub-editors

        /// <summary>
        /// Ends a tab-field edit. It redraws the tab and clears IsSomeMenuOpen, which EditProps
        /// sets and which blocks opening the thickness editor.
        /// </summary>
        static void LostFocus()
        {   DocumentTab.It.UpdateTab(-1);
            UI.IsSomeMenuOpen = false;
        }

        /// <summary>
        /// Prompt boxes share the close-on-key, close-on-focus-loss and filename-character filter
        /// handlers. The caller adds its own ValueChanged handler.
        /// </summary>
        FXPromptBox MakePromptBox(object item, FXPromptBox.SearchCallBack filter)
        {   var pbx = new FXPromptBox(item)
                      {   BorderThickness = Geo.Thk(0),
                          Owner = BA.MainWin,
                          Padding = Geo.Thk(0, 3, 0, -3),
                          Margin  = Geo.Thk(4, 0, 4, 0),
                          Background = null,
                          Filter = filter
                      };
            pbx.KeyDown += OnPromptBoxKeydown;
            pbx.LostFocus += OnPromptBoxLostFocus;
            pbx.PreviewTextInput += OnPreviewTextInput;
            return pbx;
        }

        /// <summary>
        /// Acts only when the chosen value is a machine index. The agent switches to the machine
        /// with that id.
        /// </summary>
        void OnMachineChanged(object sender, EventArgs e)
        {   if (sender is FXPromptBox pbx)
            if (pbx.Value is MCIndex mci)
            {   Agent.SwitchMachine(Machine.Get(mci.Id));
                DocumentTab.It.UpdateTab(-1);
            }
        }

        /// <summary>
        /// An unchanged name, compared case-insensitively, returns early, before the tab refresh.
        /// </summary>
        void OnMaterialChanged(object sender, EventArgs e)
        {   if (sender is FXPromptBox pbx)
            if (pbx.Value is string newMaterial)
            {   if (Part.MatlName.EqualsIC(newMaterial))
                    return;

                var matls = Material.All.ToList();
                // Looks for an exact name first and then for an alternate name, both
                // case-insensitive. An unknown name changes nothing but the tab is still
                // refreshed.
                var idx = matls.IndexOf(a=>a.Name.EqualsIC(newMaterial));
                if (idx == -1)
                    idx = matls.IndexOf(a=>a.AltNames.Any(an=>an.EqualsIC(newMaterial)));
                if (idx != -1)
                {   Material.UserMapped(matls[idx], Part.MatlName);
                    Part.MatlName = Env.RecentMatl = newMaterial;
                    Agent?.SwitchedMaterial();
                    Undo.Mark(4908.XL(), PartUndoSnapshot.ESpecial.DocumentTab);
                }
            }
            DocumentTab.It.UpdateTab(-1);
        }

        /// <summary>
        /// Escape, Tab and Enter all end the edit. Unlike the renamer and thickness handlers, these
        /// keys never commit anything here.
        /// </summary>
        static void OnPromptBoxKeydown(object sender, KeyEventArgs e)
        {   var done = e.Key switch
               {
                   Key.Escape or
                   Key.Tab or
                   Key.Enter => true,
                             _ => false
               };
            if (done)
                LostFocus();
        }

        static void OnPromptBoxLostFocus(object sender, RoutedEventArgs e)
        {   LostFocus();
        }

        static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {   var invalidChars = Array.Empty<char>().Concat(Path.GetInvalidFileNameChars()).Concat(Path.GetInvalidPathChars());
            if (invalidChars.Intersects(e.Text.ToCharArray()))
                e.Handled = true;
        }

        static void OnRenamerLostFocus(object sender, RoutedEventArgs e)
        {   LostFocus();
        }

        void OnRenamerKeydown(object sender, KeyEventArgs e)
        {   var enter = e.Key switch
                        {
                            Key.Tab or
                            Key.Enter => true,
                                    _ => false
                        };
            // Only Tab and Enter commit the new name; Escape leaves without renaming.
            if (enter && sender is TextBox tbx)
                DocName = tbx.Text;

            var outahere = e.Key switch
                           {
                               Key.Escape or
                               Key.Tab or
                               Key.Enter => true,
                                       _ => false
                           };

            if (outahere)
                DocumentTab.It.UpdateTab(-1);
        }

        static void OnThicknessLostFocus(object sender, RoutedEventArgs e)
        {   LostFocus();
        }

        void OnThicknessKeydown(object sender, KeyEventArgs e)
        {   if (e.Key switch
               {
                   Key.Tab or
                   Key.Enter => true,
                           _ => false
               })
            {   var s = ((TextBox)sender).Text.Trim().Replace(",", ".");
                var sc = 1 / UI.UnitScale; //Converting to mm...
                if (s.EndsWith("mm"))
                {   s = s[..^2];
                    sc = 1;
                }
                if (s.EndsWith("\""))
                {   s = s[..^1];
                    sc = 25.4;
                }

                var t = s.ToDouble() * sc;
                // Valid thicknesses run from 0.09 mm up to the configured maximum, with a tiny
                // tolerance so the maximum itself passes. Values outside the range are ignored.
                if (t>=0.09 && t<=FX.IO.MaxThickness + 0.000001)
                {   var happy = true;
                    if (!Part.Thickness.EQ(t))
                    {   if (Skin == EPartView.Model)
                        {   happy = Part.Model.UpdateThickness(Part.Thickness, t, false);
                            if (!happy)
                                FX.Out(EOut.Status|EOut.Info2, 484, (t*UI.UnitScale).ToS(3));
                        }

                        if (happy)
                        {   Part.Thickness = Env.RecentThickness = t;
                            SaveSettings();
                            Agent?.SwitchedMaterial();
                        }

                        // The counterpart of the edited view is dropped, the drawing in Model view
                        // and the model otherwise, so the part does not keep a copy that is out of
                        // step with the new thickness.
                        if (Skin == EPartView.Model)
                            Part.Dwg = null;
                        else Part.Model = null;
                        Undo.Mark(4909.XL(), PartUndoSnapshot.ESpecial.DocumentTab);
                    }
                }
            }

            if (e.Key switch
                {
                    Key.Escape or
                    Key.Tab or
                    Key.Enter => true,
                            _ => false
                })
                DocumentTab.It.UpdateTab(-1);
        }


      #endregion
      #region Event handlers .........................................................

        /// <summary>
        /// Only one editor is current at a time: activating deactivates the previous Current first.
        /// A remembered skin that the part no longer supports falls back to the first possible one.
        /// Current is set before MakeAgent, so agents can see this editor as current.
        /// </summary>
        public void Activate(bool active)
        {
            if (active)
            {   mSW.Start();
                Current?.Activate(false);
                var skins = PossibleSkins;
                if (!skins.Contains(mSkin))
                    mSkin = skins[0];
                Current = this;
                Agent = MakeAgent(mSkin);
                mTipper = ToolTipper.Make();
                KeyNotify.Listen(KeyNotify.EClient.DocumentCenter, KeyWatch);
                _=(BA.MainWin?.Focus());
                Part.IsActive = true;
                if (Part.Diagnostic)
                     DocumentTab.Title = FX.AppName + " " + FX.Version + " (diagnostic)";

                Part.Current = Part;
                Part.Active.Add(Part);

                // This editor becomes the undo site only when the experimental UndoBend option is
                // on.
                if (Experimental.UndoBend)
                    Undo.Site = this;

                Hub.RaiseEditorActivatedEvent(Part);
            }
            else
            {   Undo.Site = null;
                Part.Current = null;
                Part.Active.Remove(Part);
                mSW.Stop();
                Agent = MakeAgent(EPartView.None);
                BHub.ClearSelection();
                Glob.Current=null;
                if (mTipper != null)
                {   mTipper.Dispose();
                    mTipper = null;
                }

                KeyNotify.StopListening(KeyWatch);
                Part.IsActive = false;
                Current=null;
                StopDiagnostic();
                if (Part.Diagnostic)
                    DocumentTab.Title = FX.AppName + " " + FX.Version + (AdminMode ? " (admin)" : "");
            }

            // Console context 1030 is used only when a diagnostic part is deactivated; otherwise
            // the context is 0.
            MConsole.CtxChanged(Part.Diagnostic && !active ? 1030 : 0);
            if (Part.Diagnostic & active)
                FX.Out(EOut.Current, 1029);
        }

        public void Closed()
        {   Hub.RaiseEditorClosedEvent(Part);
            Undo.Dispose(this);

            // mPgmTime is the stopwatch time at the last code generation, and the stopwatch runs
            // only while the editor is active. Times of 1 ms or less are not reported, and the
            // value is reset once sent.
            if (mPgmTime.TotalSeconds > 0.001 && FX.ValdanoAnalyticsOn)
            {   ValdanoAnalytics.ProgrammingTime(Part, mPgmTime.TotalSeconds.RoundN());
                mPgmTime = TimeSpan.Zero;
            }
        }

        public void CodeGenerated()
            => mPgmTime = mSW.Elapsed;

        public bool Diagnostic => Part.Diagnostic;

        public string DocName
        {   get => Part.DisplayName;
            // Blank names are ignored. A rename clears both stored file names, so Save then
            // returns false until SaveAs names the file again. The undo mark refreshes the tab
            // when undone.
            set {   var name = value.Trim();
                    if (name.Length>0)
                    {   Part.Info.FileName =Part.Info.SrcFilename = null;
                        Part.Info.Name = value;
                        Undo.Mark(4907.XL(), PartUndoSnapshot.ESpecial.DocumentTab);
                    }
                }
        }

        /// <summary>
        /// Builds the tab description: name, ×quantity when above 1, then material, thickness,
        /// machine or part count, and laser page, joined by " • ".
        /// </summary>
        public string DocDescription
        {   get
            {   var d = DocName;
                string m = null;
                string p = null;
                if (Part.Info.QtyInAssy>1)
                    d += $" ×{Part.Info.QtyInAssy}";
                switch (Skin)
                {
                    case EPartView.Cutting:
                        m = Part.CutTech.Config.Machine.Name;
                        // The laser page is shown only when more than one database page matches
                        // the material, thickness, film and treatment.
                        if (Part.CutTech.Config.Machine.Cut!=null
                        && LaserDBBook.Get(Part.CutTech.Config.Machine.Id).GetLenientPagesFor(Part.Info.Material, Part.Thickness, Part.Settings.Info.Film, Part.Settings.Info.Treatment, out _).Many())
                            p = Part.CutTech.Config.LaserPage.GetDescription();
                        break;
                    case EPartView.Layout:
                        m = Part.Layout.PartCount.ToString() + " parts";
                        break;
                    case EPartView.Bending:
                        m = Part.BendTech.BMachine.Name;
                        break;
                    case EPartView.FoldIt:
                        m = Part.FoldTech.FMachine.Name;
                        break;
                }
                // Surface components omit the material, and every Surface view omits the
                // thickness.
                if (Skin != EPartView.Surface || Part.SurfaceModel.Category != Model3.ECategory.Component)
                    d += " • " + Part.MatlName;
                if (Skin != EPartView.Surface)
                    d += " • " + UI.WithUnit(Part.Thickness, 2);
                if (m != null)
                    d += " • "+m;
                if (!String.IsNullOrWhiteSpace(p))
                    d += " • " + p;
                return d;
            }
        }

        public string DocIcon
        {   get
            {   string GetBIcon(BendTech tech)
                {   if (tech.AnyErrors)
                         return "bend-err";
                    if (tech.AnyWarnings)
                         return "bend-warn";
                    return "bend";
                }

                string GetMIcon(Model3.ECategory cat)
                    => cat switch
                       {
                           Model3.ECategory.Mechanism => "assembly",
                           Model3.ECategory.Weldment  => "assembly",
                           Model3.ECategory.SubAsm    => "assembly",
                           Model3.ECategory.Component => "component",
                           Model3.ECategory.Solid2D   => "3dflat",
                           Model3.ECategory.Tube      => "tube",
                           Model3.ECategory.PressBrake=> "sheetmetal",
                           _                          => "3dpart"
                       };

                // The icon follows the current skin. Bending icons show errors before warnings,
                // and model icons depend on the model's category.
                return mSkin switch
                {   EPartView.Bending  => GetBIcon(Part.BendTech),
                    EPartView.FoldIt   => "fold",
                    EPartView.Drawing  => "2dpart",
                    EPartView.Model    => GetMIcon(Part.Model.Category),
                    EPartView.Surface  => GetMIcon(Part.SurfaceModel.Category),
                    EPartView.Layout   => "layout",
                    EPartView.Cutting  => Part.CutTech.Config.Machine.Punch!=null ? "punch" : "laser",
                    EPartView.KB40     => "layout",
                    _                  => "misc"
                };
            }
        }

        public IList<string> DocSkins
            => PossibleSkins.Select(a => a.XL()).ToList();

        public string DocSkin
        {   get => mSkin.XL();
            // Maps a localized name back to its view. Choosing Model re-runs the silent 3D switch
            // first, so the model comes from the current flat. Unknown names are ignored.
            set {   var skins = PossibleSkins;
                    var skinStrings = skins.Select(a => a.XL()).ToList();
                    var idx = skinStrings.IndexOf(value);
                    if (idx != -1 && skins[idx] == EPartView.Model)
                        Part.DoSwitchTo3D(EDoFlags.Silent);     // F6 and the chooser as key 3 (TmpSkin(Unfold) keeps the model the fold view picks on)
                    if (idx != -1)
                        Skin = skins[idx];
                }
        }

        public object Doc => Part;

        public void EditProps(int idx)
        {   switch (new[] //Mapping enum (due to StatBar) onto indices
            {             //  to arrange a fixed ordering:
                EEdit.Name, EEdit.Material, EEdit.Thickness, EEdit.Machine, EEdit.LaserPage
            }[idx])
            {
                case EEdit.Name:
                    var tbx = new TextBox {Text = Part.DisplayName, BorderThickness = Geo.Thk(0), Padding = Geo.Thk(0, 3, 0, -3), Margin = Geo.Thk(0, 0, 4, 0), Background = null};
                    tbx.KeyDown += OnRenamerKeydown;
                    tbx.LostFocus += OnRenamerLostFocus;
                    tbx.PreviewTextInput += OnPreviewTextInput;
                    UI.IsSomeMenuOpen = true;
                    DocumentTab.It.ReplaceWithTextBox(this, tbx, idx);
                    break;
                case EEdit.Material:
                    // The prompt lists every alternate material name that contains the typed text,
                    // sorted.
                    var pbx = MakePromptBox(Part.MatlName, (q) => Material.All.SelectMany(a => a.AltNames).Where(a => a.ContainsIC(q)).Sorted());
                    pbx.ValueChanged += OnMaterialChanged;
                    UI.IsSomeMenuOpen = true;
                    DocumentTab.It.ReplaceWithControl(this, pbx, idx);
                    break;
                case EEdit.Thickness: //Part thickness, not cell thickness...
                    // The thickness editor opens only when the part allows it and no other tab
                    // field edit is open; a part that forbids it gets status message 334.
                    if (Part.CanThicknessBeChanged)
                    {   if (!UI.IsSomeMenuOpen)
                        {   var tbx2 = new TextBox {Text = UI.WithUnit(Part.Thickness, 2), BorderThickness = Geo.Thk(0), Padding = Geo.Thk(0, 3, 0, -3), Margin = Geo.Thk(4, 0, 4, 0), Background = null};
                            tbx2.SetValue(BA.NeedsEnterProperty, true);
                            tbx2.KeyDown += OnThicknessKeydown;
                            tbx2.LostFocus += OnThicknessLostFocus;
                            UI.IsSomeMenuOpen = true;
                            DocumentTab.It.ReplaceWithTextBox(this, tbx2, idx);
                        }
                    }
                    else
                        FX.Out(EOut.Status, 334);
                    break;
                case EEdit.Machine:
                case EEdit.Cell:
                    var mcs = Agent?.Machines;
                    var mc = Agent?.Machine;
                    if (mcs!=null && mc != null)
                    {   var pbx2 = MakePromptBox(mcs.FirstOrDefault(a => a.Id == mc.Id), (mx) => mcs?.Where(a => a.Id.StartsWithIC(mx) || a.Name.ContainsIC(mx)));
                        pbx2.ValueChanged += OnMachineChanged;
                        UI.IsSomeMenuOpen = true;
                        DocumentTab.It.ReplaceWithControl(this, pbx2, idx);
                    }
                    break;
                case EEdit.LaserPage:
                    if (Agent is PartCutAgent pca)
                    {   pca.SwitchLaserDBPage();
                        DocumentTab.It.UpdateTab(-1);
                    }
                    break;
            }
        }

        public bool Save()
        {   if (Part.Info.FileName.IsBlank())
                return false;

            if (Part.Save())
            {   FX.Out(EOut.Info2, 1097.XL(Part.Info.FileName));
                return true;
            }
            return false; }

        public string SaveAs()
        {   var name = Part.SaveAs();
            // A successful SaveAs fires DocEd so watchers pick up the new document name.
            if (name != null)
            {   PFire(EProp.DocEd);
            }
            return name;
        }

        public bool HandleEditCmd(EEditCmd cmd, bool execute)
             => mAgent?.HandleEditCmd(cmd, execute) ?? false;

        public void StopDiagnostic()
            => DiagnosticMode.Stop(Part);

        public void Switch(int n)
        {
        }

      #endregion
      #region Properties

        public PartEditAgent Agent
        {   get => mAgent;
            // The old agent is deactivated before the new one is activated. This relies on mAgent
            // never being null, which the constructor ensures.
            private set
            {   mAgent.Activate(false);
                (mAgent = value).Activate(true);
            }
        }

        /// <summary>  Part being edited right now...</summary>
        public static PartEditor Current { get; private set; }

        public Part Part { get; }

        /// <summary>
        /// Lists the views the part's present data supports, in a fixed order. The first entry is
        /// the fallback used by the constructor, Activate and the Skin setter.
        /// </summary>
        public IList<EPartView> PossibleSkins
        {   get
            {   var skins = new List<EPartView>();

                void ail(object obj, EPartView skin)
                {   if (obj != null)
                        skins.Add(skin);
                }

                ail(Part.RawMech,     EPartView.Mechanism);
                ail(Part.Layout,      EPartView.Layout);
                ail(Part.FoldTech,    EPartView.FoldIt);
                ail(Part.FoldTech?.QPallet, EPartView.KB40);
                ail(Part.BendTech,    EPartView.Bending);
                ail(Part.CutTech,     EPartView.Cutting);
                // The Model view is excluded in boost sessions even when a model exists.
                if (Part.Model != null && !BoostSession)
                    skins.Add(EPartView.Model);
                ail(Part.SurfaceModel,EPartView.Surface);
                if (Part.Dwg != null)
                    skins.Add(EPartView.Drawing);
                ail(Part.TrimJob,     EPartView.TrimModel);
                ail(Part.TrimTech,    EPartView.Trim);
                // With nothing to show, the getter assigns a new empty drawing to the part, so
                // reading the list can change the part.
                if (skins.Count == 0)
                    ail(Part.Dwg = new Drawing2(), EPartView.Drawing);

                return skins;
            }
        }

        public EPartView Skin
        {   get => mSkin;
            // Runs only when BA.Set reports a changed value. Each switch is silent and rebuilds
            // the chosen view from the current flat.
            set
            {   if (BA.Set(ref mSkin, value))
                {   if (mSkin == EPartView.Bending)
                        Part.DoSwitchToBending(EDoFlags.Silent);       // as key B: the bending made from the current flat (B says what failed)
                    if (mSkin == EPartView.FoldIt)
                        Part.DoSwitchToFolding(EDoFlags.Silent);        // as key F: the folding of the model of the current flat
                    // If bending or folding produced nothing, the first possible skin is used
                    // instead.
                    if (mSkin == EPartView.Bending && Part.BendTech == null || mSkin == EPartView.FoldIt && Part.FoldTech == null)
                        mSkin = PossibleSkins[0];                       // no bend line left, no bending (as FoldAgent with no folding)
                    if (mSkin == EPartView.Cutting)
                        Part.DoSwitchToCutting(EDoFlags.Silent, null, null);   // as key L: the cutting of the current flat
                    // Reached when a failed bending fell back to Model: the model is re-folded
                    // from the current flat.
                    if (mSkin == EPartView.Model && value == EPartView.Bending)
                        Part.DoSwitchTo3D(EDoFlags.Silent);                    // the model shown instead, as key 3: folded from the current flat
                    // Only the current editor gets a real agent and fires DocVw; a background
                    // editor keeps a BlankAgent.
                    if (this == Current)
                    {   Agent = MakeAgent(mSkin);
                        PFire(EProp.DocVw);
                    }
                    else Agent = MakeAgent(EPartView.None);
                }
            }
        }

        public EUnit Unit => Part.Info.Unit;

        public EWFHistory WFHistory { get; set; }

        #endregion
        #region Private


        /// <summary>
        /// Each view gets its own agent type, and Model and Surface share ModelAgent. A view
        /// without an agent throws.
        /// </summary>
        PartEditAgent MakeAgent(EPartView view)
            => view switch
                {
                    EPartView.Bending    => new BendAgent(this),
                    EPartView.Cutting    => new PartCutAgent(this),
                    EPartView.Drawing    => new DwgAgent(this),
                    EPartView.FoldIt     => new FoldAgent(this),
                    EPartView.Model or
                    EPartView.Surface    => new ModelAgent(this),
                    EPartView.Layout     => new PartLayoutAgent(this),
                    EPartView.None       => new BlankAgent(this),
                    EPartView.Mechanism  => new MechanismAgent(this),
                    EPartView.TrimModel  => new TrimModelAgent(this),
                    EPartView.Trim       => new TrimAgent(this),
                    EPartView.KB40       => new KB40Agent(this),
                    _ => throw new ArgumentOutOfRangeException(nameof(view))
                };
         #endregion

        #region Event management

        PropChangedHandler mPCHandler;

        /// <summary>
        /// The caller's file path and line number are passed along with the handler to BA.PWatch.
        /// </summary>
        public void PWatch(PropChangedHandler h, [CallerFilePath] string f = "", [CallerLineNumber] int n = 0)
            => BA.PWatch(ref mPCHandler, h, f, n);

        public void PUnwatch(PropChangedHandler h)
            => BA.PUnwatch(ref mPCHandler, h);

        public void PFire(EProp prop)
            => mPCHandler.Fire(this, prop);

        /// <summary>
        /// The order here differs from the fixed mapping in EditProps, which is what turns
        /// status-bar indices into fields.
        /// </summary>
        enum EEdit {Nil, Name, Material, Thickness, Machine, LaserPage, Cell}
        #endregion

        #region Undo

        public List<IUndoSnapshot> Done   { get; } = new();
        public List<IUndoSnapshot> Undone { get; } = new();

        /// <summary>
        /// Returns null when nothing changed since the basis snapshot, so no undo step is recorded.
        /// param can carry a view or a special flag, and each is stored in its own property.
        /// </summary>
        public IUndoSnapshot Capture(IUndoSnapshot basis, string description, object param)
        {   var snapshot = new PartUndoSnapshot(this, basis as PartUndoSnapshot, description);
            if (snapshot.IsSameAsBasis)
                return null;

            if (param is EPartView skin)
                snapshot.Skin = skin;

            if (param is PartUndoSnapshot.ESpecial special)
                snapshot.Special = special;

            return snapshot;
        }

        public void Apply(IUndoSnapshot snapshot, IUndoSnapshot historical)
        {   var message = snapshot == Done.LastOrDefault()
                          ? 4905.XL(Done.Count, historical.Description)
                          : 4906.XL(Done.Count, snapshot.Description);

            var bel = (PartUndoSnapshot) snapshot;
            var hist = (PartUndoSnapshot) historical;
            bel.Apply(hist);

            // If either side was a tab-field edit, the tab is redrawn and the open-field flag is
            // cleared.
            if (bel.Special==PartUndoSnapshot.ESpecial.DocumentTab
             || hist.Special==PartUndoSnapshot.ESpecial.DocumentTab)
                LostFocus();

            FX.Out(default(EOut), message);
        }

        /// <summary>
        /// Switches the current editor's skin for a using scope and restores the old skin on
        /// dispose. Both assignments go through the Skin setter with its switches and agent swap.
        /// Without a current editor nothing happens.
        /// </summary>
        public class TmpSkin : IDisposable
        {   public TmpSkin(EPartView view)
            {   mEditor = Current;
                if (mEditor != null)
                {   mOldSkin = mEditor.Skin;
                    mEditor.Skin = view;
                }
            }

            public void Dispose()
            {   if (mEditor != null)
                    mEditor.Skin = mOldSkin;
            }

            readonly PartEditor mEditor;
            readonly EPartView mOldSkin;
        }
        #endregion
      #region Fields

        /// <summary>
        /// Runs only while the editor is active; CodeGenerated samples its Elapsed into mPgmTime.
        /// </summary>
        readonly Stopwatch mSW = new();
        ToolTipper         mTipper;
        PartEditAgent      mAgent;
        EPartView          mSkin;
        TimeSpan           mPgmTime = TimeSpan.Zero;
      #endregion
    }//PartEditor
}//namespace Flux
