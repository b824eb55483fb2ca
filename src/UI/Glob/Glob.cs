/*
 * Base class for panel globs, plus the static machinery that picks them for a selection. Select
 * turns an object or list into one glob: GetFor uses reflection to find the non-abstract Glob
 * types in this assembly that have a constructor or static Make for the object's type. Several
 * results are joined in a ConcatGlob, or in a GangedGlob for a multi-selection. Assigning Current
 * detaches the old glob, attaches the new one and raises CurrentGlobChanged. Subclasses build
 * elements in GetUI with helpers that append to TempSet, so TempSet must be assigned first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Flux
  {
  [Used]
  public abstract class Glob
    {
    /// <summary>
    /// The edited object; its INotifyPropChanged events are watched between attach and detach.
    /// </summary>
    public object Obj;
    public VModel VM;
    public bool GangSecond;

    protected Glob(object obj)
      {
      Obj = obj;
      }

    /// <summary>
    /// Returns the globs for obj sorted by Rank, and an empty list for null. A VModel also adds the
    /// globs of its wrapped Obj, found recursively, so a view model and its model share one list.
    /// </summary>
    public static List<Glob> GetFor(object obj)
      {
      var list = new List<Glob>();
      if (obj == null)
        return list;

      var globTypes = GetGlobTypes(obj);
      var args = new object[] { obj };
      var types = new Type[] { obj.GetType() };
      foreach(var globType in globTypes)
        {
        Glob glob = null;
        // A matching constructor is used first. The static Make factory is tried only when there
        // is none, and a null result from Make is dropped.
        var constructor = globType.GetConstructor(types);
        if(constructor != null)
          glob = (Glob)constructor.Invoke(args);
        else
          {
          var factory = globType.GetMethod("Make", types);
          if (factory != null)
            glob = (Glob)factory.Invoke(null, args);
          }
        if(glob != null)
          list.Add(glob);
        }

      var vm = obj as VModel;
      if (vm != null)
        list.AddRange(GetFor(vm.Obj));

      // Sorts in ascending rank; List.Sort is unstable, so globs with equal ranks come in no fixed
      // order.
      list.Sort((Glob a, Glob b) => a.Rank - b.Rank);
      return list;
      }

    /// <summary>
    /// Subclasses set it, and only the sort in GetFor reads it.
    /// </summary>
    protected int Rank { private get; set; }

    public static Glob Current
      {
      get { return sCurrentGlob; }
      set
        {
        // Clearing an already empty Current does nothing. Assigning the same glob again still
        // detaches and reattaches it and fires the event, which Refresh relies on.
        if(sCurrentGlob == null && value == null)
          return;
        if(sCurrentGlob != null)
          sCurrentGlob.DoDetach(false);
        sCurrentGlob = value;
        if(sCurrentGlob != null)
          sCurrentGlob.DoAttach(false);
        if(CurrentGlobChanged != null)
          CurrentGlobChanged(null, null);
        // Each change of Current resets the tooltip source, which fires its event only if a source
        // was set.
        ToolTipSrc = null;
        }
      }

    public static Glob ToolTipSrc
      {
      get { return sToolTipGlob; }
      set
        {
        if (sToolTipGlob != value)
          {
          sToolTipGlob = value;
          if (ToolTipGlobChanged != null)
            ToolTipGlobChanged(null, null);
          }
        }
      }

    /// <summary>
    /// Write-only switch. While it is true, DataToScreen queues tags; setting it to false sends
    /// each queued tag once to GlobHost and then empties the queue.
    /// </summary>
    internal static bool UpdatingGang
      {
      set
        {
        sUpdatingGang = value;
        if (!value)
          {
          // The loop runs over a snapshot, so it stays valid if the set changes during the calls.
          var tags = sDataToScreenPending.ToArray();
          foreach (var tag in tags)
            GlobHost.DataToScreen(tag);
          sDataToScreenPending.Clear();
          }
        sUpdatingGang = value;
        }
      }
    internal static event EventHandler CurrentGlobChanged;
    internal static event EventHandler ToolTipGlobChanged;

    #region Creating elements
    /// <summary>
    /// Returns the button for further adjustment and takes an id as tooltip. The next overload
    /// accepts any tooltip object but returns nothing.
    /// </summary>
    protected GButton Button(EGTag tag, System.Action action, int tooltip = 0, bool disabled = false, bool rightHalf = false, bool selectAfter = true)
      {
      var e = new GButton(tag, action) { ToolTip = tooltip, Disabled = disabled, RightHalf=rightHalf, SelectAfter = selectAfter };
      TempSet.Add(e);
      return e;
      }

    protected void Button(EGTag tag, System.Action action, object tooltip, bool disabled = false, bool rightHalf = false)
      {
      TempSet.Add(new GButton(tag, action) { ToolTip = tooltip, Disabled = disabled, RightHalf = rightHalf });
      }

    /// <summary>
    /// Developer-only button, added only when BA.DeveloperMC is set.
    /// </summary>
    protected void Button(string name, System.Action action)
      {
      if (BA.DeveloperMC)
        TempSet.Add(new GButton(name, action) { Developer = true });
      }

    /// <summary>
    /// Binds to the field on target, or on this glob when target is null.
    /// </summary>
    protected GCheckBox CheckBox(EGTag tag, string field, int tip = 0, object target = null)
      {
      var e = new GCheckBox(tag, target ?? this, field) { ToolTip = tip };
      TempSet.Add(e);
      return e;
      }

    protected void CheckBox(EGTag tag, string field, bool disabled, int tooltip = 0)
      {
      TempSet.Add(new GCheckBox(tag, this, field) { Disabled = disabled, ToolTip = tooltip });
      }

    /// <summary>
    /// Unbound checkbox: the translated tag names it, and the initial value and the setter are
    /// passed in.
    /// </summary>
    protected void CheckBox(EGTag tag, bool value, System.Action<bool> setter)
      {
      TempSet.Add(new GCheckBox(tag.XL(), value, setter));
      }

    // exp: the combo spans the panel under its label; row: text number of the label; reborder: the panel is rebuilt after a change
    protected GChoices Choices(EGTag tag, string nameVar, string optVar, bool exp = false, bool disabled = false, int tooltip = 0, bool boldLabel = false,
      bool searchable = false, bool boldValue = false, int row = 0, bool reborder = false)
      {
      // A nonzero row overrides, via row.XL(), the name set by the constructor.
      var e = new GChoices(tag, this, nameVar, optVar) { WideCombo = exp, Disabled = disabled, ToolTip = tooltip, BoldLabel = boldLabel,
        Searchable = searchable, BoldValue = boldValue, Reborder = reborder };
      if (row != 0)
        e.Name = row.XL();
      TempSet.Add(e);
      return e;
      }

    protected void Choices(EGTag tag, string field, bool wide = false, bool disabled = false, object target = null)
      {
      TempSet.Add(new GChoices(tag, target ?? this, field, null) { WideCombo = wide, Disabled = disabled });
      }

    protected void Header(EGTag tag)
      {
      TempSet.Add(new GHeader(tag));
      }

    protected void Header(int id)
      {
      TempSet.Add(new GHeader(id));
      }

    protected void Hyperlink(EGTag tag, object destination, int tooltip = 0)
      {
      TempSet.Add(new GHyperlink(tag, destination) { ToolTip = tooltip });
      }

    protected void Hyperlink(EGTag tag, System.Action action, int tooltip = 0)
      {
      TempSet.Add(new GHyperlink(tag, action) { ToolTip = tooltip });
      }

    protected void Header(string text)
      {
      TempSet.Add(new GHeader(text));
      }

    protected void Info(EGTag tag, object value)
      {
      TempSet.Add(new GInfo(tag, value));
      }

    protected void Info(int label, object value)
      {
      TempSet.Add(new GInfo(label.XL(), value));
      }

    protected void Info(int label)
      {
      TempSet.Add(new GInfo(label));
      }

    protected void Info(string name, EGTag tag, object value)
      {
      TempSet.Add(new GInfo(name, tag, value));
      }

    protected void Info(string name, object value)
      {
      if (BA.DeveloperMC)
        TempSet.Add(new GInfo(name, value) { Developer = true });
      }

    /// <summary>
    /// Takes key/value pairs. An EGTag key goes to the tagged Info, and any other key is turned
    /// into a string for the developer-only Info. For example, Infos(tag, 3, "n", 5) adds a tagged
    /// info for 3 and, in developer mode only, one named n for 5.
    /// </summary>
    protected void Infos(params object[] objs)
      {
      // With an odd count, the last pair would read past the end of the array.
      Debug.Assert(!objs.Length.IsOdd());
      for(var i=0; i<objs.Length; i+=2)
        {
        var tag = objs[i];
        if(tag is EGTag)
          Info((EGTag)tag, objs[i + 1]);
        else
          Info(objs[i].ToString(), objs[i + 1]);
        }
      }

    protected void Label(EGTag tag, string field, object target = null, bool tiny = false, bool reborder = false)
      {
      TempSet.Add(new GLabel(tag, target ?? this, field) { Tiny = tiny, Reborder = reborder });
      }

    /// <summary>
    /// The destination becomes the selection when the navigator fires.
    /// </summary>
    protected void Navigate(GNavigate.EDir dir, EGTag tag, object destination, object tip = null)
      {
      TempSet.Add(new GNavigate(dir, tag, destination) { ToolTip = tip });
      }

    protected void Navigate(GNavigate.EDir dir, EGTag tag, System.Action action, object tip = null)
      {
      TempSet.Add(new GNavigate(dir, tag, action) { ToolTip = tip });
      }

    protected void Tabs(EGTag tag, string field, string choices, bool nolabel = true)
      {
      TempSet.Add(new GTabs(tag, this, field, choices) { NoLabel = nolabel });
      }

    protected void Selection(EGTag tag, System.Action action, int tooltip = 0)
      {
      TempSet.Add(new GSelection(tag, action) { ToolTip = tooltip });
      }

    protected void Selection(EGTag tag, object obj)
      {
      // Activating the entry makes obj the selection.
      TempSet.Add(new GSelection(tag, () => BHub.Selection = obj));
      }

    protected void Separator(EGTag tag = EGTag.None)
      {
      TempSet.Add(new GSeparator(tag));
      }

    protected void Separator(string name)
      {
      TempSet.Add(new GSeparator(name));
      }

    // readOnly/roTest show the value without editing; obj/tool name the target; prec is decimals, increment the step;
    // differ a tooltip text; visible: false leaves the box out
    protected GTextBox Number(EGTag tag, string field, double minValue, double maxValue, double step = 1, int decimals = -1, int tooltip = 0, bool disabled = false,
      object target = null, bool readOnly = false, bool roTest = false, bool enabled = true, bool visible = true, object obj = null, object tool = null,
      int prec = -1, int differ = 0, double increment = double.NaN)
      {
      // The target is the first non-null of target, obj, tool, then this. Increment replaces step
      // when it is not NaN, and differ is the tooltip only when tooltip is zero. Disabled,
      // !enabled, readOnly and roTest each disable the box.
      var e = new GTextBox(tag, target ?? obj ?? tool ?? this, field, minValue, maxValue, double.IsNaN(increment) ? step : increment)
        { ToolTip = tooltip != 0 ? tooltip : differ, Disabled = disabled || !enabled || readOnly || roTest, ReadOnly = readOnly || roTest };
      // Prec wins over decimals: decimals -1 with prec 2 gives Decimals 2, and with both at -1 the
      // constructor's default stays.
      if (prec > -1)
        decimals = prec;
      // An invisible box is built and returned but never added to TempSet.
      if (!visible)
        return e;
      if (decimals > -1)
        e.Decimals = decimals;
      TempSet.Add(e);
      return e;
      }

    /// <summary>
    /// Shared-tip form: tip goes to both boxes, and disabled, readOnly and !enable fold into one
    /// disabled flag.
    /// </summary>
    protected void NumberPair(EGTag tag1, string field1, double min1, double max1, double step1, string separator, EGTag tag2, string field2, double min2, double max2, double step2, int tip = 0, int decimals = -1, bool disabled = false,
      bool readOnly = false, bool enable = true)
      {
      NumberPair(tag1, field1, min1, max1, step1, tip, separator, tag2, field2, min2, max2, step2, tip, decimals, disabled || readOnly || !enable);
      }

    protected void NumberPair(EGTag tag1, string field1, double min1, double max1, double step1, int tooltip1, string separator, EGTag tag2, string field2, double min2, double max2, double step2, int tooltip2 = 0, int decimals = -1, bool disabled = false)
      {
      // The left box goes through Number, so it binds to this glob and follows Number's decimals
      // rule.
      Number(tag1, field1, min1, max1, step1, decimals, tooltip1, disabled);
      // The right box is named by the separator and also binds to this glob.
      var e = new GTextBox(separator, tag2, this, field2, min2, max2, step2) { ToolTip = tooltip2, RightHalf = true, Disabled = disabled };
      if (decimals > -1)
        e.Decimals = decimals;
      TempSet.Add(e);
      }

    protected GSlider Slider(EGTag tag, string field, double min, double max, object target = null, bool nolabel = false, bool snap = true)
      {
      // The nolabel argument replaces the label choice the slider constructor made from the tag.
      var e = new GSlider(tag, target ?? this, field, min, max) { NoLabel = nolabel, Snap = snap };
      TempSet.Add(e);
      return e;
      }

    protected GTextBox Text(EGTag tag, string field, int tooltip = 0, object target = null, bool narrow = false, bool readOnly = false, bool Markdown = false)
      {
      // Markdown text is always shown read-only.
      var e = new GTextBox(tag, target ?? this, field) { NarrowEdit = narrow, ToolTip = tooltip, ReadOnly = readOnly || Markdown, IsMarkdown = Markdown };
      TempSet.Add(e);
      return e;
      }

    /// <summary>
    /// Meant for a using block: the constructor appends a GExpander and Dispose appends its
    /// GEndExpander, so elements added in between fall inside the section.
    /// </summary>
    protected class Expander : IDisposable
      {
      public Expander(Glob glob, EGTag tag, bool expanded = false, string key = null, int rank = 0)
        {
        mGlob = glob;
        mGlob.TempSet.Add(new GExpander(mTag = tag, null) { IsExpanded = expanded, Key = key, Rank = mRank = rank });
        }

      /// <summary>
      /// The string argument becomes the expander key, and startClosed is inverted into expanded.
      /// </summary>
      public Expander(Glob glob, EGTag name, string tag, bool startClosed = true) : this(glob, name, !startClosed, tag)
        {
        }

      /// <summary>
      /// Button-styled form: the closing element carries tag2, the action and a reference to the
      /// opening expander, and no rank is applied.
      /// </summary>
      public Expander(Glob glob, EGTag tag1, EGTag tag2, System.Action action)
        {
        mGlob = glob;
        mGlob.TempSet.Add(mExp = new GExpander(tag1, null) { ButtonLook = true });
        mTag = tag2;
        mAction = action;
        }

      public void Dispose()
        {
        var set = mGlob.TempSet;
        if (mExp != null)
          set.Add(new GEndExpander(mTag, mAction, mExp));
        else
          set.Add(new GEndExpander(mTag));
        // With a nonzero rank, the loop walks back from the end and gives that rank to each
        // element up to the nearest preceding GExpander, including the closing element just added.
        if (mRank != 0)
          for (var i = set.Count - 1; i >= 0; i--)
            {
            if (set[i] is GExpander) break;
            set[i].Rank = mRank;
            }
        }

      private readonly int mRank;
      private readonly System.Action mAction;
      private readonly GExpander mExp;
      public EGTag mTag;
      public Glob mGlob;
      }
    #endregion

    public virtual void GetUI(List<GElement> set) { }
    public virtual void GetTips(List<GElement> set) { }
    protected virtual void OnAttach() { }
    protected virtual void OnDetach() { }
    public virtual void OnFocused(GElement elem) { }
    /// <summary>
    /// By default any glob may join a gang for any tag.
    /// </summary>
    public virtual bool OkToGang(IList<Glob> elems, EGTag tag) { return true; }

    /// <summary>
    /// Globs that draw override this; the base passes a warning naming the type to Debug.WarnOnce.
    /// </summary>
    public virtual void OnDraw()
      {
      Debug.WarnOnce("Implement " + GetType().Name + ".OnDraw");
      }
    public virtual void OnMouseOverGElem(GElement elem) { }
    public virtual void OnMouseOverVM(EMouse em) { Debug.WarnOnce("Implement " + GetType().Name + ".OnMouse"); }
    protected virtual void OnObjPropChanged(object obj, EProp prop) { }

    /// <summary>
    /// Select fills it with the ganged member globs or with the single selection; when nothing
    /// matched, it holds one null entry.
    /// </summary>
    protected static List<Glob> CurrentGang { get; } = new List<Glob>();

    /// <summary>
    /// Tags are queued while a gang update runs, so each is refreshed once after the update ends;
    /// otherwise they go to GlobHost at once.
    /// </summary>
    protected static void DataToScreen(EGTag tag)
      {
      if (sUpdatingGang)
        sDataToScreenPending.Add(tag);
      else
        GlobHost.DataToScreen(tag);
      }

    protected static void DataToScreen(params EGTag[] tags)
      {
      tags.ForEach(DataToScreen);
      }

    protected static void Enable(EGTag tag, bool enable)
      {
      GlobHost.Enable(tag, enable);
      }

    protected static void ChoicesChanged(EGTag tag)
      {
      GlobHost.ChoicesChanged(tag);
      }

    protected static void SetTooltip(EGTag tag, object value)
      {
      GlobHost.SetTooltip(tag, value);
      }

    protected static void SetRange(EGTag tag, double min, double max)
      {
      GlobHost.SetRange(tag, min, max);
      }

    protected static void CheckTracking(EGTag tag)
      {
      GlobHost.CheckTracking(tag);
      }

    protected void Redraw()
      {
      if (VM != null) VM.Redraw();
      }

    /// <summary>
    /// Rebuilds the current panel while keeping the focused field. It remembers the tag of the
    /// focused WPF element and locks updates for it, clears focus, and reassigns Current to detach
    /// and reattach. Focus is then returned by tag.
    /// </summary>
    public static void Refresh()
      {
      EGTag tag = EGTag.None;
      var fe = Keyboard.FocusedElement as FrameworkElement;
      if (fe != null && fe.Tag is EGTag)
        GlobHost.LockUpdates(tag = (EGTag)fe.Tag);
      Keyboard.ClearFocus();
      Current = Current;
      if (tag != EGTag.None)
        GlobHost.SetFocus(tag);
      }

    /// <summary>
    /// Scans Glob's own assembly once for non-abstract Glob subclasses and caches the list for the
    /// life of the process.
    /// </summary>
    private static List<Type> AllGlobTypes
      {
      get
        {
        if (sAllGlobTypes == null)
          {
          sAllGlobTypes = new List<Type>();
          var ga = new[] { typeof(Glob).Assembly };
          foreach (var type in ga.SelectMany(a => a.GetTypes()))
            if (typeof(Glob).IsAssignableFrom(type) && !type.IsAbstract)
              sAllGlobTypes.Add(type);
          }
        return sAllGlobTypes;
        }
      }

    /// <summary>
    /// Starts watching Obj's property changes before OnAttach; DoDetach undoes this in the same
    /// order, unwatching before OnDetach.
    /// </summary>
    internal void DoAttach(bool asChildGlob)
      {
      var npcObj = Obj as INotifyPropChanged;
      if (npcObj != null)
        npcObj.PWatch(OnObjPropChanged);
      OnAttach();
      }

    internal void DoDetach(bool asChildGlob)
      {
      var npcObj = Obj as INotifyPropChanged;
      if (npcObj != null)
        npcObj.PUnwatch(OnObjPropChanged);
      OnDetach();
      }

    /// <summary>
    /// Caches, per runtime type, the glob types that have a constructor or a static Make accepting
    /// that type, so the reflection scan runs once per type.
    /// </summary>
    private static List<Type> GetGlobTypes(object target)
      {
      if (target == null)
        return new List<Type>();
      var type = target.GetType();
      List<Type> list;
      if (!sGlobTypes.TryGetValue(type, out list))
        {
        list = new List<Type>();
        foreach (var t in AllGlobTypes)
          {
          if (t.GetConstructor(new Type[] { type }) != null)
            list.Add(t);
          else
            {
            if (t.GetMethod("Make", new Type[] { type }) != null)
              list.Add(t);
            }
          }
        sGlobTypes[type] = list;
        }
      return list;
      }

    /// <summary>
    /// Viewer permission ignores selection entirely. Otherwise the filter may substitute the
    /// object, old selection marks are cleared and new ones set, and the result is built: no glob,
    /// one glob, or several joined.
    /// </summary>
    public static void Select(object obj)
      {
      if (Permit.Viewer)
        return;

      if (BHub.SelectionFilter != null)
        obj = BHub.SelectionFilter(obj);
      sSelected.ForEach(a => SetSelected(a, false));
      sSelected.Clear();
      SetSelected(obj, true);

      Glob newSel = null;

      GlobActors.Reset();
      // While a widget or measurer runs, the selection marks are updated but no panel is shown.
      if (Widget.Running || Measurer.Running)
        {
        Current = null;
        return;
        }

      var list = obj as List<object>;
      if (list == null)
        {
        var globs = GetFor(obj);
        globs.ForEach(GlobActors.Add);
        switch (globs.Count)
          {
          case 0: break;
          case 1: newSel = globs[0]; break;
          default: newSel = new ConcatGlob(globs); break;
          }
        }
      else
        {
        var nonZeroGlobs = new List<Glob>();
        foreach (var o in list)
          {
          var globs = GetFor(o);
          globs.ForEach(GlobActors.Add);
          Glob g = null;
          switch (globs.Count)
            {
            case 0: break;
            case 1: g = globs[0]; break;
            default: g = new ConcatGlob(globs); break;
            }
          nonZeroGlobs.AddNonNull(g);
          }
        // With two or more item globs, an array of all selected items is built, typed by folding
        // CommonBase over their types, so GetFor can find globs that accept the whole array.
        switch (nonZeroGlobs.Count)
          {
          case 0: break;
          case 1: newSel = nonZeroGlobs[0]; break;
          default:
            {
            var type = list[0].GetType();
            for (var i = 1; i < list.Count; i++)
              type = type.CommonBase(list[i].GetType());
            var array = System.Array.CreateInstance(type, list.Count);
            for (var i = 0; i < list.Count; i++)
              array.SetValue(list[i], i);
            var arrayGlobs = GetFor(array);
            // If no glob takes that array and every item is a VModel, the lookup is retried with
            // an array of their wrapped objects.
            if (arrayGlobs.Count == 0)
              {
              var vms = list.OfType<VModel>().ToList();
              if (vms.Count == list.Count)
                {
                type = vms[0].Obj.GetType();
                for (var i = 1; i < vms.Count; i++)
                  type = type.CommonBase(vms[i].Obj.GetType());
                var array2 = System.Array.CreateInstance(type, vms.Count);
                for (var i = 0; i < vms.Count; i++)
                  array2.SetValue(vms[i].Obj, i);
                arrayGlobs = GetFor(array2);
                }
              }
            arrayGlobs.ForEach(GlobActors.Add);
            var ganged = new GangedGlob(nonZeroGlobs);
            // Only the first array glob is joined, after the ganged item globs.
            if (arrayGlobs.Count > 0)
              newSel = new ConcatGlob(new Glob[] { ganged, arrayGlobs[0] });
            else
              newSel = ganged;
            break;
            }
          }
        }

      CurrentGang.Clear();
      var gangedGlob = newSel as GangedGlob;
      if (gangedGlob != null)
        {
        CurrentGang.AddRange(gangedGlob.Globs);
        }
      else
        CurrentGang.Add(newSel);
      Current = newSel;
      }

    /// <summary>
    /// Marks obj, or each item of a list, by setting its IsSelected field, falling back to a
    /// VModel's wrapped Obj when BA.SetField reports false for the object itself. Only a true value
    /// records the object in sSelected; Select clears that list itself after unmarking.
    /// </summary>
    private static void SetSelected(object obj, bool value)
      {
      if (obj == null)
        return;
      var list = obj as List<object>;
      if (list != null)
        foreach (var o in list)
          SetObjSelected(o);
      else
        SetObjSelected(obj);

      void SetObjSelected(object o)
        {
        if (value)
          sSelected.Add(o);
        if (BA.SetField(o, "IsSelected", value))
          return;
        var vm = o as VModel;
        if (vm != null)
          BA.SetField(vm.Obj, "IsSelected", value);
        }
      }

#pragma warning disable IDE1006 // Naming Styles
    /// <summary>
    /// A set, so a tag requested several times during a gang update is sent only once.
    /// </summary>
    private static readonly HashSet<EGTag> sDataToScreenPending = new HashSet<EGTag>();
    /// <summary>
    /// Cache for GetGlobTypes, keyed by the target's runtime type.
    /// </summary>
    private static readonly Dictionary<Type, List<Type>> sGlobTypes = new Dictionary<Type, List<Type>>();
    /// <summary>
    /// Objects currently marked selected, kept so the next Select can unmark them.
    /// </summary>
    private static readonly List<object> sSelected = new List<object>();

    private static Glob sCurrentGlob, sToolTipGlob;
    private static bool sUpdatingGang;

    /// <summary>
    /// The list the helper methods append to. Set it before calling them, as ConcatGlob does before
    /// each child's GetUI and GetTips.
    /// </summary>
    public List<GElement> TempSet;
    private static List<Type> sAllGlobTypes;
#pragma warning restore IDE1006 // Naming Styles
    }
  }
