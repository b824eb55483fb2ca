/*
 * Edits a tree of Sheaf settings in a modal window. AddSubTree walks the Sheaf-typed public
 * properties by reflection to build a TreeView, and selecting a node makes OnSelectedItemChanged
 * build one control per shown property, with MakeControl choosing the control from the property
 * type. Each editor writes back through SetValue, which sets the property, records the key in
 * ChangeSet, notifies a listener filter and updates the marker made in AddToContent. The static
 * Run(EPreset, object) picks the sheaf, caption, filter, start page and after-close callback for
 * each preset, then runs the dialog; only when Modified is set does it call the callback and mark
 * undo. The last page and the show-less choice are kept per caption key in static dictionaries
 * that outlive each window, and Hub.RefreshSheafUI points at RefreshControls only while the dialog
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Flux.Controls;

namespace Flux
{
	/// <summary>
	/// Window with the node tree docked left, the property page in a scroller, and an optional
	/// bottom bar holding the special action link, the show-less checkbox and any result buttons.
	/// </summary>
	public class SheafEdit : FXWindow
	{
		/// <summary>
		/// Chooses the configuration in the static Run; Machine is narrowed there to one of the
		/// three concrete machine presets, and None ends in the default case, which throws.
		/// </summary>
		public enum EPreset
		{
			None,
			App,
			Part,
			BendTech,
			BendView,
			FoldTech,
			Machine,
			BendMachine,
			FoldMachine,
			CutMachine,
			CutTech,
			Layout
		}

		/// <summary>
		/// Chooses the link shown at the bottom right of the dialog; HandleSpAction handles every
		/// value except None.
		/// </summary>
		public enum ESpActions
		{
			None,
			Profiles,
			RestoreMachineDefaults,
			RestoreAppDefaults,
			Restore,
		}

		const int		sRowGap = 5;
		/// <summary>
		/// Column gap passed to each FCheckBox together with the row height.
		/// </summary>
		const int		sColGap = 6;
		/// <summary>
		/// Last selected page type per caption key. Every selection change writes it, and Run
		/// prefers it over StartAt, so a dialog with the same caption reopens on the page that was
		/// shown last.
		/// </summary>
		static readonly	Dictionary<int, Type>	sStartPages = [];
		/// <summary>
		/// Show-less choice per caption key. The constructor reads it only when allowShowingLess is
		/// set, and the ShowLess setter writes it.
		/// </summary>
		static readonly Dictionary<int, bool>	sShowLessStates = [];

		/// <summary>
		/// Ids passed to Run, in order. OnKeyDown maps Escape to the first id and Enter to the
		/// second when there is one. The field stays null when Run gets no buttons.
		/// </summary>
		int[]							mButtonIds;
		readonly int					mCaptionKey;
		/// <summary>
		/// Set by Run when the tree has exactly one node, which is then hidden.
		/// </summary>
		bool							miSinglePage;
		/// <summary>
		/// Value returned by Run. It stays 0 when the window closes with no button and no key
		/// mapping.
		/// </summary>
		int								mResult;
		bool							mShowLess;
		/// <summary>
		/// Group id of the last header on the page. It is reset to 0 for each page, so
		/// MakeGroupHeader adds a header only where the group id changes between consecutive
		/// properties.
		/// </summary>
		int								mGroupStrID;
		readonly Sheaf					mSheaf;
		readonly ISheafEditFilter		mFilter;
		/// <summary>
		/// Height of one measured text line rounded to whole pixels. It serves as the row height,
		/// the checkbox size and the width asked for Boolean properties.
		/// </summary>
		readonly int					mcyRow;
		/// <summary>
		/// Width shared by all controls on the current page: the largest GetDesiredCtlWidth among
		/// its shown properties. mHalfCtlWidth sizes the paired spin boxes.
		/// </summary>
		int								mCtlWidth;
		int								mHalfCtlWidth;
		readonly Border					mBottomBtnsBorder;
		readonly DockPanel				mBottomBtns;
		readonly TreeView				mTree;
		readonly ScrollViewer			mScroller;
		readonly StackPanel				mContent;
		/// <summary>
		/// Marker text block per key on the current page. It is cleared with the page, so that
		/// SetValue can update a marker without rebuilding the page.
		/// </summary>
		readonly Dictionary<SH, TextBlock> mInheritanceIndicators = [];

		/// <summary>
		/// Keys written through SetValue during this dialog. The restore, reset and profile-load
		/// actions replace or clear the dictionary directly and add no keys here.
		/// </summary>
		public HashSet<SH>				ChangeSet { get; } = [];
		/// <summary>
		/// Set by SetValue and by the restore, reset and profile-load actions. The static Run runs
		/// its callback and undo mark only when this is true.
		/// </summary>
		public bool						Modified { get; private set; }
		/// <summary>
		/// Page type selected on open when no page is remembered for this caption key.
		/// </summary>
		public Type						StartAt { get; set; }

		/// <summary>
		/// The filter falls back to the sheaf's Site when that implements ISheafEditFilter. The
		/// caption id is the title key and also the key for the remembered page, the show-less
		/// state and the stored window position.
		/// </summary>
		public SheafEdit(Sheaf sheaf, int caption, string suffix = null, ISheafEditFilter filter = null, ESpActions spAction = ESpActions.None, bool allowShowingLess = false)
		{
			mBottomBtnsBorder = new() { BorderThickness = Geo.Thk(0, 1, 0, 0), Visibility = Visibility.Collapsed, SnapsToDevicePixels = true, Margin = Geo.Thk(-6, 3, -6, 3) };
			mBottomBtns		= new() { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = Geo.Thk(6, 9, 6, 0) };
			mTree			= new () { MinWidth = 100, BorderThickness = Geo.Thk(0), Margin = Geo.Thk(6, 0, 0, 0), Background = Brushes.Transparent };
			mScroller		= new () { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MinWidth = 200, Margin = Geo.Thk(12, 0, 6, 0), Focusable = false };
			mContent		= new () { Margin = Geo.Thk(12, 0, 0, 0) };
			mSheaf			= sheaf;
			mFilter			= filter ?? sheaf.Site as ISheafEditFilter;
			mCaptionKey		= caption;
			string			title = caption.XL();
			if (suffix != null)
				title += " (" + suffix + ")";
			Init(title, EFlag.CloseOnEsc | EFlag.Modal);
			MinWidth		= 400;
			MinHeight		= 200;
			Width			= 700;
			Height			= 500;
			Name			= "SheafEditor";
			// The initial position is a fixed offset from the main window's top-left corner, taken
			// from either the window or BA.RCMain depending on the experimental mode.
			if (Experimental.WindowMode) {
				Top			= BA.MainWin.Top + 64;
				Left		= BA.MainWin.Left + 128;
			} else {
				Top			= BA.RCMain.YMin + 64;
				Left		= BA.RCMain.XMin + 128;
			}
			// Rounded to the nearest whole pixel: a measured height of 15.6 gives (int)16.1 = 16.
			mcyRow			= (int)(UI.MakeTextBlock("Ay").Measure().Height + .5);

			mBottomBtnsBorder.Child = mBottomBtns;
			// The bottom bar is docked before the tree and the scroller, so it spans the full
			// width beneath both of them.
			Panel.Add(mBottomBtnsBorder, Dock.Bottom);
			// The link passes its own text block to HandleSpAction, and the profiles menu uses
			// that block as its placement target.
			if (spAction != ESpActions.None) {
				var hyp		= new Hyperlink(new Run(spAction.XL()));
				var tblk	= new TextBlock() {
					HorizontalAlignment = HorizontalAlignment.Right,
					Margin = Geo.Thk(0, 0, 6, 0),
					Inlines = { hyp },
				};
				hyp.Click += (_, _) => HandleSpAction(spAction, tblk);
				// Only the profiles link keeps the normal font size; the restore links use the
				// small font.
				if (spAction != ESpActions.Profiles)
					tblk.FontSize = Theme.SmallFontSize;
				mBottomBtns.Add(tblk, Dock.Right);
				mBottomBtnsBorder.Show();
			}
			if (allowShowingLess) {
				// TryGetValue leaves mShowLess false when this caption has no stored state.
				sShowLessStates.TryGetValue(mCaptionKey, out mShowLess);
				var chk			= new FCheckBox(6427.XL(), mShowLess, mcyRow, sColGap) { Margin = Geo.Thk(6, 0, 0, 0) };
				// Assigns the property rather than the field, so the tree and the page are rebuilt
				// and the state is stored.
				chk.IsCheckedChanged += (_, _) => ShowLess = chk.IsChecked;
				mBottomBtns.Add(chk, Dock.Right);
				mBottomBtns.Show();
			}
			// Docked left before the scroller, so the tree takes the left strip and the page gets
			// the remaining space.
			Panel.Add(mTree, Dock.Left);
			mScroller.Content	= mContent;
			Panel.Add(mScroller, Dock.Top);

			// The tree is built before the selection handler is attached, so no page is built
			// here; the first page appears when Run selects a node.
			RefreshTree();
			mTree.SelectedItemChanged += OnSelectedItemChanged;
			// The position key includes the caption id, so each kind of dialog keeps its own place
			// and size.
			this.RememberPos("SheafEdit:" + caption, true).Resizeable().CloseOnClickOutside();
		}

		/// <summary>
		/// Returns true when anything was changed. The dialog is run without bottom buttons, so
		/// Run's return value is not used and only Modified decides.
		/// </summary>
		public static bool Run(EPreset preset, object root)
		{
			if (preset == EPreset.Machine) {																		// convert from generic Machine type
				// A Machine root that is none of the three kinds becomes None and then throws in
				// the default case.
				if (root is BendMachine)
					preset = EPreset.BendMachine;
				else if (root is FoldMachine)
					preset = EPreset.FoldMachine;
				else if (root is CutMachine)
					preset = EPreset.CutMachine;
				else
					preset = EPreset.None;
			}

			// Assigned per case. undo stays 0 for presets that register no undo step, and onDone
			// stays null where nothing has to happen after closing.
			Sheaf	sheaf;
			int		dlgCaption;
			Type	startPage;
			string	suffix = null;
			ISheafEditFilter filter = null;
			int		undo = 0;
			bool	allowShowingLess = false;
			ESpActions	spAction = default;
			Action		onDone = null;
			switch (preset) {																						// assign caption, sheaf and UI filter param vals, and register Undo. passing suffix to SheafEdit c'tor outside switch.
				case	EPreset.App:
					// The environment unit is reset to the default before editing. onDone copies
					// the edited unit back as the new default and changes UI.Unit only when no
					// part editor is current.
					FX.Env.Unit		= FX.DefaultUnit;
					FX.Settings.Bend.Normalize();
					dlgCaption		= 38;
					sheaf			= FX.Settings;
					startPage		= typeof(EnvSettings);
					spAction		= ESpActions.RestoreAppDefaults;
					onDone			= () => {
						FX.SaveSettings();
						FX.DefaultUnit = FX.Env.Unit;
						if (PartEditor.Current == null)
							UI.Unit = FX.DefaultUnit;
					};
					filter			= BA.MainWin as ISheafEditFilter;
					break;
				case	EPreset.Part:
					// The cast throws when the root is not a Part.
					var part		= (Part)root;
					suffix			= part.DisplayName;
					dlgCaption		= 799;
					sheaf			= part.Settings;
					undo			= 4898;
					filter			= part.Dwg;
					startPage		= typeof(DimSettings);
					spAction		= ESpActions.Restore;
					break;
				case	EPreset.BendTech:
					part			= (Part)root;
					var tech		= part.BendTech;
					tech.Settings.Normalize();
					suffix			= part.DisplayName;
					dlgCaption		= 799;
					sheaf			= tech.FullSettings;
					undo			= 4898;
					filter			= tech;
					startPage		= typeof(BendCAMSettings);
					spAction		= ESpActions.Restore;
					filter			= tech;
					onDone			= () => tech.CodeDirty = true;
					break;
				case	EPreset.FoldTech:
					part			= (Part)root;
					var ftech		= part.FoldTech;
					suffix			= part.DisplayName;
					dlgCaption		= 799;
					sheaf			= ftech.FullSettings;
					undo			= 4898;
					filter			= ftech;
					startPage		= typeof(FoldCAMSettings);
					spAction		= ESpActions.Restore;
					filter			= ftech;
					onDone			= () => { ftech.ZBWCarrierDirty(); ftech.CodeDirty = true; };	// order is important
					break;
				// Has no undo, callback, filter or action link. With a null start page, nothing is
				// preselected unless a page was remembered or the tree has only one node.
				case	EPreset.BendView:
					var pt			= (Part)root;
					var view		= pt.BendTech.Settings.View;
					dlgCaption		= 8;
					sheaf			= view;
					startPage		= null;
					break;
				case	EPreset.CutTech:
					var cutAgent	= (CutAgent)root;
					var ctech		= cutAgent.Tech;
					// A settings object is built new around the tech's Config for this dialog.
					sheaf			= new FluxSettings(ctech.Config);
					// A null owner gives no title suffix.
					suffix			= ctech.Dwg.Owner?.DisplayName;
					dlgCaption		= 799;
					startPage		= typeof(CutCAMSettings);
					undo			= 4898;
					allowShowingLess = true;
					spAction		= ESpActions.Profiles;
					filter			= cutAgent;
					onDone			= () => ctech.Modified = true;
					break;
				case	EPreset.Layout:
					var layAgent	= (LayoutAgent)root;
					var lay			= layAgent.Layout;
					sheaf			= new LayoutPresentationSettings(lay);
					suffix			= lay.Name;
					dlgCaption		= 6006;
					startPage		= typeof(CutCAMSettings);
					undo			= 4898;
					allowShowingLess = true;
					spAction		= ESpActions.Profiles;
					filter			= layAgent;
					onDone			= () => lay.CodeDirty = true;
					break;
				case	EPreset.BendMachine:
				case	EPreset.FoldMachine:
				case	EPreset.CutMachine:
					var mc			= (Machine)root;
					suffix			= mc.Name;
					filter			= mc;
					spAction		= ESpActions.RestoreMachineDefaults;
					onDone			= () => mc.SaveSettings();
					dlgCaption		= 798;
					// The three machine presets share the caption, filter, action link and save
					// callback, and differ only in the settings sheaf and the start page.
					if (preset == EPreset.BendMachine) {
						sheaf		= ((BendMachine)mc).Settings;
						startPage	= typeof(BendCAMSettings);
					} else if (preset == EPreset.CutMachine) {
						sheaf		= mc.FullSettings;
						startPage	= typeof(CutCAMSettings);
					} else {
						sheaf		= ((FoldMachine)mc).Settings;
						startPage	= typeof(FoldCAMSettings);
					}
					break;
				default:
					throw new BadCaseException(preset);
			}
			var	wnd					= new SheafEdit(sheaf, dlgCaption, suffix, filter, spAction, false) { StartAt = startPage };
			wnd.Run();
			// The undo step is registered after the callback, and only for presets that set an
			// undo string id.
			if (wnd.Modified) {
				onDone?.Invoke();
				if (undo != 0)
					Undo.Mark(undo.XL());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Changing the value rebuilds the tree and the page, stores the choice for this caption,
		/// and reselects a node whose sheaf type matches the old selection or one of its ancestors.
		/// </summary>
		public bool ShowLess {
			get => mShowLess;
			set {
				if (mShowLess != value) {
					// Collects the sheaf types from the selected node up to the root, because the
					// rebuilt tree holds new items and the old ones cannot be reused.
					var selectedSheafTypes = new List<Type>();
					for (TreeViewItem? selItem = mTree.SelectedItem as TreeViewItem; selItem != null;) {
						selectedSheafTypes.AddNonNull(selItem.Tag?.GetType());
						// The walk ends at a null parent or at one that is not a TreeViewItem,
						// which is the case for the root item held by the TreeView itself.
						if (selItem.Parent == null)
							break;
						selItem = selItem.Parent as TreeViewItem;
					}
					mShowLess = value;
					RefreshTree();
					RefreshControls();
					sShowLessStates[mCaptionKey] = value;
					if (selectedSheafTypes.Count > 0) {
						// Searches the items in reverse, so the last match in EnumItems order
						// wins. When show less drops the sub nodes of the old page, an ancestor's
						// type matches instead, and that node is selected.
						var firstSelected = mTree.EnumItems().Reverse().FirstOrDefault(a => a.Tag is Sheaf sheaf && selectedSheafTypes.Contains(sheaf.GetType()));
						if (firstSelected != null)
							firstSelected.IsSelected = true;
					}
				}
			}
		}

		/// Selects the remembered (or the requested) start page, adds the given
		/// buttons at the bottom and runs the dialog modally. Returns the id of
		/// the button that closed the dialog.
		public int Run(params int[] buttons)
		{
			// A remembered page wins over StartAt.
			if (!sStartPages.TryGetValue(mCaptionKey, out Type? startPage))
				startPage = StartAt;
			var tvis			= mTree.EnumItems().ToList();
			// With a single node, the tree is hidden and the window sizes to its content, limited
			// to three quarters of the main window's width and height.
			if (tvis.Count == 1) {
				// miSinglePage is assigned first, then selecting the node fires
				// OnSelectedItemChanged and builds the page.
				tvis[0].IsSelected	= miSinglePage = true;
				mTree.Hide();
				mScroller.Margin	= Geo.Thk(0, 0, 0, 10);
				MaxHeight			= BA.MainWin.Height * .75;
				MaxWidth			= BA.MainWin.Width * .75;
				SizeToContent		= SizeToContent.WidthAndHeight;
			} else if (startPage != null) {
				// Selects the first node whose sheaf type equals the start page. If no node
				// matches, nothing is selected and the page stays empty.
				foreach (var tvi in tvis) {
					if (tvi.Tag is Sheaf sheaf && sheaf.GetType() == startPage) {
						tvi.IsSelected = true;
						break;
					}
				}
			}

			// Buttons are docked left in the given order. A click stores that button's id as the
			// result and closes the window.
			if (buttons.Length > 0) {
				mButtonIds = buttons;

				mBottomBtnsBorder.Show();
				mBottomBtnsBorder.BorderBrush = FBrush.CtrlBorder;
				foreach (int button in buttons) {
					var btn		= new Button { Content = button.XL(), Width = 80, Tag = button,
						BorderBrush = FBrush.CtrlBorder, BorderThickness = Geo.Thk(1), Background = FBrush.CtrlBgrd,
						Margin = Geo.Thk(0, 0, 6, 0), HorizontalAlignment = HorizontalAlignment.Left };
					mBottomBtns.Add(btn, Dock.Left);
					btn.Click			+= (s, _) => { mResult = (int)((Button)s).Tag; Close(); };
				}
			}

			// RefreshSheafUI points at this page's rebuild only while BA.RunDialog runs and is set
			// back to a no-op afterwards.
			Hub.RefreshSheafUI = RefreshControls;
			BA.RunDialog(this);
			Hub.RefreshSheafUI = () => { };
			return mResult;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Enter and Escape both close the window and are marked handled. For Run(10, 20),
			// Escape returns 10 and Enter returns 20. With one button both keys return its id, and
			// with none the result stays unchanged.
			if (e.Key == Key.Enter || e.Key == Key.Escape) {
				e.Handled		= true;
				if (mButtonIds != null) {
					mResult		= mButtonIds[0];
					if (e.Key == Key.Enter && mButtonIds.Length > 1)
						mResult	= mButtonIds[1];
				}
				Close();
			}
		}

		/// Collects the public properties of the selected node and creates their controls.
		/// Container properties (derived from Sheaf) are only followed when ShowLess is set
		/// and the selected node is not the root; their properties are then appended to the list.
		/// Other properties are shown unless skipped, hidden by the filter or, when ShowLess
		/// is set, not marked as salient.
		void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			var	selItem			= mTree.SelectedItem;
			// Ignores deselection and nodes without a sheaf. RefreshControls calls in with null
			// arguments and relies on the tree's current selection.
			if (!(selItem is TreeViewItem tvi) || !(tvi.Tag is Sheaf sheaf))
				return;
			// Remembers this page for the next dialog with the same caption.
			sStartPages[mCaptionKey] = sheaf.GetType();
			mGroupStrID			= 0;
			mContent.Children.Clear();
			mInheritanceIndicators.Clear();

			// Each entry carries its owning sheaf and the node path stored in DisplayMemberPath,
			// so nested properties keep their own owner and path for the filter checks.
			var	props			= sheaf.GetType().GetProperties().Select(a => (sheaf, a, tvi.DisplayMemberPath)).ToList();
			var	includeProps	= new List<(Sheaf, PropertyInfo, string)>();
			for (int i = 0; i < props.Count; ++i) {																	// no foreach as container props might be added inside loop
				(Sheaf owner, PropertyInfo pi, string path) = props[i];
				if (typeof(Sheaf).IsAssignableFrom(pi.PropertyType)) {												// add the containee props to the end of the list, they are processed by this loop as well
					// With show less on, the root page lists only its direct properties, because
					// its child sheaves stay as tree nodes. Other pages flatten their whole
					// subtree into one list: path .Cut and property Laser give .Cut.Laser.
					if (mShowLess && sheaf != mSheaf) {
						string path2 = path + '.' + pi.Name;
						if (mFilter == null || mFilter.IsSubtreeValid(path2)) {
							var subSheaf	= pi.Get<Sheaf>(owner);
							props.AddRange(subSheaf.GetType().GetProperties().Select(a => (subSheaf, a, path2)));
						}
					}
				} else if (!pi.HasAttribute<SkipAttribute>()) {
					if (!pi.HasAttribute<SkipTrumpfAttribute>() || !Permit.Trumpf) {
						// Only properties whose name parses as an SH value get a control; any
						// other property is dropped without notice.
						if (Enum.TryParse(pi.Name, out SH shId)) {
							// The filter is asked with the owner's path, so a nested property is
							// judged within its own subtree.
							if (mFilter == null || (Sheaf.EState.Hidden != mFilter.GetState(shId, path)))
								if (!mShowLess || pi.HasAttribute<SalientAttribute>())
									includeProps.Add((owner, pi, path));
						}
					}
				}
			}
			// A page with nothing to show keeps the cleared content and gets no bottom spacer.
			if (includeProps.Count == 0)
				return;
			mCtlWidth			= includeProps.MaxOrDefault(a => GetDesiredCtlWidth(a.Item2));						// computes global control width
			// Half width for the paired spin boxes: a page whose widest property is Size2 gets 140
			// and a half width of 140 / 2 - 3 = 67.
			mHalfCtlWidth		= mCtlWidth / 2 - 3;
			for (int i = 0; i < includeProps.Count; ++i) {
				var (owner, pi, path)	= includeProps[i];
				if (i >= 0 || !miSinglePage)
					MakeGroupHeader(pi);																			// make group headers by checking GroupNomAttribute == mGroupStrID
				// Parses the key again, and the control is disabled only when the filter reports
				// Disabled for that key and path.
				if (Enum.TryParse(pi.Name, out SH shId))
					MakeControl(owner, pi, shId, mFilter == null || mFilter.GetState(shId, path) != Sheaf.EState.Disabled);
			}
			mContent.Add(new Border { Width = 8, Height = 8 });														// make space at the bottom for scrollViewer
		}

		/// <summary>
		/// Rebuilds the current page from the property values. It is used after restores and
		/// profile loads, and from outside through Hub.RefreshSheafUI.
		/// </summary>
		void RefreshControls() => OnSelectedItemChanged(null, null);

		/// <summary>
		/// Wraps the control with a marker docked on the right. The marker shows a black bullet
		/// when the key's source is the sheaf's own Site. Otherwise it shows an arrow, blue for
		/// machine or laser book sources, purple for laser pages and dark gray for the rest.
		/// </summary>
		void AddToContent(Sheaf sheaf, SH key, UIElement control)
		{
			var blk							= new TextBlock() { VerticalAlignment = VerticalAlignment.Top, Background = Brushes.Transparent, Width = 8, Foreground = Brushes.DarkGray, Margin = new (0, 5, 2, 0), Tag = (sheaf, key)};
			// Compared by reference with the sheaf's Site to decide between the bullet and the
			// arrow.
			var sourceSiteOfSheaf			= sheaf.GetSource(key);
			if (sourceSiteOfSheaf == sheaf.Site) {
				blk.Text					= "•";
				blk.ToolTip					= 6419.XL();														// "This property overrides inherited value"
				blk.Foreground				= Brushes.Black;
			} else {
				blk.Text					= "↳";
				// A null source uses string 6418 in the tooltip instead of a site name.
				blk.ToolTip					= 6426.XL(sourceSiteOfSheaf?.SHName ?? 6418.XL());					// "Property value obtained from n"
				if (sourceSiteOfSheaf is Machine || sourceSiteOfSheaf is LaserDBBook)
					blk.Foreground			= Brushes.Blue;
				else if (sourceSiteOfSheaf is LaserDBPage)
					blk.Foreground			= Brushes.Purple;
			}
			// One marker per key; a later control with the same key on the page replaces the
			// entry.
			mInheritanceIndicators[key]		= blk;
			var	panel						= new DockPanel().Add(blk, Dock.Right).Add(control);
			mContent.Add(panel);
			// Right-clicking a bullet removes the key from the owner Site's dictionary and
			// rebuilds the page. Right-clicking an arrow does nothing.
			blk.MouseRightButtonDown		+= (s, e) => {
				if (s is TextBlock blk && blk.Text == "•")														// bullet == override on local case 
					if (blk.Tag is ValueTuple<Sheaf, SH> tag) {
						tag.Item1.Site.SHDict?.Remove(tag.Item2);
						RefreshControls();
					}
			};
		}

		/// <summary>
		/// Adds a node for the sheaf and recurses into its public Sheaf-typed properties that lack
		/// the Skip attribute, building paths such as .Cut.Laser from the property names. A subtree
		/// rejected by the filter or by the permit and machine checks is left out together with all
		/// its children.
		/// </summary>
		void AddSubTree(Sheaf sheaf, string name, string path, TreeViewItem? parent)
		{
			if (mFilter != null && !mFilter.IsSubtreeValid(path))													// skip all that fail check 
				return;
			// Known paths are checked against permits and the kinds of machines present, and paths
			// not listed here pass on. .Deburr is never added.
			switch (path) {
				case ".Bend":
					if (!Permit.Bend || !MCIndex.AnyBend)
						return;
					break;
				case ".Cut":
				case ".QNest":
					if (!(Permit.Laser || Permit.Punch) || !MCIndex.AnyCut)
						return;
					break;
				case ".Cut.Laser":
					if (!Permit.Laser || !MCIndex.AnyCut)
						return;
					break;
				case ".Cut.Punch":
					if (!Permit.Punch || !MCIndex.AnyCut)
						return;
					break;
				case ".Report":
					if (!Permit.Report)
						return;
					break;
				case ".Fold":
					if (!Permit.Fold || !MCIndex.AnyFold)
						return;
					break;
				case ".Cut.Layout":
					if (!Permit.Layout || !MCIndex.AnyCut)
						return;
					break;
				case ".Dim":
					if (!Permit.CAD2D)
						return;
					break;
				case ".Deburr":
					return;
				case ".Dwg":
				case ".Cut.Outputs":
				case ".IO":
					// These three subtrees are hidden when Permit.BoostTZLaser is set.
					if (Permit.BoostTZLaser)
						return;
					break;
			}
			var	type							= sheaf.GetType();
			// The node path is kept in DisplayMemberPath, where OnSelectedItemChanged reads it
			// back.
			var tvi								= new TreeViewItem { Header = name, IsExpanded = true, Tag = sheaf, DisplayMemberPath = path };
			// Only the root call passes a null parent, so the root is the one node added straight
			// to the tree.
			if (parent == null)
				mTree.Items.Add(tvi);
			else
				parent.Items.Add(tvi);
			if (sheaf == mSheaf || !mShowLess) {																	// when showing less, only the root gets sub nodes
				var props	= type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
				foreach (var pi in props)
					if (typeof(Sheaf).IsAssignableFrom(pi.PropertyType))
						if (!pi.HasAttribute<SkipAttribute>()) {
							// The node header comes from pi.XL(), and the child path appends the
							// property name after a dot.
							AddSubTree(pi.Get<Sheaf>(sheaf), pi.XL(), path + '.' + pi.Name, tvi);
						}
			}
		}

		int GetDesiredCtlWidth(PropertyInfo pi)
		{
			// Width by property type name. Other arrays get 120, or 180 with the Ordered
			// attribute; properties marked Wide get 160; everything else gets 100. Boolean asks
			// only for the row height, since a checkbox needs no more.
			switch (pi.PropertyType.Name) {
				case "EShading":
					return 60;
				case "Boolean":
					return mcyRow;
				case "Margin2":
				case "Size2":
				case "FTolerance":
					return 140;
				case "Color32":
					return 60;
				case "String[]":
					return 120;
				default:
					if (pi.PropertyType.IsArray) {
						if (pi.HasAttribute<OrderedAttribute>())
							return 180;
						return 120;
					}
					if (pi.HasAttribute<WideAttribute>())
						return 160;
					return 100;
			}
		}

		void RefreshInheritanceIndicator(Sheaf sheaf, SH key)
		{
			// Only switches a marker to the local bullet, once the key is in the Site's
			// dictionary. Turning a bullet back into an arrow needs a page rebuild through
			// RefreshControls.
			if (mInheritanceIndicators.TryGetValue(key, out TextBlock? blk) && sheaf.Site.SHDict != null && sheaf.Site.SHDict.ContainsKey(key)) {
				blk.Text					= "•";																	// bullet == override on local case 
				blk.ToolTip					= 6419.XL();															// "This property overrides inherited value"
				blk.Foreground				= Brushes.Black;
			}
		}

		void RefreshTree()
		{
			// Rebuilds all nodes from the root with an empty path. The selection is lost, so
			// callers that need one set it afterwards, as ShowLess and Run do.
			mTree.Items.Clear();
			AddSubTree(mSheaf, mSheaf.GetType().XL(), "", null);
		}

		void MakeControl(Sheaf sheaf, PropertyInfo pi, SH key, bool enabled)
		{
			// Dispatches on the property type: enums go to the slider (EShading only) or a combo
			// box, and ordered enum arrays go to the reorderable list. Known type names get their
			// editor, and any other type shows only its bold label.
			var type						= pi.PropertyType;
			if (type.IsEnum) {
				if (type.Name == "EShading")
					MakeShadingSlider(sheaf, pi, key);
				else 
					MakeComboBox(sheaf, pi, key, enabled);
			} else if (type.IsArray && type.GetElementType()!.IsEnum && pi.HasAttribute<OrderedAttribute>()) {
				MakeOrderableListBox(sheaf, pi, key);
			} else
				switch (type.Name) {
					case "Boolean":
						MakeCheckBox(sheaf, pi, key, enabled);
						break;
					case "Double":
					case "Single":
					case "Int32":
					case "Int16":
						MakeSpinbox(sheaf, pi, key, enabled);
						break;
						case "String":
						MakeTextBox(sheaf, pi, key);
						break;
					case "FTolerance":
						MakeToleranceBox(sheaf, pi, key);
						break;
					case "Size2":
						MakeSizeBox(sheaf, pi, key, enabled);
						break;
					case "Margin2":
						MakeMarginBox(sheaf, pi, key, enabled);						// (Margin left, etc)
						break;
					case "Color32":
						MakeColorBox(sheaf, pi, key);
						break;
					case "DRange":
						MakeRangeBox(sheaf, pi, key);
						break;
					case "FinishRule[]":
						MakeFinishruleTable(sheaf, pi, key);
						break;
					case "LayerUse[]":
						MakeLaserUseTable(sheaf, pi, key);
						break;
					case "TextMarkRule[]":
						MakeMarkingRuleTable(sheaf, pi, key);
						break;
					case "Layer2[]":
						MakeLayersTable(sheaf, pi, key);
						break;
					default:
						AddToContent(sheaf, key, UI.MakeTextBlock(key.XL(), Theme.EFont.Bold));
						break;
				}
		}

		/// Maps the EShading values onto the slider positions 0 to 3
		/// (Edge, Skeleton, Curve, Face) and back.
		void MakeShadingSlider(Sheaf sheaf, PropertyInfo pi, SH key)
		{
			Slider sldr		= new () {
				Minimum		= 0, Maximum = 3, IsSnapToTickEnabled = true, TickFrequency = 1,
				Margin		= Geo.Thk(0, 0, 6, 0), Width = mCtlWidth,
				Value		= ToDouble(pi.Get<EShading>(sheaf))
			};
			// NeverInvisible raises the minimum to 1, so the Edge position at 0 cannot be chosen.
			if (pi.HasAttribute<NeverInvisibleAttribute>())
				sldr.Minimum = 1;
			// When the Site supports change notification, the EProp named "SH" plus the key is
			// fired once while the control is built, if such a value exists.
			if (sheaf.Site is INotifyPropChanged notifyable)
				if (Enum.TryParse("SH" + key, out EProp prop))
					notifyable.PFire(prop);
			// Every slider move writes the mapped shading value through SetValue.
			sldr.ValueChanged		+= (_, _) => SetValue(sheaf, key, pi, ToShading(sldr.Value));
			// Any value other than the first three maps to position 3.
			double ToDouble(EShading sh) => sh switch {
				EShading.Edge		=> 0,
				EShading.Skeleton	=> 1,
				EShading.Curve		=> 2,
				_					=> 3
			};
			var txtb		= new TextBlock() { Text = GetLabel(key), VerticalAlignment = VerticalAlignment.Center };
			var stack		= new StackPanel { Orientation = Orientation.Horizontal, Margin = Geo.Thk(0, 5, 0, 0) }.Add(sldr).Add(txtb);
			AddToContent(sheaf, key, stack);
		}

		/// <summary>
		/// The slider snaps to whole ticks, and any result of RoundN other than 0, 1 or 2 maps to
		/// Face.
		/// </summary>
		static EShading ToShading(double val) => val.RoundN() switch {
			0	=> EShading.Edge,
			1	=> EShading.Skeleton,
			2	=> EShading.Curve,
			_	=> EShading.Face
		};

		void MakeCheckBox(Sheaf sheaf, PropertyInfo pi, SH key, bool enabled)
		{
			// InvertUI shows the negation of the stored bool and writes the negation back, so a
			// stored true appears unchecked.
			bool	invert			= pi.HasAttribute<InvertUIAttribute>();
			var		nom				= pi.GetCustomAttribute<NomAttribute>();
			// A Nom attribute supplies the label in place of the filter's name or the key text.
			string	labelText		= nom == null ? GetLabel(key) : nom.StrID.XL();
			// The left margin places the row-sized box at the end of the control column: with
			// width 100 and row 16 the margin is 84.
			var		cb				= new FCheckBox(labelText, pi.Get<bool>(sheaf) ^ invert, mcyRow, sColGap) { Margin = Geo.Thk(mCtlWidth - mcyRow, 5, 0, 0), IsEnabled = enabled }
										.SetTooltip(pi.GetCustomAttribute<InfoAttribute>());
			if (pi.HasAttribute<InvertUIAttribute>()) {
				cb.IsCheckedChanged		+= (_, _) => SetValue(sheaf, key, pi, !cb.IsChecked!);
			} else {
				cb.IsCheckedChanged		+= (_, _) => SetValue(sheaf, key, pi, cb.IsChecked!);
			}
			AddToContent(sheaf, key, cb);
		}

		void MakeColorBox(Sheaf sheaf, PropertyInfo pi, SH key)
		{
			var			stack			= new StackPanel() { Orientation = Orientation.Horizontal, Margin = Geo.Thk(0, 5, 0, 0) };
			Color32		col				= pi.Get<Color32>(sheaf);

			var btn			= new Border() {
				Width		= mCtlWidth, Height = mcyRow, Margin = Geo.Thk(0, 0, 6, 0), CornerRadius = new (mcyRow / 2),
				Background = col.ToBrush(), BorderThickness = Geo.Thk(1), BorderBrush = FBrush.CtrlBorder
			};
			// Reads the current value on each click, so the chooser starts from the latest color.
			// Only a different color is written and painted.
			btn.MouseDown	+= (_, _) => {
				var col		= pi.Get<Color32>(sheaf);
				var col2	= UI.ChooseColor(BA.MainWin, col);
				if (col2 != col) {
					SetValue(sheaf, key, pi, col2);
					btn.Background = col2.ToBrush();
				}
			};
			var txtb		= new TextBlock() { Text = GetLabel(key), VerticalAlignment = VerticalAlignment.Center };
			stack.Add(btn);
			stack.Add(txtb);
			AddToContent(sheaf, key, stack);
		}

		/// The values come from the filter if it supplies any (e.g. the deburr directions
		/// a cutter allows), otherwise from the enum type.
		void MakeComboBox(Sheaf sheaf, PropertyInfo pi, SH key, bool enabled)
		{
			var		stack					= new StackPanel() { Orientation = Orientation.Horizontal, Margin = Geo.Thk(0, 5, 0, 0) };
			var		evals					= new List<object>();

			// Values whose enum field has the permit-specific skip attribute are left out while
			// that permit flag is on.
			foreach (object val in mFilter?.GetValues(key) ?? [.. Enum.GetValues(pi.PropertyType).OfType<object>()]) {
				if (!val.GetType().GetField(val.ToString() ?? string.Empty).HasAttribute<SkipTrumpfAttribute>() || !Permit.Trumpf)
					if (val.ToString() != "ClampClamp")																// EndPaper.ClampClamp is not supported as a deburr type
						evals.Add(val);
			}
			var		options		= new List<ComboBoxItem>();
			for (int i = 0; i < evals.Count; i++) {
				var eVal		= (Enum)evals[i];
				options.Add(new ComboBoxItem { Content = eVal.XL(), ToolTip = eVal.TT() });
			}

			var		comboBox	= new ComboBox() { Width = mCtlWidth, ItemsSource = options, Margin = Geo.Thk(0, 0, 6, 0), IsEnabled = enabled }.SetTooltip(pi.GetCustomAttribute<InfoAttribute>());
			// Matches by integer value, not by position, because the filter may supply a subset.
			// If the stored value is not in the list, no item is selected.
			int		value		= (int)Convert.ChangeType(pi.GetValue(sheaf), typeof(int))!;
			for (int i = 0; i < evals.Count; i++) {
				int iVal		= (int)Convert.ChangeType(evals[i], typeof(int))!;
				if (iVal == value) {
					comboBox.SelectedIndex = i;
					break;
				}
			}
			// Attached after the initial selection, so that showing the page writes no value.
			comboBox.SelectionChanged += (s, e) => SetValue(sheaf, key, pi, evals[comboBox.SelectedIndex]);
			var txtb				= new TextBlock() { Text = GetLabel(key), VerticalAlignment = VerticalAlignment.Center };
			if (!enabled)
				comboBox.Foreground = txtb.Foreground = FBrush.GrayText;
			AddToContent(sheaf, key, stack.Add(comboBox).Add(txtb));
		}

		/// A list of checkable enum values that can be reordered. The checked values,
		/// in list order, are written back to the array property.
		void MakeOrderableListBox(Sheaf sheaf, PropertyInfo pi, SH key)
		{
			var stack					= new StackPanel() { Orientation = Orientation.Horizontal, Margin = Geo.Thk(0, 5, 0, 0) };
			var frame					= new Border() { Padding = Geo.Thk(4), BorderThickness = Geo.Thk(1), BorderBrush = FBrush.CtrlBorder, Margin = Geo.Thk(0, 0, 6, 0), Background = FBrush.NearWhite, Width = mCtlWidth };
			var panel					= new DockPanel();
			frame.Child					= panel;
			var listBox					= new ListBox() { Margin = Geo.Thk(0, 0, 4, 0), SelectionMode = SelectionMode.Single, MaxHeight = 90, Width = 150 };
			void OnModified(object a, RoutedEventArgs b) => GenerateOrderArray();
			Type eType					= pi.PropertyType.GetElementType()!;
			var declared				= Enum.GetValues(eType!).Cast<Enum>().ToArray();
			var created					= (pi.GetValue(sheaf) as Array)!.Cast<Enum>().ToArray();

			// Stored values come first in their stored order, followed by the other declared
			// values unchecked; fields with the Skip attribute are left out. Stored [B, A] with
			// declared [A, B, C] lists B, A, C, with C unchecked.
			foreach (var val in created.Concat(declared.Except(created))) {
				var field				= eType.GetField(val.ToString(), BindingFlags.Public | BindingFlags.Static);
				if (field == null || !field.HasAttribute<SkipAttribute>()) {
					// The Tag holds the enum value that GenerateOrderArray writes back.
					CheckBox box		= new CheckBox() { Tag = val, Content = val.XL(), IsChecked = created.Contains(val) };
					// Checking or unchecking any box rewrites the whole array.
					box.Checked			+= OnModified;
					box.Unchecked		+= OnModified;
					box.ToolTip			= val.TT();
					var item			= new ListBoxItem {Content = box, Padding = Geo.Thk(0), Margin = Geo.Thk(0) };
					// A click at an x position at least the item height, right of the checkbox,
					// selects the row for moving and does not toggle it.
					item.PreviewMouseDown += (sender, e)	=>	{
						var item				= (ListBoxItem)sender;
						if (e.GetPosition(item).X >= item.ActualHeight) {													// If You Click Empty Space To the Right of CheckBox
							var index			= listBox.Items.IndexOf(item);
							listBox.SelectedIndex = index;
							e.Handled			= true;
						}

					};
					listBox.Items.Add(item);
				}
			}
			var downBtn					= new Button() { Content = "▼", BorderBrush = FBrush.CtrlBorder, BorderThickness = Geo.Thk(1), Background = FBrush.CtrlBgrd, Margin = Geo.Thk(0, 4, 0, 0), FontSize = 10 };
			var upBtn					= new Button() { Content = "▲", BorderBrush = FBrush.CtrlBorder, BorderThickness = Geo.Thk(1), Background = FBrush.CtrlBgrd, FontSize = 10 };
			var buttons					= new StackPanel() { Orientation = Orientation.Vertical }.Add(upBtn).Add(downBtn);
			panel.Add(listBox, Dock.Left).Add(buttons);
			downBtn.Click				+= (_, _) => MoveSelectedItem(false);
			upBtn.Click					+= (_, _) => MoveSelectedItem(true);
			var txtb					= new TextBlock() { Text = GetLabel(key), VerticalAlignment = VerticalAlignment.Top };
			// Moves the selected row one place and writes the new order. With B, A, C and A
			// selected, moving up gives A, B, C.
			void MoveSelectedItem(bool iUp) {
				var index				= listBox.SelectedIndex;
				if (index == -1)
					return;
				if (iUp && listBox.SelectedIndex == 0)																				// cannot move the item any further up
					return;
				if (!iUp && index == listBox.Items.Count - 1)																		// cannot move it any further down
					return;
				var item				= listBox.SelectedItem;
				listBox.Items.RemoveAt(index);
				listBox.Items.Insert(index + (iUp ? -1 : 1), item);
				listBox.Items.Refresh();
				listBox.SelectedItem	= item;
				listBox.ScrollIntoView(item);
				GenerateOrderArray();
			}
			// Builds a new array of the element type from the checked rows in list order. With
			// nothing checked, an empty array is written.
			void GenerateOrderArray() {
				var boxes				= listBox.Items.Cast<ListBoxItem>().Select(i => (CheckBox)i.Content).Where(x => x.IsChecked == true).ToArray();
				var count				= boxes.Length;
				var arr					= System.Array.CreateInstance(pi.PropertyType.GetElementType()!, count);
				for (int i = 0; i < count; i++) {
					arr.SetValue(boxes[i].Tag, i);
				}
				SetValue(sheaf, key,pi, arr);
			}
			AddToContent(sheaf, key, stack.Add(frame).Add(txtb));
		}

		void MakeGroupHeader(PropertyInfo pi)
		{
			// Adds a header only when the property's group id differs from the last one shown, so
			// properties without the attribute stay under the current group. The first header on a
			// page gets a 6-pixel top margin instead of 12.
			var attr						= pi.GetCustomAttribute<GroupNomAttribute>();
			if (attr == null || attr.StrID == mGroupStrID)
				return;
			bool isFirst					= mContent.Children.Count == 0;
			var txtb						= new TextBlock() { Text = (mGroupStrID = attr.StrID).XL(), Margin = Geo.Thk(6, 1, 6, 1), Foreground = FBrush.GroupDivText };
			double cyText					= txtb.Measure().Height;
			var header						= new Border() { Child = txtb, Background = FBrush.GroupDivBgrd, Height = cyText + 3, Margin = Geo.Thk(0, isFirst ? 6 : 12, 12, 0) };
			mContent.Children.Add(header);
		}

		void MakeMarginBox(Sheaf sheaf, PropertyInfo pi, SH key, bool enabled)
		{
			var				stack			= new StackPanel() { Orientation = Orientation.Horizontal, Margin = Geo.Thk(0, 6, 0, 2) };
			// Range attributes are taken in the order left, bottom, right, top. Missing entries
			// repeat the last one, and with none every side is unbounded with step 1. Two ranges
			// [a, b] give left a, bottom b, right b and top b.
			var				ranges			= pi.GetCustomAttributes<RangeAttribute>().ToList();
			while (ranges.Count < 4)
				ranges.Add(ranges.Count > 0 ? ranges.Last() : new RangeAttribute(double.MinValue, double.MaxValue, 1));
			Margin2			mg				= pi.Get<Margin2>(sheaf);
			// The grid forms a cross: top spans both columns above, left and right share the
			// middle row, and bottom spans below.
			var				grid			= new Grid() { Margin = Geo.Thk(0, 0, 6, 0) }.AddCells(2, 3);
			var				sem				= pi.GetCustomAttribute<SemanticsAttribute>();
			double			scale			= UI.GetScale(sem);

			var spin1		= new FSpinBox(mg.Top, ranges[3].Min, ranges[3].Max, ranges[3].Step, scale, false, -1, EGTag.None, false) { Width = mHalfCtlWidth, Margin = Geo.Thk(0, 0, 0, 2), HorizontalAlignment = HorizontalAlignment.Center };
			Grid.SetColumnSpan(spin1, 2);
			grid.Add(spin1, 0, 0);
			spin1.ValueChanged	+= (_, _) => {
				// Each handler reads the current value again and changes one side, so edits made
				// to the other sides are kept.
				Margin2 m	= pi.Get<Margin2>(sheaf);
				m.Top		= (float)spin1.Value;
				SetValue(sheaf, key, pi, m);
			};

			var spin2		= new FSpinBox(mg.Left, ranges[0].Min, ranges[0].Max, ranges[0].Step, scale, false, -1, EGTag.None, false) { Width = mHalfCtlWidth, Margin = Geo.Thk(0, 0, 3, 0) };
			grid.Add(spin2, 1, 0);
			spin2.ValueChanged	+= (_, _) => {
				Margin2 m	= pi.Get<Margin2>(sheaf);
				m.Left		= (float)spin2.Value;
				SetValue(sheaf, key, pi, m);
			};

			var spin3		= new FSpinBox(mg.Right, ranges[2].Min, ranges[2].Max, ranges[2].Step, scale, false, -1, EGTag.None, false) { Width = mHalfCtlWidth };
			grid.Add(spin3, 1, 1);
			spin3.ValueChanged	+= (_, _) => {
				Margin2 m	= pi.Get<Margin2>(sheaf);
				m.Right		= (float)spin3.Value;
				SetValue(sheaf, key, pi, m);
			};

			var spin4		= new FSpinBox(mg.Bottom, ranges[1].Min, ranges[1].Max, ranges[1].Step, scale, false, -1, EGTag.None, false) { Width = mHalfCtlWidth, Margin = Geo.Thk(0, 2, 0, 0), HorizontalAlignment = HorizontalAlignment.Center };
			Grid.SetColumnSpan(spin4, 2);
			grid.Add(spin4, 2, 0);
			spin4.ValueChanged	+= (_, _) => {
				Margin2 m	= pi.Get<Margin2>(sheaf);
				m.Bottom	= (float)spin4.Value;
				SetValue(sheaf, key, pi, m);
			};
			spin1.IsEnabled	= spin2.IsEnabled = spin3.IsEnabled = spin4.IsEnabled = enabled;

			var txtb		= new TextBlock() { Text = GetLabel(key), VerticalAlignment = VerticalAlignment.Center };
			AddToContent(sheaf, key, stack.Add(grid).Add(txtb).Add(MakeUnitLabel(sem)));
		}

		void MakeFinishruleTable(Sheaf sheaf, PropertyInfo pi, SH key)
		{
			// The table edits its own list. On each change the rules are written as a new array,
			// but only when FX.Equal finds them different from the stored value.
			FinishRulesTable table = new(((FinishRule[])pi.GetValue(sheaf)!).ToList());
			table.Modified += () => {
				var array = table.Rules.ToArray();
				if (!FX.Equal(pi.GetValue(sheaf), array))
					SetValue(sheaf, key, pi, array);
			};

			DockPanel dpTop = new() { Margin = Geo.Thk(0, 5, 12, 0) };
			DockPanel dpButtons = new() { Margin = Geo.Thk(3, 0, 0, 24), VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Right };
			dpTop.Add(dpButtons, Dock.Right);
			// Up and down buttons sit at the right edge; add and delete buttons sit below the
			// table next to the hint text.
			dpButtons.Add(MakeImgButton("circle-up", 16, table.MoveUp, 6182, VerticalAlignment.Top), Dock.Top);
			dpButtons.Add(MakeImgButton("circle-down", 16, table.MoveDown, 6183, VerticalAlignment.Bottom), Dock.Bottom);
			StackPanel buttons = new() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Orientation = Orientation.Horizontal };
			buttons.Children.Add(MakeImgButton("circle-plus", 24, table.AddNewRule, 6184));
			buttons.Children.Add(MakeImgButton("circle-minus", 24, table.DeleteRule, 6185));
			DockPanel dpBottom = new();
			dpTop.Add(dpBottom, Dock.Bottom);
			dpBottom.Add(buttons, Dock.Right);
			dpBottom.Add(new TextBlock() { Text = 6181.XL(), TextWrapping = TextWrapping.Wrap, Foreground = FBrush.GrayText, FontSize = Theme.SmallFontSize, VerticalAlignment = VerticalAlignment.Center }, Dock.Left);

			Border border = new() { BorderBrush = FBrush.CtrlBorder, Background = FBrush.NearWhite, BorderThickness = Geo.Thk(1), VerticalAlignment = VerticalAlignment.Top, Child = table };
			dpTop.Children.Add(border);
			AddToContent(sheaf, key, dpTop);
		}

		private static Button MakeImgButton(string icon, short size, Action onclick, int tooltip, VerticalAlignment? align = null)
		{
			Image img = UI.GetUIIcon(icon, size, UI.EIconStyle.Normal).ToImage();
			Button button = new() { BorderThickness = Geo.Thk(0), Content = img };
			button.Click += (_, _) => onclick();
			button.SetTooltip(tooltip);
			// The vertical alignment is set only when one is given.
			if (align != null)
				button.Set((VerticalAlignment)align);
			return button;
		}

		void MakeLaserUseTable(Sheaf sheaf, PropertyInfo pi, SH key)
		{
			// Written back the same way as the finish rules; the add and delete buttons stack at
			// the top right.
			LayerUseTable table = new(((LayerUse[])pi.GetValue(sheaf)!).ToList());
			table.Modified += () => {
				var array = table.Use.ToArray();
				if (!FX.Equal(pi.GetValue(sheaf), array))
					SetValue(sheaf, key, pi, array);
			};
			DockPanel dpTop = new() { Margin = Geo.Thk(0, 5, 12, 0) };
			DockPanel dpButtons = new() { Margin = Geo.Thk(3, 0, 0, 24), VerticalAlignment = VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Right };
			dpTop.Add(dpButtons, Dock.Right);
			dpButtons.Add(MakeImgButton("circle-plus", 24, table.AddNewUse, 6317, VerticalAlignment.Top), Dock.Top);
			dpButtons.Add(MakeImgButton("circle-minus", 24, table.DeleteUse, 6318, VerticalAlignment.Top), Dock.Top);
			DockPanel dpBottom = dpTop;
			Border border = new() { Child = table, Background = FBrush.NearWhite, BorderBrush = FBrush.CtrlBorder, BorderThickness = Geo.Thk(1), VerticalAlignment = VerticalAlignment.Top };
			dpBottom.Add(border, Dock.Top);
			dpTop.Add(new Border());
			AddToContent(sheaf, key, dpTop);
		}

		void MakeMarkingRuleTable(Sheaf sheaf, PropertyInfo pi, SH key)
		{
			List<TextMarkRule> raw = ((TextMarkRule[])pi.GetValue(sheaf)!).Select(a => a.Clone()).ToList();	// Clone to escape live updating for undo
			MarkingRulesTable table = new(raw);
			table.Modified += () => {
				// Clones again on write, so the stored array does not share rule objects with the
				// table that is still being edited.
				var array = table.Rules.Select(a => a.Clone()).ToArray();
				if (!FX.Equal(pi.GetValue(sheaf), array))
					SetValue(sheaf, key, pi, array);
			};
			DockPanel dpTop = new() { Margin = Geo.Thk(0, 5, 12, 0) };
			DockPanel dpBottom = new();
			StackPanel buttons = new() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Orientation = Orientation.Horizontal };
			buttons.Children.Add(MakeImgButton("circle-plus", 24, table.AddNewRule, 6184));
			buttons.Children.Add(MakeImgButton("circle-minus", 24, table.DeleteRule, 6185));
			dpTop.Add(dpBottom, Dock.Bottom);
			dpBottom.Add(buttons, Dock.Right);
			Border border = new() { BorderBrush = FBrush.CtrlBorder, Background = FBrush.NearWhite, BorderThickness = Geo.Thk(1), VerticalAlignment = VerticalAlignment.Top, Child = table };
			dpTop.Children.Add(border);
			AddToContent(sheaf, key, dpTop);
		}

		void MakeLayersTable(Sheaf sheaf, PropertyInfo pi, SH key)
		{
			List<Layer2> raw = ((Layer2[])pi.GetValue(sheaf)!).Select(BA.Clone<Layer2>).ToList();					// Clone to escape live updating for undo
			LayersTable table = new(raw);
			// Writes on every change without comparing with the stored value.
			table.Modified += () => SetValue(sheaf, key, pi, table.Layers.ToArray());

			DockPanel dpTop = new() { Margin = Geo.Thk(0, 5, 12, 0) };
			DockPanel dpBottom = new();
			StackPanel buttons = new() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Orientation = Orientation.Horizontal };
			buttons.Children.Add(MakeImgButton("circle-plus", 24, table.AddNewLayer, 6431));
			buttons.Children.Add(MakeImgButton("circle-minus", 24, table.DeleteLayer, 6432));
			dpTop.Add(dpBottom, Dock.Bottom);
			dpBottom.Add(buttons, Dock.Right);
			Border border = new() { BorderBrush = FBrush.CtrlBorder, Background = FBrush.NearWhite, BorderThickness = Geo.Thk(1), VerticalAlignment = VerticalAlignment.Top, Child = table };
			dpTop.Children.Add(border);
			AddToContent(sheaf, key, dpTop);
		}

		/// <summary>
		/// The filter's name wins, and a null name falls back to key.XL().
		/// </summary>
		string GetLabel(SH key) => mFilter?.GetName(key) ?? key.XL();

		/// <summary>
		/// Shared write path for every editor. It marks the dialog modified, sets the property,
		/// notifies a listening filter, records the key and refreshes its marker after the write,
		/// so the marker sees the state the setter left behind.
		/// </summary>
		void SetValue(Sheaf sheaf, SH sh, PropertyInfo pi, object value)
		{
			Modified	= true;
			pi.SetValue(sheaf, value);
			(mFilter as ISheafEditListener)?.OnSheafModified(sh);													// usually convey value change (sh) to ISheafEditListener
			ChangeSet.Add(sh);
			RefreshInheritanceIndicator(sheaf, sh);
		}

		void HandleSpAction(ESpActions act, UIElement ctl)
		{
			switch (act) {
				case ESpActions.Profiles:
					ShowProfilesMenu(ctl);
					break;
				case ESpActions.Restore:
					// Restore and the app default restore clear the Site's dictionary after a Yes
					// answer. The machine restore replaces it with a copy of FactoryDefaults, so
					// later edits do not change the defaults. All three mark the dialog modified
					// and rebuild the page.
					if (MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultNo, 6436.XL(), 6437.XL(), this) == MsgBox.EResult.Yes) {
						mSheaf.Site.SHDict?.Clear();
						Modified = true;
						RefreshControls();
					}
					break;
				case ESpActions.RestoreMachineDefaults:
					if (mSheaf.Site is Machine mc && MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultNo, 6429.XL(), 6356.XL(), this) == MsgBox.EResult.Yes) {
						mSheaf.Site.SHDict = new Dictionary<SH, object>(mc.FactoryDefaults);
						Modified = true;
						RefreshControls();
					}
					break;
				case ESpActions.RestoreAppDefaults:
					// Offered only when the edited sheaf is FluxSettings.
					if (mSheaf is FluxSettings && MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultNo, 6355.XL(), 6357.XL(), this) == MsgBox.EResult.Yes) {
						mSheaf.Site.SHDict?.Clear();
						Modified = true;
						RefreshControls();
					}
					break;
			}
		}

		/// <summary>
		/// Builds the menu again on each click: save first, then load and delete submenus listing
		/// the .curl files in the profile folder (only when there is at least one), then reset.
		/// </summary>
		void ShowProfilesMenu(UIElement ctl)
		{
			string dir			= FX.DataDir + "/System/Profiles";
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			var menu			= new ContextMenu() { PlacementTarget = ctl, Placement = PlacementMode.Bottom };

			var save			= new MenuItem() { Header = 6353.XL() };
			save.Click			+= (_, e) => {
				// The start folder is passed with backslashes, and only .curl files are offered.
				var dlg			= new FileDialog(FileDialog.Mode.Save) { StartDirectory = dir.Replace('/', '\\'), Filters = ["Flux Settings File|*.curl"] };
				if (dlg.Run(this)) {
					// File.CreateText creates or overwrites the chosen file before the sheaf is
					// saved into it.
					using (var writer = File.CreateText(dlg.FileName))
						mSheaf.Save(writer, true);
				}
				e.Handled		= true;
			};
			menu.Items.Add(save);

			var load			= new MenuItem() { Header = 6354.XL() };
			var delete			= new MenuItem() { Header = EGTag.Delete };
			foreach (string file in Directory.GetFiles(dir, "*.curl", SearchOption.TopDirectoryOnly)) {
				var item		= new MenuItem() { Header = Path.GetFileNameWithoutExtension(file), Tag = file };
				item.Click		+= (s, _) => {
					// Loads into a new dictionary and replaces the Site's dictionary only if
					// anything was read, so an empty file leaves the settings unchanged.
					if (s is MenuItem mi && mi.Tag is string path) {
						using var stream	= File.OpenRead(path);
						var dict			= new Dictionary<SH, object>();
						Sheaf.Load(stream, dict);
						if (dict.Count > 0) {
							mSheaf.Site.SHDict = dict;
							Modified = true;
							RefreshControls();
						}
					}
				};
				load.Items.Add(item);
				// Each file needs a second item for the delete submenu, because one WPF element
				// can have only one parent.
				item			= new MenuItem() { Header = Path.GetFileNameWithoutExtension(file), Tag = file };
				item.Click		+= DeleteProfile;
				delete.Items.Add(item);
			}
			// Deletes the file; its entry disappears the next time the menu is built.
			void DeleteProfile(object sender, RoutedEventArgs e) {
				if (sender is MenuItem mi && mi.Tag is string path)
					File.Delete(path);
				e.Handled		= true;
			}
			if (load.Items.Count > 0) {
				menu.Items.Add(load);
				menu.Items.Add(delete);
			}

			var reset			= new MenuItem() { Header = 6358.XL() };
			reset.Click			+= (_, e) => {
				// Clears the Site's dictionary without asking, then marks the dialog modified and
				// rebuilds the page.
				mSheaf.Site.SHDict?.Clear();
				Modified = true;
				RefreshControls();
				e.Handled		= true;
			};
			menu.Items.Add(reset);
			menu.IsOpen			= true;
		}

		void MakeSpinbox(Sheaf sheaf, PropertyInfo pi, SH key, bool enabled)
		{
			var				stack			= new StackPanel() { Orientation = Orientation.Horizontal, Margin = Geo.Thk(0, 5, 0, 0) };
			double			value			= BA.Convert<double>(pi.GetValue(sheaf)!);
			// Limits come from the Range attribute, or are unbounded with step 1 without one. The
			// filter may then change min and max by reference.
			var				range			= pi.GetCustomAttribute<RangeAttribute>();
			double			min				= double.MinValue, max = double.MaxValue, step = 1;
			if (range != null) {
				min			= range.Min;
				max			= range.Max;
				step		= range.Step;
			}
			mFilter?.GetRange(key, ref min, ref max);
			int				decimals		= -1;
			var				dec				= pi.GetCustomAttribute<DecimalAttribute>();
			if (dec != null)
				decimals	= dec.Decimals;
			var sem			= pi.GetCustomAttribute<SemanticsAttribute>();											// Added this so it could be used in both the spin box, and its tooltip if needed.
			double scale	= UI.GetScale(sem);

			var sb			= new FSpinBox(value, min, max, step, scale, false, decimals, EGTag.None, false) { Width = mCtlWidth, Margin = Geo.Thk(0, 0, 6, 0), IsEnabled = enabled };
			// The spin value is converted back to the property type before writing, so an Int32
			// property receives an int.
			sb.ValueChanged	+= (s, e) => SetValue(sheaf, key, pi, Converter.Convert(sb.Value, pi.PropertyType)!);

			var info		= pi.GetCustomAttribute<InfoAttribute>();
			if (info != null )
				stack.SetTooltip(info);
			else if (range != null) {
				// The tooltip shows the limits times the scale. With min 0, max 0.5, scale 1000
				// and no Decimal attribute, it reads 0 ► 500 using two decimals.
				if (decimals < 0)
					decimals = 2;
				stack.ToolTip = $"{Math.Round(min * scale, decimals)}  ►  {Math.Round(max * scale, decimals)}";		// factored in the scale so that it will display the correct min max in the tooltip
			}
			var txtb		= new TextBlock() { Text = GetLabel(key), VerticalAlignment = VerticalAlignment.Center };
			if (!enabled)
				txtb.Foreground = FBrush.GrayText;
			AddToContent(sheaf, key, stack.Add(sb).Add(txtb).Add(MakeUnitLabel(sem)));
		}

		FrameworkElement? MakeUnitLabel(SemanticsAttribute? attr)
		{
			// Returns null when the property has no Semantics attribute.
			if (attr == null)
				return null;
			return new TextBlock {
				Text = UI.GetUnitLegend(attr), Foreground = FBrush.GrayText,
				VerticalAlignment = VerticalAlignment.Center, Margin = Geo.Thk(8, 0, 0, 0)
			};
		}

		void MakeSizeBox(Sheaf sheaf, PropertyInfo pi, SH key, bool enabled)
		{
			Size2			sz				= pi.Get<Size2>(sheaf);
			var				ranges			= pi.GetCustomAttributes<RangeAttribute>().ToArray();
			var				sem				= pi.GetCustomAttribute<SemanticsAttribute>();
			double			scale			= UI.GetScale(sem);
			double			min				= double.MinValue, max = double.MaxValue, step = 1d;
			// X uses the first Range attribute and Y the second, or the first again when there is
			// only one. With none, both are unbounded with step 1 and get no tooltip.
			if (ranges.Length != 0) {
				min			= ranges[0].Min;
				max			= ranges[0].Max;
				step		= ranges[0].Step;
			}

			var spin1		= new FSpinBox(sz.X, min, max, step, scale, false, -1, EGTag.None, false) { Width = mHalfCtlWidth, Margin = Geo.Thk(0, 0, 3, 0) };
			spin1.ValueChanged	+= (s, e) => {
				// Reads the current value again so that an edit of Y made meanwhile is kept.
				Size2 sz	= pi.Get<Size2>(sheaf);
				sz.X		= (float)spin1.Value;
				SetValue(sheaf, key, pi, sz);
			};
			if (ranges.Length != 0)
				spin1.ToolTip	= $"{Math.Round(min * scale, UI.UnitPrecision)}  ►  {Math.Round(max * scale, UI.UnitPrecision)}";
			if (ranges.Length > 1) {
				min			= ranges[1].Min;
				max			= ranges[1].Max;
				step		= ranges[1].Step;
			}

			var spin2		= new FSpinBox(sz.Y, min, max, step, scale, false, -1, EGTag.None, false) { Width = mHalfCtlWidth, Margin = Geo.Thk(0, 0, 6, 0) };
			spin2.ValueChanged	+= (s, e) => {
				Size2 sz	= pi.Get<Size2>(sheaf);
				sz.Y		= (float)spin2.Value;
				SetValue(sheaf, key, pi, sz);
			};
			if (ranges.Length != 0)
				spin2.ToolTip	= $"{Math.Round(min * scale, UI.UnitPrecision)}  ►  {Math.Round(max * scale, UI.UnitPrecision)}";
			spin1.IsEnabled	= spin2.IsEnabled = enabled;

			var txtb		= new TextBlock() { Text = GetLabel(key), VerticalAlignment = VerticalAlignment.Center };
			var stack		= new StackPanel() { Orientation = Orientation.Horizontal, Margin = Geo.Thk(0, 5, 0, 0) };
			AddToContent(sheaf, key, stack.Add(spin1).Add(spin2).Add(txtb).Add(MakeUnitLabel(sem)));
		}

		void MakeRangeBox(Sheaf sheaf, PropertyInfo pi, SH key)
		{
			DRange			range			= pi.Get<DRange>(sheaf);
			var				ranges			= pi.GetCustomAttributes<RangeAttribute>().ToArray();
			var				sem				= pi.GetCustomAttribute<SemanticsAttribute>();
			double			scale			= UI.GetScale(sem);
			double			min				= double.MinValue, max = double.MaxValue, step = 1;
			// The min box uses the first Range attribute and the max box the second, or the first
			// again; with none both are unbounded with step 1.
			if (ranges.Length != 0) {
				min			= ranges[0].Min;
				max			= ranges[0].Max;
				step		= ranges[0].Step;
			}

			var spin1		= new FSpinBox(range.Min, min, max, step, scale, false, -1, EGTag.None, false) { Width = mHalfCtlWidth, Margin = Geo.Thk(0, 0, 6, 0) };
			spin1.ValueChanged	+= (s, e) => {
				// Each box reads the current range again and changes only its own end.
				DRange range= pi.Get<DRange>(sheaf);
				range.Min	= (float)spin1.Value;
				SetValue(sheaf, key, pi, range);
			};

			if (ranges.Length > 1) {
				min			= ranges[1].Min;
				max			= ranges[1].Max;
				step		= ranges[1].Step;
			}
			var spin2 = new FSpinBox(range.Max, min, max, step, scale, false, -1, EGTag.None, false) { Width = mHalfCtlWidth, Margin = Geo.Thk(0, 0, 6, 0) };
			spin2.ValueChanged	+= (s, e) => {
				DRange range= pi.Get<DRange>(sheaf);
				range.Max	= (float)spin2.Value;
				SetValue(sheaf, key, pi, range);
			};

			var txtb = new TextBlock() { Text = GetLabel(key), VerticalAlignment = VerticalAlignment.Center };
			var stack = new StackPanel() { Orientation = Orientation.Horizontal, Margin = Geo.Thk(0, 5, 0, 0) };
			AddToContent(sheaf, key, stack.Add(spin1).Add(spin2).Add(txtb).Add(MakeUnitLabel(sem)));
		}

		void MakeToleranceBox(Sheaf sheaf, PropertyInfo pi, SH key)
		{
			var				stack			= new StackPanel() { Orientation = Orientation.Horizontal, Margin = Geo.Thk(0, 5, 0, 0) };
			FTolerance		val				= pi.Get<FTolerance>(sheaf);
			var				range			= pi.GetCustomAttribute<RangeAttribute>();
			double			min				= double.MinValue, max = double.MaxValue, step = 1;
			if (range != null) {
				min			= range.Min;
				max			= range.Max;
				step		= range.Step;
			}
			var				sem				= pi.GetCustomAttribute<SemanticsAttribute>();
			double			scale			= UI.GetScale(sem);

			// The negative part is capped at 0 from above and the positive part at 0 from below,
			// and the Range attribute gives only the outer limits and the step: with range -1 to 1
			// the boxes allow -1 to 0 and 0 to 1.
			var neg			= new FSpinBox(val.Neg, min, 0, step, scale, false, -1, EGTag.None, false) { Width = mHalfCtlWidth, Margin = Geo.Thk(0, 0, 3, 0) };
			neg.ValueChanged += (s, e) => {
				FTolerance val	= pi.Get<FTolerance>(sheaf);
				val.Neg			= (float)neg.Value;
				SetValue(sheaf, key, pi, val);
			};

			var pos			= new FSpinBox(val.Pos, 0, max, step, scale, false, -1, EGTag.None, false) { Width = mHalfCtlWidth, Margin = Geo.Thk(0, 0, 6, 0) };
			pos.ValueChanged += (s, e) => {
				FTolerance val	= pi.Get<FTolerance>(sheaf);
				val.Pos			= (float)pos.Value;
				SetValue(sheaf, key, pi, val);
			};

			var txtb		= new TextBlock() { Text = GetLabel(key), VerticalAlignment = VerticalAlignment.Center };
			AddToContent(sheaf, key, stack.Add(neg).Add(pos).Add(txtb).Add(MakeUnitLabel(sem)));
		}

		void MakeTextBox(Sheaf sheaf, PropertyInfo pi, SH key)
		{
			var				stack			= new StackPanel() { Margin = Geo.Thk(0, 5, 0, 0) };
			object?			val				= pi.GetValue(sheaf);
			string			str				= "";
			if (val != null)																					// make it the empty string, rather than "null"
				str			= val.ToString()!;
			var				edit			= new TextBox() { Text = str, Margin = Geo.Thk(0, 0, 6, 0), BorderThickness = Geo.Thk(1), BorderBrush = FBrush.CtrlBorder, Background = FBrush.CtrlBgrd }.SetTooltip(pi.GetCustomAttribute<InfoAttribute>());
			// Every keystroke writes the text through SetValue.
			edit.TextChanged += (s, e) => SetValue(sheaf, key, pi, edit.Text);
			var				txtb			= new TextBlock() { Text = GetLabel(key), VerticalAlignment = VerticalAlignment.Center };
			// MultiLine puts the label above a wrapping box three text lines high. Otherwise the
			// box gets the page control width with the label to its right.
			if (pi.HasAttribute<MultiLineAttribute>()) {
				stack.Orientation	= Orientation.Vertical;
				edit.TextWrapping = TextWrapping.Wrap;
				edit.HorizontalAlignment = HorizontalAlignment.Stretch;
				edit.AcceptsReturn	= true;																		// ENTER ADDS MORE LINES
				edit.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
				// Three lines of text plus padding: a 16-pixel line gives (16 + 3) * 3 = 57.
				edit.Height			= (txtb.Measure().Height + 3) * 3;
				stack.Add(txtb).Add(edit);
			} else {
				edit.Width			= mCtlWidth;
				stack.Orientation	= Orientation.Horizontal;
				stack.Add(edit).Add(txtb);
			}
			AddToContent(sheaf, key, stack);
		}

	}																												// class SheafEdit

}																													// namespace Flux
