/*
 * Edits one nest job by keeping at most one agent active: a layout agent for a pattern's layout or
 * a cut agent for an optimized part. Whichever is active supplies the shared scene, the undo site,
 * the command-bar commands and first claim on keys and commands. Activating restores the previous
 * selection, and deactivating unwinds each hook. Undo history is held per pattern or part UID in
 * UndoSite records, whose snapshots store the whole job as a diff against the previous snapshot.
 * Applying a snapshot reloads the job and re-activates the editor. HandleAdd runs a part picker
 * whose list is rechecked on a background task to show which parts still fit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows.Controls;
using static Flux.ToolTipper;

namespace Flux;

public partial class JobEditor : IFluxDocEditor, INotifyPropChanged
{
	public JobEditor(NestJob job)
	{
		mJob=job;
		// Any change to the sheet list drops the undo sites keyed by the current patterns' UIDs.
		mJob.Sheets.Changed+=(a,b)=>ClearAllLayoutUndostacks();
	}

	public NestJob Job => mJob;
	public static JobEditor? Current => sCurrent;
	public void Closed() => Hub.RaiseEditorClosedEvent(mJob);

	public bool Diagnostic => mJob.Diagnostic;
	/// <summary>
	/// Falls back to a localized default when the job has no usable name.
	/// </summary>
	public string DocName { get=>mJob.Name.Available() ? mJob.Name : 6334.XL(); set=>mJob.Name=value; }
	/// <summary>
	/// The current part's name is prefixed only while a part, not a layout, is open.
	/// </summary>
	public string DocDescription => (CurrentPart==null ? null : CurrentPart.Name+" • ")+
		$" {DocName} • {mJob.Config.Machine.Name} • {mJob.Config.MaterialName} • {UI.WithUnit(mJob.Config.Thickness)}";
	public string DocIcon => "nestjob";
	public IList<string> DocSkins => ["job"];
	public string DocSkin { get=>"job"; set {} }
	public object Doc => mJob;

	public int Tab=1;

	private static JobEditor? sCurrent;
	private PropChangedHandler? mPCHandler;
	private NestJob mJob;
	private ToolTipper? mTipper;
	private Scene? mScene;
	private object? mLastSelection;
	/// <summary>
	/// Keyed by pattern UID for layouts and by the drawing owner's NestID for parts, and filled
	/// lazily by GetUndoSite.
	/// </summary>
	private readonly Dictionary<int, UndoSite> mUndoSites = [];

	/// <summary>
	/// DeactivateAgent has nulled both agents by the time the editor is reactivated, so
	/// ActivateAgent usually just clears the scene. InItDocument then reopens the last selection.
	/// </summary>
	public void Activate(bool active)
	{
		if(active)
		{
			FX.AddCmdHandler(HandleCmd);
			mTipper=ToolTipper.Make();
			KeyNotify.Listen(KeyNotify.EClient.Editor, HandleKey);

			SetCmdbar();
			ActivateAgent();
			InItDocument();
			JobBar.Display(this);
			BA.MainWin.Focus();
			// A job without parts opens on the Parts tab.
			if(mJob.Parts.Count==0) SetCurrentTab(JobBar.ETab.Parts);
			mJob.Config.PWatch(OnConfigChanged);

			Hub.RaiseEditorActivatedEvent(mJob);
		}
		else
		{
			mJob.Config.PUnwatch(OnConfigChanged);
			DeactivateAgent();
			KeyNotify.StopListening(HandleKey);
			FX.RemoveCmdHandler(HandleCmd);
			if(mTipper!=null) {mTipper.Dispose(); mTipper=null;}
			JobBar.Display(null);
			if(mJob.Diagnostic) {StopDiagnostic(); MConsole.CtxChanged(1030);}
		}
		// Current is cleared only if it still points at this editor, so deactivating a stale
		// editor leaves another one current.
		if(active) sCurrent=this; else if(sCurrent==this) sCurrent=null;
	}

	public void SetCurrentTab(JobBar.ETab tab) => JobBar.It.CurrentTab=tab;
	public void EditProps(int idx) {}
	public bool Modified => mJob.Modified;

	/// <summary>
	/// Returns whether the document may close. Yes saves to the existing file, or falls back to
	/// SaveAs when that fails (including when there is no filename). Cancel, or a cancelled SaveAs,
	/// keeps it open.
	/// </summary>
	public bool Closing()
	{
		if(!mJob.Modified) return true;
		MsgBox.EResult r=MsgBox.Display(MsgBox.EStyle.YesNo|MsgBox.EStyle.Cancel|MsgBox.EStyle.DefaultYes, 835.XL(), 6285.XL());
		if(r==MsgBox.EResult.Yes) {if(!Save() && SaveAs()==null) return false; else return true;}
		else if(r==MsgBox.EResult.No) return true;
		else return false;
	}

	/// <summary>
	/// Reached through UndoSite.Apply. The job is swapped between deactivation and reactivation so
	/// that every hook moves to newJob, whose sheet list needs its own handler.
	/// </summary>
	public void RefreshUndoRedo(NestJob newJob, int itemUID, AgentState state)
	{
		Activate(false);
		mJob=newJob;
		mJob.Sheets.Changed+=(a,b)=>ClearAllLayoutUndostacks();
		Activate(true);
		// Selection is restored by UID because newJob is a separately loaded job. A part UID is
		// tried first, then a pattern UID.
		NestPart? p=mJob.Parts.FirstOrDefault(a=>a.UID==itemUID);
		if(p!=null) CurrentPart=p; else
		{
			NestPattern? pat=mJob.Patterns.FirstOrDefault(a=>a.UID==itemUID);
			if(pat!=null) CurrentLayout=pat.Layout;
		}
		// AgentState is null when the snapshot was taken with no scene.
		if(mScene!=null && state!=null) state.ApplyTo(mScene);
	}

	/// <summary>
	/// A blank filename returns false so callers fall back to SaveAs. A .fxjobdiag file also gets
	/// diagnostic data.
	/// </summary>
	public bool Save()
	{
		if(mJob.Filename.IsBlank()) return false;
		if(!mJob.SaveFX(mJob.Filename.EndsWithIC(".fxjobdiag") ? ESaveFX.DiagInfo : 0)) return false;
		FX.Out(EOut.Display, 1097.XL(mJob.Filename));
		return true;
	}

	public string? SaveAs()
	{
		string? p=mJob.Filename;
		// An unsaved job starts the dialog in the first part's folder.
		if(p.IsBlank() && mJob.Parts.Count>0 && mJob.Parts[0].Filename.Available()) p=mJob.Parts[0].Filename;
		var fd=new FileDialog(FileDialog.Mode.Save, FileDialog.EPath.FluxJobs)
		{
			Filters=["Flux nest job|*.fxjob"
				,"Flux nest job (Diagnostic)|*.fxjobdiag"],
			FileName=(mJob.Name.IsBlank() ? "NONAME" : mJob.Name)+".fxjob",
		};
		if(!p.IsBlank()) fd.StartDirectory=Path.GetDirectoryName(p);
		if(!fd.Run(null)) return null;
		mJob.Filename=fd.FileName;
		string n=Path.GetFileNameWithoutExtension(fd.FileName);
		// The chosen file name becomes the job name, and the info tab and document tab are
		// refreshed to match.
		if(mJob.Name!=n)
		{
			mJob.Name=n;
			JobBar.It.UpdateInfoTab();
			DocumentTab.It.UpdateTab(-1);
		}
		return Save() ? mJob.Filename : null;
	}

	public void StopDiagnostic() => DiagnosticMode.Stop(mJob);

	public void Switch(int n) {}

	public bool HandleEditCmd(EEditCmd cmd, bool execute) => mCurLayAgent?.HandleEditCmd(cmd, execute)==true;

	public EUnit Unit => FX.DefaultUnit;

	public Layout? CurrentLayout
	{
		get=>mCurLayAgent?.Layout;
		// Either agent is torn down first, so opening a layout closes an open part. Null leaves no
		// agent. Layout moves are watched to refresh the command bar.
		set
		{
			if(mCurLayAgent?.Layout!=value)
			{
				DeactivateAgent();
				if(value!=null)
				{
					mCurLayAgent=new LayoutAgent(value);
					ActivateAgent();
					value.PWatch(OnLayPropChanged);
					Layout.Current=value;
				}
				SetCmdbar();
				PFire(EProp.ObjectChanged);
			}
		}
	}

	public NestPart? CurrentPart
	{
		get=>mCurCutAgent?.NestPart;
		set
		{
			if(mCurCutAgent?.NestPart!=value)
			{
				DeactivateAgent();
				// Parts not yet Optimized cannot be opened; the editor is left with no agent.
				if(value!=null && value.State>=ENestPartState.Optimized)
				{
					mCurCutAgent=new CutAgent(value.Part.CutTech, false) {NestPart=value};
					ActivateAgent();
				}
				SetCmdbar();
				PFire(EProp.ObjectChanged);
			}
		}
	}

	internal void ClearAllUndostacks() {foreach(var a in mUndoSites.Values) a.Clear();}

	internal void ClearAllLayoutUndostacks()
	{
		// Entries are removed rather than cleared, so the next activation of a pattern starts a
		// fresh UndoSite.
		foreach(int a in mJob.Patterns.Select(a=>a.UID)) mUndoSites.Remove(a);
	}

	/// <summary>
	/// Shows a picker of good parts sorted by ascending bound area and inserts the clicked part
	/// into lay. The picker's third argument is the count divided by 16, at least 1; for example,
	/// 40 parts give 2.
	/// </summary>
	public static void HandleAdd(NestJob job, Layout lay)
	{
		var goodParts=job.GoodParts.OrderBy(a=>a.Part.Dwg.Bound.Area).ToList();
		NestJob.PrecomputeNestData(goodParts);
		var tooBig=new bool[goodParts.Count];
		var sp=new SimplePicker(goodParts.Select(np=>GetPartText(np, true)), -1, (uint)Math.Max(1, goodParts.Count/16))
		{
			StaysOpen=true,
		};
		var sug=new PartInserter(lay, job);
		var prev=new InsertPreview(sug);
		// One background task id is allocated once and shared by all later calls.
		if(sPickerTaskId<0) sPickerTaskId=BA.GetNewBgrdTaskId();

		//Precompute which items are ok to insert.
		void computeInsertables(CancellationToken ctkn)
		{
			for(int i=0; i<goodParts.Count; ++i)
			{
				if(ctkn.IsCancellationRequested) return;
				// Once a part is marked too big, later passes do not test it again.
				if(!tooBig[i]) tooBig[i]=sug.SuggestInsert(goodParts[i])==null;
			}
			if(ctkn.IsCancellationRequested) return;
			// The list is redrawn on the UI thread only after a full, uncancelled pass.
			BA.UIPost(()=>
			{
				for(int i=0; i<goodParts.Count; ++i) sp.UpdateItem(i, GetPartText(goodParts[i], !tooBig[i]));
			});
		}
		BA.BgrdExec(sPickerTaskId, computeInsertables);

		try
		{
			// Each click inserts the part, records an undo mark, previews the next suggestion,
			// refreshes that entry and reruns the full check.
			sp.Clicked+=n=> //Insert a part and signal to update the list.
			{
				sug.Insert(goodParts[n]);
				Undo.Mark(6467.XL());
				prev.Show(goodParts[n]);
				BA.UIPost(()=>
				{
					var np=goodParts[n];
					sp.UpdateItem(n, GetPartText(np, sug.SuggestInsert(np)!=null));
					BA.BgrdExec(sPickerTaskId, computeInsertables);
				});
			};
			sp.Entered+=n=>prev.Show(goodParts[n]);
			sp.Exited+=n=>prev.Hide();
			BA.RunDialog(sp);
		}
		finally {prev.Detach();}//Don't need to redraw when the Cut Picker dialog closes.
	}

	/// <summary>
	/// A layout agent takes precedence over a cut agent. Undo sites are bound only outside tests
	/// and when the UndoCut flag is on.
	/// </summary>
	private void ActivateAgent()
	{
		if(mCurLayAgent!=null)
		{
			Lux.UIScene=mScene=mCurLayAgent.Activate(MakeWrapperVM, null);
			if(!BA.Testing && Experimental.UndoCut) Undo.Site=GetUndoSite(mCurLayAgent.Layout.Pattern.UID);
		}
		else if(mCurCutAgent!=null)
		{
			Lux.UIScene=mScene=mCurCutAgent.Activate(MakeWrapperVM, null);
			if(!BA.Testing && Experimental.UndoCut) Undo.Site=GetUndoSite(mCurCutAgent.Tech.Dwg.Owner.Info.NestID);
		}
		else
		{
			Lux.UIScene=null;
			Undo.Site=null;
		}
	}

	private void DeactivateAgent()
	{
		if(mCurLayAgent!=null)
		{
			// The remembered selection lets InItDocument reopen it after reactivation.
			mLastSelection=mCurLayAgent.Layout;
			mCurLayAgent.Deactivate(mScene);
			mCurLayAgent.Layout.PUnwatch(OnLayPropChanged);
			Lux.UIScene=mScene=null;
			mCurLayAgent=null;
			Layout.Current=null;
			Undo.Site=null;
			return;
		}
		if(mCurCutAgent!=null)
		{
			mLastSelection=mCurCutAgent.NestPart;
			mCurCutAgent.Deactivate(mScene);
			Lux.UIScene=mScene=null;
			mCurCutAgent=null;
			Undo.Site=null;
		}
	}

	private UndoSite GetUndoSite(int uid)
	{
		if(!mUndoSites.TryGetValue(uid, out var site)) mUndoSites[uid]=site=new UndoSite(uid, this);
		return site;
	}

	private static FTextBlock.FontStyle[]? sPartTextStyles;
	private static int sPickerTaskId=-1;
	/// <summary>
	/// Style indices: insertable and finished gives 4, insertable and unfinished gives 0, and not
	/// insertable gives 5. Then the suffix is chosen: a finished part shows any excess, for example
	/// Max 10 and Nested 12 gives "+2" in style 1; a complete part shows Max minus Nested in style
	/// 2; any other part shows Required in style 3.
	/// </summary>
	private static FTextBlock GetPartText(NestPart np, bool insertable)
	{
		sPartTextStyles??=
		[
			new(Theme.StdFontSize, Theme.ChooserText), //Normal
			new(Theme.SmallFontSize, new("#FF90E0")), //5: Obsolete Part- Pink
			new(Theme.SmallFontSize, new("#FFFF20")), //2: Complete
			new(Theme.SmallFontSize, new("#90C0FF")), //3: Needs Nesting
			new(Theme.StdFontSize, new("#A0A0A0")), //4: Available to Insert
			new(Theme.StdFontSize, new("#C08080")), //1: Not available to insert
		];
		var ret=new FTextBlock(sPartTextStyles);
		ret.AddRun($"{np.Index+1}. {np.Name} ", insertable ? np.Quantity.Finished ? 4 : 0 : 5);
		if(np.Quantity.Finished) {if(np.Quantity.Nested>np.Quantity.Max) ret.AddRun("+"+(np.Quantity.Nested-np.Quantity.Max), 1);}
		else if(np.Quantity.Complete) ret.AddRun("-"+(np.Quantity.Max-np.Quantity.Nested), 2);
		else ret.AddRun("-"+np.Quantity.Required, 3);
		return ret;
	}

	/// <summary>
	/// The navigator is collapsed before any command. Settings offers a menu, AddParts needs an
	/// open layout, and other commands go to the active agent.
	/// </summary>
	private bool HandleCmd(ECmd cmd, object?[]? data)
	{
		CutNavigator.Collapse();
		if(cmd==ECmd.Settings)
		{
			var c1=UI.PickOne(EGTag.CutSettings, EGTag.MCSettings, EGTag.AppSettings, EGTag.Separator, EGTag.Cancel);
			if(c1!=EGTag.Cancel) BHub.ClearSelection();
			switch(c1)
			{
				case EGTag.CutSettings:
				{
					using var memo=new PropMemo(CmdBar.It, nameof(CmdBar.SelectedCmd), cmd);
					if(mCurLayAgent!=null)
					{
						// With a layout open only the layout preset is edited, and a cancelled
						// edit leaves Modified untouched.
						if(!SheafEdit.Run(SheafEdit.EPreset.Layout, mCurLayAgent)) break;
						mJob.Modified=true;
					}
					else
					{
						var ss=new FluxSettings(mJob.Config);
						var hierarchyHead=mCurCutAgent ?? (ISheafEditFilter)mJob.Config.Machine;
						// With this job shown on the Info tab, the job config is the hierarchy
						// head instead of the cut agent or machine.
						if(JobBar.It.Job==mJob && JobBar.It.CurrentTab==JobBar.ETab.Info)
						    hierarchyHead=mJob.Config;
						var dlg=new SheafEdit(ss, 6057, mJob.Name, hierarchyHead, SheafEdit.ESpActions.Profiles, true)
						{
							StartAt=typeof(CutCAMSettings),
						};
						dlg.Run();
						if(dlg.Modified)
						{
							mJob.Modified=true;
							Undo.Mark(6475.XL());
						}
					}
					break;
				}
				case EGTag.MCSettings:
				{
					using var memo=new PropMemo(CmdBar.It, nameof(CmdBar.SelectedCmd), cmd);
					var mc=mJob.Config.Machine;
					var dlg=new SheafEdit(mc.FullSettings, 798, mc.Name, mc, SheafEdit.ESpActions.RestoreMachineDefaults, false)
					{
						StartAt=typeof(CutCAMSettings),
					};
					dlg.Run();
					// Changed machine settings are written to the machine's settings file, and
					// ConfigChanged is raised.
					if(!dlg.Modified) break;
					using(Stream stm=BA.OpenWrite($"mc:{mc.Id}/settings.curl"))
					using(var writer=new StreamWriter(stm))
						mc.FullSettings.Save(writer, true);
					Hub.ConfigChanged.Invoke();
				}
					break;
				case EGTag.AppSettings:
					// Returning false leaves app settings to other command handlers.
					return false;
				case EGTag.Cancel:
					return true;
			}
			return true;
		}
		if(cmd==ECmd.AddParts)
		{
			if(CurrentLayout==null) return false;
			BHub.ClearSelection();
			using(var handler=new CmdBarMode(ECmd.AddParts)) {HandleAdd(mJob, CurrentLayout); BA.MainWin.Focus();}
			return true;
		}
		if(mCurLayAgent!=null) return mCurLayAgent.HandleCmd(cmd, data);
		return mCurCutAgent!=null && mCurCutAgent.HandleCmd(cmd, data);
	}

	private bool HandleKey(System.Windows.Input.Key key)
	{
		// Agents get first claim on a key, then the job bar.
		if(mCurLayAgent?.HandleKey(key)==true) return true;
		if(mCurCutAgent?.HandleKey(key)==true) return true;
		return JobBar.It!=null && JobBar.It.HandleKey(key); //Must not block client KeyNotify codes such as rubberband mode
	}

	/// <summary>
	/// Reopens the last selection if it still belongs to the job, otherwise opens the first
	/// pattern's layout; with no patterns nothing is opened.
	/// </summary>
	private void InItDocument()
	{
		switch(mLastSelection)
		{
			case Layout newLay when
				mJob.Patterns.Any(a=>a.Layout==newLay):
				CurrentLayout=newLay;
				return;
			case NestPart selPart when
				mJob.Parts.Contains(selPart):
				CurrentPart=selPart;
				return;
		}
		//If old doesn't exist, go to the first Layout
		if(mJob.Patterns.Count>0) CurrentLayout=mJob.Patterns[0].Layout;
	}

	private static VModel MakeWrapperVM(VModel content)
	{
		var models=new List<VModel>();
		// The global, drag and misc actors wrap the agent's content; InsertPreview adds itself to
		// MiscActors.
		models.AddM(GlobActors.It, DragActors.It, MiscActors.It, content);
		return new GroupVModel("JobEditor", models);
	}

	private void OnConfigChanged(object? sender, EProp prop)
	{
		switch(prop)
		{
			// Only the contents of each stack are cleared; the sites themselves are kept.
			case EProp.Machine or EProp.Thickness: //Anything that changes machine/cut settings impacts Undo/Redo
				ClearAllUndostacks();
				break;
		}
	}
	private void OnLayPropChanged(object? sender, EProp prop)
	{
		if(prop==EProp.Move) SetCmdbar();
	}

	private void SetCmdbar()
	{
		// Undo, Redo and Settings always lead, followed by the active agent's commands.
		List<ECmd> cmds=[ECmd.Undo, ECmd.Redo, ECmd.Settings];
		if(mCurLayAgent!=null) cmds.AddRange(mCurLayAgent.GetCmds());
		else if(mCurCutAgent!=null) cmds.AddRange(mCurCutAgent.GetCmds());
		CmdBar.SetCmds([..cmds]);
	}

	public void PWatch(PropChangedHandler handler, [CallerFilePath] string file="", [CallerLineNumber] int line=0)
		=> BA.PWatch(ref mPCHandler, handler, file, line);
	public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
	public void PFire(EProp prop) => mPCHandler.Fire(this, prop);

	#region -Nested Classes-
	/// <summary>
	/// Draws the inserter's suggested placement of one part as a single child model. It attaches to
	/// MiscActors on construction, and HandleAdd detaches it when the picker closes.
	/// </summary>
	private class InsertPreview:VModel
	{
		public InsertPreview(PartInserter inserter) : base(null) {mInserter=inserter; mXfm=Matrix3.Identity; Attach();}
		public void Attach() {if(!mAttached) {MiscActors.Add(this); mAttached=true;}}
		public void Detach() {if(mAttached) {MiscActors.Remove(this); mAttached=false;}}
		public void Hide()
		{
			mInsertVM?.Removed(this);
			mInsertVM=null;
			mXfm=Matrix3.Identity;
		}
		public void Show(NestPart np)
		{
			Hide();
			var pin=mInserter.SuggestInsert(np);
			//If no insertion is valid, display just the new part with an error color.
			if(pin==null)
			{
				mInsertVM=new(np.Part.CutTech, null) {DwgVMMaker=MakeDwgVM,};
				var dwgVM=MakeDwgVM(np.Part.Dwg);
				dwgVM.FillColor=Color32.Red;
				mXfm=(Matrix2.Translation(mInserter.DefaultInsertPt(np))).ToMatrix3();
			}
			else
			{
				mInsertVM=new(pin.Part.Part.CutTech, null) {DwgVMMaker=MakeDwgVM};
				// The part is rotated by the insert angle, then moved to the first insert point.
				mXfm=((Matrix2.Rotation(pin.Insert.Angle)*Matrix2.Translation(pin.Insert.Pts.First()))).ToMatrix3();
			}
			ChildAdded();
			XfmChanged();
		}
		public override VModel? GetChildVM(int n) => mInsertVM==null || n!=0 ? null : mInsertVM;
		public override Matrix3 GetXFM()=>mXfm;

		/// <summary>
		/// One DrawingVM is cached per drawing and reused across Show calls.
		/// </summary>
		private DrawingVM MakeDwgVM(Drawing2 dwg)
		{
			if(!mDwgVMMap.TryGetValue(dwg, out var dwgVM))
			{
				mDwgVMMap[dwg]=dwgVM=DrawingVM.Make(dwg, EPartView.Shape);
				dwgVM.FillColor=Theme.GetABrightColor(0);
			}
			return dwgVM;
		}

		private readonly PartInserter mInserter;
		private bool mAttached;
		private FlatTechVM? mInsertVM;//null when hidden
		private Matrix3 mXfm;
		private readonly Dictionary<Drawing2, DrawingVM> mDwgVMMap=new();
	}

	/// <summary>
	/// Holds Done and Undone snapshot lists for one UID. Capture diffs against the basis snapshot,
	/// and Apply hands the decoded job back to the editor.
	/// </summary>
	private record UndoSite(int UID, JobEditor Editor) : IUndoSite
	{
		public List<IUndoSnapshot> Done {get;}=new List<IUndoSnapshot>();
		public List<IUndoSnapshot> Undone {get;}=new List<IUndoSnapshot>();

		public IUndoSnapshot Capture(IUndoSnapshot basis, string description, object? param)
			=> new NestJobUndoSnapshot(this, this.Editor, UID, basis as NestJobUndoSnapshot, description);
		public void Apply(IUndoSnapshot snapshot, IUndoSnapshot historical)
		{
			if(snapshot is NestJobUndoSnapshot snp) Editor.RefreshUndoRedo(snp.Job, snp.SelectedItemUID, snp.AgentState);
		}
		public void Clear() {Done.Clear(); Undone.Clear();}
	}
	#endregion

	/// <summary>
	/// Captured at construction: the scene's agent state, the selected UID and the serialized job,
	/// stored as a diff against the basis stream, or against an empty stream when there is no
	/// basis.
	/// </summary>
	public class NestJobUndoSnapshot(IUndoSite site, JobEditor editor, int itemUID, NestJobUndoSnapshot? basis, string description) : IUndoSnapshot, IDisposable
	{
		public string Description {get;}=description;
		/// <summary>
		/// Each access decodes the diff and loads a new job.
		/// </summary>
		public NestJob Job => NestJob.LoadFX(new ByteStm(mStm!.Data));
		public IUndoSite Site {get;}=site;
		public readonly AgentState AgentState=Lux.UIScene==null ? null! : new(Lux.UIScene);
		public readonly int SelectedItemUID=itemUID;
		#region Disposal
		public void Dispose() {}
		#endregion

		#region -Data-

		private DiffStream? mStm=DiffStream.Create(new AuWriter(editor.Job).Save().Data,
			basis==null ? DiffStream.Empty : basis.mStm);
		#endregion
	}
}
