/*
 * Edits one Layout document in a document tab. LayEditor wraps a LayoutAgent that owns the scene
 * and most command, edit and key handling, and adds document-level behavior: tab properties,
 * saving, closing, undo snapshots and inserting parts. Activate(true) registers the command and
 * key handlers, builds the scene, watches the layout and publishes it as the current layout, and
 * Activate(false) reverses these steps. Adding parts waits on a NestJob prepared by
 * SetPartDemandContext, asks the repository for demand, or falls back to a file dialog.
 * PartLayoutAgent reuses a LayoutAgent to edit the layout owned by a part inside a PartEditor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using Geo;




namespace Flux
{
	//====================================

	public partial class LayEditor : IFluxDocEditor, INotifyPropChanged, IUndoSite
	{
		public LayEditor(Layout lay)
		{
			Agent = new LayoutAgent(lay);
		}

		public Layout Layout	=> Agent.Layout;

		/// <summary>
		/// Builds a context-only NestJob from (file, min, max) demand entries and starts loading
		/// its parts in the background. When CheckAndAddPart reports a file as already present, the
		/// ranges add up: (a.dxf,1,2) then (a.dxf,3,4) give Min 1+3 = 4 and Max 2+4 = 6.
		/// </summary>
		public void SetPartDemandContext(IEnumerable<(string file, int min, int max)> partDemandContext, bool doToolingIfRequired)
		{
			var job = new NestJob(Layout, asContext: true, xactDemand: false, null);
			foreach(var (file, min, max) in partDemandContext) {
				var (p,already) = job.CheckAndAddPart(file, true);
				if(already) {
					p.Quantity.Min += min;
					p.Quantity.Max += max;
				}
				else {
					p.Quantity.Min = min;
					p.Quantity.Max = max;
				}
			}

			// The job and its load task are kept so the AddParts command can block until LoadParts
			// finishes before it uses the job.
			mNJForAddingNewParts = job;
			mPartsLoadingTask = Task.Run(() => job.LoadParts(doToolingIfRequired));
		}

		//----------------------------

		public void Closed()
		{
			Hub.RaiseEditorClosedEvent(Layout);
		}

		public bool Diagnostic
		{
			get => Layout.Diagnostic;
		}

		public string DocName
		{
			get => Layout.Name;    
			set
			{
				// Blank or whitespace-only names are ignored. A valid name clears Filename, so a
				// later Save returns false and Closing falls through to SaveAs, which suggests the
				// new name.
				var t = value.Trim();
				if(t.Length > 0) {
					Layout.Filename = null;
					Layout.Name = value;
				}
			}
		}

		public string DocDescription
		{
			get
			{
				return $" {DocName} • {Layout.Config.Machine.Name} • {Layout.Config.MaterialName}" +
					$" • {UI.WithUnit(Layout.Config.Thickness, 2)}" +
					$" • {Layout.Config.LaserPage.GetDescription()}";
			}
		}

		public string DocIcon => "layout";

		public IList<string> DocSkins
		{
			get => new List<string> {"layout"};
		}

		public string DocSkin
		{
			get => "layout";
			// There is only one skin, so assignments are ignored.
			set {}
		}

		public object Doc => Layout;

		public void Activate(bool active)
		{
			if(active) {
				FX.AddCmdHandler(HandleCmd);
				KeyNotify.Listen(KeyNotify.EClient.LayEditor, HandleKey);
				SetCmds();

				// Activate receives null here, whereas Apply passes the layout rebuilt from a
				// snapshot.
				Lux.UIScene = mScene = Agent.Activate(MakeWrapperVM, null);

				Layout.PWatch(OnLayPropChanged);
				mTipper = ToolTipper.Make();

				Flux.Layout.Current = Layout;

				// Undo snapshots go to this editor only outside tests and when the UndoCut
				// experiment is on; deactivation clears the site in every case.
				if(!BA.Testing && Experimental.UndoCut)
					Undo.Site = this;

				Hub.RaiseEditorActivatedEvent(Layout);
			}
			else {
				Undo.Site = null;

				KeyNotify.StopListening(HandleKey);
				FX.RemoveCmdHandler(HandleCmd);
				Agent.Deactivate(mScene);

				mScene = null;
				Lux.UIScene = null;

				Layout.PUnwatch(OnLayPropChanged);

				if(mTipper != null) {
					mTipper.Dispose();
					mTipper = null;
				}

				Flux.Layout.Current = null;

				// A layout still in diagnostic mode leaves that mode when the editor goes
				// inactive.
				if(Layout.Diagnostic) {
					StopDiagnostic();
					MConsole.CtxChanged(1030);
				}
			}
		}

		#region Cmds

		/// <summary>
		/// The cases follow the order of the parts in DocDescription: 0 name, 1 machine, 2
		/// material, 3 thickness, 4 laser page.
		/// </summary>
		public void EditProps(int idx)
		{
			CutNavigator.Collapse();

			switch(idx) {
				case 0: {
					// The name is edited in an inline TextBox that replaces the tab segment;
					// IsSomeMenuOpen stays true until the box's LostFocus handler clears it.
					var tb = new TextBox {
						Text = DocName,
						BorderThickness = Geo.Thk(0),
						Padding = Geo.Thk(0, 3, 0, -3),
						Margin = Geo.Thk(0, 0, 4, 0),
						Background = null,
					};

					tb.KeyDown += OnRenamerKeydown;
					tb.LostFocus += OnRenamerLostFocus;
					tb.PreviewTextInput += OnPreviewTextInput;

					UI.IsSomeMenuOpen = true;
					DocumentTab.It.ReplaceWithTextBox(this, tb, idx);
				}
				break;

				case 1: {
					var m = UI.PickMC(Layout.Config.Machine) as CutMachine;
					if(m != Layout.Config.Machine) {
						Layout.Config.Machine = m;
						DocumentTab.It.UpdateTab();
					}
				}
				break;

				case 2: {
					var m = LaserDBBook.Get(Layout.Config.Machine.Id);
					// The choices are every alternate name of every material the machine's laser
					// book supports, sorted; the current material is found case-insensitively.
					var names = m.SupportedMaterial.SelectMany(a => a.AltNames).Sorted().ToList();

					var curIdx = names.IndexOf( a => a.EqualsIC(Layout.Config.MaterialName) );

					var newIdx = UI.PickOne(names, curIdx, true, (uint)names.Count/20);

					// -1 means nothing was picked, and choosing the current entry changes nothing.
					// A new choice is also stored as the recent material.
					if(newIdx != -1 && newIdx != curIdx) {
						Layout.Config.MaterialName = names[newIdx];
						FX.Env.RecentMatl = names[newIdx];
						DocumentTab.It.UpdateTab();
					}
				}
				break;

				case 3: {
					// The thickness editor does not open while another menu or inline editor is
					// marked open.
					if(!UI.IsSomeMenuOpen) {
						var tb = new TextBox {
							Text = UI.WithUnit(Layout.Config.Thickness, 2),
							BorderThickness = Geo.Thk(0),
							Padding = Geo.Thk(0, 3, 0, -3),
							Margin = Geo.Thk(4, 0, 10, 0),
							Background = null,
						};
						tb.SetValue(BA.NeedsEnterProperty, true);

						tb.KeyDown += OnThicknessKeydown;
						tb.LostFocus += OnThicknessLostFocus;

						UI.IsSomeMenuOpen = true;
						DocumentTab.It.ReplaceWithTextBox(this, tb, idx);
					}
				}
				break;

				case 4: {
						var cfg = Layout.Config;
						var book = LaserDBBook.Get(cfg.Machine.Id);
						// Only pages that match the config's material, thickness, film and surface
						// treatment are offered, with the current page preselected by Id. The page
						// is replaced, through Used(), only when a different Id is chosen.
						var pages = book.GetPagesFor(cfg.Material, cfg.Thickness, cfg.Film, cfg.SurfaceTreatment).ToList();
						var sel = UI.PickOne(pages.Select(x => x.GetDescription()), pages.IndexOf(x => x.Id == cfg.LaserPage.Id), false);
						if(sel >= 0) {
							var page = pages[sel];
							if(cfg.LaserPage.Id != page.Id) {
								cfg.LaserPage = page.Used();
								DocumentTab.It.UpdateTab();
							}
						}
				}
				break;
			}
		}

		#endregion

		//----------------------------

		public bool HandleEditCmd(EEditCmd cmd, bool execute)
		{
			return Agent.HandleEditCmd(cmd, execute);
		}

		//----------------------------

		public bool Modified => Layout.Modified;

		public bool Closing()
		{
			// Returns true when the tab may close. Repository files are saved without asking. Yes
			// saves and falls back to SaveAs; closing is refused if both fail, or if a repository
			// save reports DirtyKids. No discards the changes and closes, and Cancel keeps the tab
			// open. An unmodified repository file is checked in before it closes.
			var isRepoFile  = Layout.Filename.IsRepoFile();

			if(Layout.Modified) {
				var ret = isRepoFile
					? MsgBox.EResult.Yes
					: MsgBox.Display(MsgBox.EStyle.YesNo|MsgBox.EStyle.Cancel|MsgBox.EStyle.DefaultYes, 835.XL(), 6286.XL(), null);

				if(ret == MsgBox.EResult.Yes) {
					if(!Save() && SaveAs() == null)
						return false;
					else if(isRepoFile && Layout._SavedToRepo.GetValueOrDefault() == EWhyNot.DirtyKids)
						return false;
					else
						return true;
				}
				else
					return ret == MsgBox.EResult.No;
			}
			else {
				if(isRepoFile)
					BHub.Repo.Checkin(Layout.Filename);

				return true;
			}
		}

		public bool Save()
		{
			// With no filename there is nothing to save to; SaveAs and Closing rely on this false
			// result.
			if(Layout.Filename.IsBlank())
				return false;

			// The extension is compared case-insensitively: a .fxlytdiag file is saved with the
			// Diag flag, and every other name passes no flags.
			var flags = Layout.Filename.EndsWithIC(".fxlytdiag") ? ESaveFX.Diag : 0;
			if(!Layout.SaveFX(flags))
				return false;

			FX.Out(EOut.Info, 1097.XL(Layout.Filename));
			return true;
		}

		public string SaveAs()
		{
			// The dialog suggests the current file's base name, or the layout name when there is
			// none. The chosen filename stays on the layout even if the save then fails; null
			// means the dialog was cancelled or the save failed.
			var curName = Path.GetFileNameWithoutExtension(Layout.Filename);
			if(FX.GetSaveFilename(null, FileDialog.EPath.ProjLayouts, out string filename, curName.IsBlank() ? Layout.Name : curName)) {
				Layout.Filename = filename;
				if(Save())
					return filename;
			}

			return null;
		}

		public void StopDiagnostic()
		{
			DiagnosticMode.Stop(Layout);
		}

		public void Switch(int n)
		{
		}

		public EUnit Unit => FX.DefaultUnit;

		//----------------------------
		// IUndoTarget

		public List<IUndoSnapshot> Done	     => mDone;
		public List<IUndoSnapshot> Undone    => mUndone;

		//----------------------------
		// IUndoSite

		public IUndoSnapshot Capture(IUndoSnapshot basis, string description, object param)
		{
			// Each snapshot stores a difference against basis. A basis that is not a
			// LayoutUndoSnapshot becomes null, so the snapshot is diffed against an empty stream.
			return new LayoutUndoSnapshot(this, Layout, basis as LayoutUndoSnapshot, description);
		}

		public void Apply(IUndoSnapshot snapshot, IUndoSnapshot historical)
		{
			var s = snapshot as LayoutUndoSnapshot;

			// Restores a snapshot by tearing down the current scene and building a new one around
			// the layout rebuilt from that snapshot.
			Agent.Deactivate(mScene);
			Lux.UIScene = mScene = Agent.Activate(MakeWrapperVM, s.Lay);
		}

		//----------------------------
		// INotifyPropChanged

		public void PWatch(PropChangedHandler handler, [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
		{
			BA.PWatch(ref mPCHandler, handler, file, line);
		}

		public void PUnwatch(PropChangedHandler handler)
		{
			BA.PUnwatch(ref mPCHandler, handler);
		}

		public void PFire(EProp prop)
		{
			mPCHandler.Fire(this, prop);
		}

		//----------------------------

		private List<IUndoSnapshot>	mDone	= new List<IUndoSnapshot>();
		private List<IUndoSnapshot>	mUndone	= new List<IUndoSnapshot>();

		private PropChangedHandler	mPCHandler;

		private Scene				mScene;
		
		private ToolTipper			mTipper;

		//============================

		private bool HandleCmd(ECmd cmd, object[] data)
		{
			switch(cmd) {
				case ECmd.AddParts: {
					// The selection is cleared, and CmdBarMode keeps the command bar in AddParts
					// mode while one of three sources supplies the parts.
					BHub.ClearSelection();

					using(new CmdBarMode(ECmd.AddParts)) {
						// A prepared demand context is used first: the method waits for the
						// background load, hands the job to JobEditor and returns focus to the
						// main window.
						if(mNJForAddingNewParts != null) {
							mPartsLoadingTask.Wait();
							JobEditor.HandleAdd(mNJForAddingNewParts, Layout);
							BA.MainWin.Focus();
						}
						else if(BHub.Repo.IsFile(Layout.Filename)) {
							// For a repository layout, the repository lists the parts to insert;
							// the command reports unhandled when the list is empty or the insert
							// count is zero.
							var psti = BHub.Repo.EnumFiles($"PartsToInsert?LYT={Layout.Filename}").ToList();
							if(!psti.Any())
								return false;

							var (count, ctx) = BHub.Repo.Do("GetInsertCount", psti);
							if(count == 0)
								return false;

							// The repository context becomes a new demand context, and the command
							// calls itself again so the first branch waits for the load and
							// inserts the parts.
							SetPartDemandContext((IEnumerable<(string file, int min, int max)>) ctx, true);
							if(mNJForAddingNewParts is not null)
								HandleCmd(cmd, data);
						}
						else {
							// Otherwise the user picks one or more 2D drawing files.
							var dlg = new FileDialog(FileDialog.Mode.Load, FileDialog.EPath.Download)
								{
								Filters = ["All 2D files|*.dxf;*.geo;*.geox;*.fx;"],
								MultiSelect = true,
								RenderThumbnail = OpenFileThumbnails.Render
								};
							if(dlg.Run()) {
								InsertParts(dlg.FileNames);
							}
						}
					}

				}
				return true;
			}

			// All other commands go to the agent.
			return Agent.HandleCmd(cmd, data);
		}

		private bool HandleKey(Key key)
		{
			return Agent.HandleKey(key);
		}

		//............................

		private void InsertParts(List<string> partFiles)
		{
			// Files that fail to load, have no drawing or have no outer polylines are reported and
			// skipped. Each accepted part records its source filename.
			var parts = new List<Part>();

			foreach(var file in partFiles) {
				var part = FX.LoadPart(file, Part.EFXLoadFlags.Base, null);
				if(part == null) {
					FX.Out(EOut.Error, 6251.XL(6252.XL()));
					continue;
				}
				if(part.Dwg == null) {
					FX.Out(EOut.Error, 6251.XL($"\"{part.DisplayName}\"", 6253.XL()));
					continue;
				}
				if(!part.Dwg.OuterPlinesStd.Any()) {
					FX.Out(EOut.Error, 6251.XL($"\"{part.DisplayName}\"", 6254.XL()));
					continue;
				}
				part.Info.FileName = file;
				parts.Add(part);
			}

			// Parts whose material the config rejects are listed by file name. Cancel aborts the
			// whole insert, No drops only those parts, and Yes keeps them.
			Func<Part,bool> isDiffMaterial = (a) => !Layout.Config.IsPartMaterialOK(a.Info);

			var diffMPs = parts.Where(isDiffMaterial).ToList();
			if(diffMPs.Count > 0) {
				var res = MsgBox.Display(MsgBox.EStyle.YesNo|MsgBox.EStyle.Cancel|MsgBox.EStyle.DefaultYes, 6255.XL(),
							6256.XL(diffMPs.Select(a => Path.GetFileName(a.Info.FileName)).ToCSV(",", "'")), null);

				if(res == MsgBox.EResult.Cancel)
					return;
				else if(res == MsgBox.EResult.No)
					parts.RemoveIf(a => isDiffMaterial(a)); 
			}

			if(parts.Count == 0)
				return;
			
			// A placement exception is reported instead of propagating, and the undo mark is still
			// set afterwards.
			try {
				Layout.ComputePosAndAddParts(parts);
			}
			catch(Exception) {
				FX.Out(EOut.Error, 6251.XL(6252.XL()));
			}

			Undo.Mark(6467.XL());
		}

		//--------------------------

		private static VModel MakeWrapperVM(VModel content)
		{
			var g = new List<VModel>();
			
			// The content model is grouped after the global, drag and misc actors.
			g.AddM(GlobActors.It, DragActors.It, MiscActors.It, content);

			return new GroupVModel("LayEditor", g);
		}

		private void OnLayPropChanged(object sender, EProp prop)
		{
			// A change to access controls rebuilds the command bar, so the agent's command list is
			// fetched again.
			if(prop == EProp.AccessCtrls) {
				SetCmds();
			}
		}

		private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Input that contains any character invalid in file names or paths is blocked as a
			// whole.
			var invalidChars = Path.GetInvalidFileNameChars().Concat(Path.GetInvalidPathChars());

			if(invalidChars.Intersects(e.Text.ToCharArray()))
				e.Handled = true;
		}

		private void OnRenamerLostFocus(object sender, RoutedEventArgs e)
		{
			DocumentTab.It.UpdateTab();
			UI.IsSomeMenuOpen = false;
		}

		private void OnRenamerKeydown(object sender, KeyEventArgs e)
		{
			// Enter and Tab commit the text as the new name, and Escape only rebuilds the tab,
			// which drops the edit. The first switch runs before the second so the commit happens
			// before the tab is rebuilt.
			switch(e.Key) {
				case Key.Enter:
				case Key.Tab:
					DocName = ((TextBox) sender).Text;
					break;
			}

			switch(e.Key) {
				case Key.Escape:
				case Key.Enter:
				case Key.Tab:
					DocumentTab.It.UpdateTab();
					break;
			}
		}

		//....................

		private void OnThicknessLostFocus(object sender, RoutedEventArgs e)
		{
			DocumentTab.It.UpdateTab();
			UI.IsSomeMenuOpen = false;
		}

		private void OnThicknessKeydown(object sender, KeyEventArgs e)
		{
			switch(e.Key) {
				case Key.Enter:
				case Key.Tab: {
					// Commas count as decimal points. A plain number is in the UI unit and is
					// scaled by 1/UnitScale. An mm suffix gives a scale of 1, and a trailing
					// double quote gives 25.4: "0.25" followed by a quote becomes 0.25 × 25.4 =
					// 6.35, and "1,5mm" becomes 1.5.
					var text = ((TextBox) sender).Text.Trim().Replace(",", ".");
					var uScale = 1/UI.UnitScale;
					if(text.EndsWith("mm")) {
						text = text[..^2];
						uScale = 1;
					}
					if(text.EndsWith('\"')) {
						text = text[..^1];
						uScale = 25.4;
					}

					var t = text.ToDouble()*uScale;
					// Values below 0.09, above FX.IO.MaxThickness, or equal to the current
					// thickness are ignored without a message.
					if(t >= 0.09 && t <= FX.IO.MaxThickness && !Layout.Config.Thickness.EQ(t))
						Layout.Config.Thickness = t;
				}
				break;
			}

			switch(e.Key) {
				case Key.Escape:
				case Key.Enter:
				case Key.Tab:
					DocumentTab.It.UpdateTab();
					break;
			}
		}

		private void SetCmds()
		{
			// The bar starts with new, open and a separator, followed by the agent's own commands.
			var cmds = new List<ECmd> {
				ECmd.FNew,
				ECmd.FOpen,
				ECmd.Sep
			};
			cmds.AddRange(Agent.GetCmds());
			
			CmdBar.SetCmds(cmds.ToArray());
		}
		
		private NestJob mNJForAddingNewParts;
		private Task mPartsLoadingTask;
	}

	//==============================

	internal class PartLayoutAgent : PartEditAgent
	{
		/// <summary>
		/// Delegates scene, command, edit and key handling to its own LayoutAgent, which is built
		/// around the layout of the edited part.
		/// </summary>
		public PartLayoutAgent(PartEditor pe) : base(pe)
		{
			mLayout = pe.Part.Layout;
			mAgentImp = new LayoutAgent(mLayout);
		}

		public override void Activate(bool active)
		{
			base.Activate(active);

			if(active) {
				// The layout is read from the part again on every activation, so a replaced layout
				// is picked up.
				mLayout = mPart.Layout;
				SetCmds();
				mLayout.PWatch(OnLayPropChanged);
				Lux.UIScene = mScene = mAgentImp.Activate(MakeWrapperVM, mLayout);
			}
			else {
				mAgentImp.Deactivate(mScene);
				mLayout.PUnwatch(OnLayPropChanged);
				mScene = null;
			}
		}

		public override bool HandleCmd(ECmd cmd, object[] data)
		{
			return mAgentImp.HandleCmd(cmd, data);
		}

		public override bool HandleEditCmd(EEditCmd cmd, bool execute)
		{
			return mAgentImp.HandleEditCmd(cmd, execute);
		}

		protected override bool KeyWatch(Key key)
		{
			return mAgentImp.HandleKey(key);
		}

		public override void Refresh(AgentState state)
		{
			// Rebuilds the view in order: deactivate against the old layout, switch to the part's
			// current layout, give it the saved agent state, then activate again.
			Activate(false);
			mLayout = mPart.Layout;
			mLayout.AgentState = state;
			Activate(true);
		}

		public override AgentState State
		{
			// Null when no scene is active, for example after deactivation.
			get => mScene is null ? null : new AgentState(mScene);
		}

		//============================

		private void OnLayPropChanged(object sender, EProp prop)
		{
			if(prop == EProp.AccessCtrls) {
				SetCmds();
			}
			else if(prop == EProp.Config) {
				// A config change refreshes the tab later through BA.Post instead of inside the
				// notification.
				BA.Post(() => DocumentTab.It.UpdateTab()); 
			}
		}

		private void SetCmds()
		{
			// This command list is fixed. Its code entry shows WriteCode while the layout's code
			// is dirty and SaveCode otherwise.
			var cmds = new ECmd[] {
				ECmd.FNew,
				ECmd.FOpen,
				ECmd.Sep,
				ECmd.JobEdit,
				ECmd.DiagnosticCode,
				ECmd.JobAdvance,
				mLayout.CodeDirty ? ECmd.WriteCode : ECmd.SaveCode,
				ECmd.Sep,
				ECmd.Undo,
				mAgentImp.GetTechCmd(),
				ECmd.Properties,
				ECmd.SelectMaterial,
			};
			
			CmdBar.SetCmds(cmds);
		}

		//============================

		private Layout mLayout;
		private readonly LayoutAgent mAgentImp;
	}
}
