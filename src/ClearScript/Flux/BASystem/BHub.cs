using System.Collections;

namespace Flux
{
    /// <summary>The selection: one object, a list of objects, or nothing. The property panels and views follow its events;
    /// the selected objects (or the objects of selected view models) have their IsSelected set while they are selected.</summary>
    public static class BHub
    {
        /// <summary>The selected object, or a List&lt;object&gt; when several are selected, or null. Setting the same selection
        /// (the same objects: an equal new one is a new selection, its panel made anew) raises SelectionUnchanged instead of
        /// SelectionChanged; a list of one is that one object.</summary>
        public static object Selection
        {
            get => sSelection;
            set
            {
                value = Normalize(value);
                if (SameSelection(sSelection, value))
                {   SelectionUnchanged?.Invoke(null, EventArgs.Empty);
                    return;
                }
                Mark(false);
                sSelection = value;
                Mark(true);
                SelectionChanged?.Invoke(null, EventArgs.Empty);
            }
        }
        static object sSelection;

        public static event EventHandler SelectionChanged, SelectionUnchanged;

        /// <summary>Adds obj to the selection (Control toggles it instead) and raises SelectionChanged even when that changes nothing</summary>
        public static void SetSelection(object obj, EModifiers modifiers = EModifiers.None)
        {
            var list = SelectedObjects.ToList();
            bool had = list.Contains(obj);
            if (modifiers.HasFlag(EModifiers.Control) && had) list.Remove(obj);
            else if (!had) list.Add(obj);
            Mark(false);
            sSelection = Normalize(list);
            Mark(true);
            SelectionChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void ClearSelection() => Selection = null;
        /// <summary>Clears the selection once the current UI event is done</summary>
        public static void PostClearSelection() => BA.Post(ClearSelection);

        /// <summary>Maps a picked object to the object to select (null: the object itself)</summary>
        public static Func<object, object> SelectionFilter;
        /// <summary>The container (an insert's view model) the selected objects were picked in</summary>
        public static object SelectionContainer;
        /// <summary>Called with the world point of a click that picked nothing</summary>
        public static Action<Point2> ClickOnEmptySpace;
        /// <summary>The document repository (PDM) files are checked in to, or null</summary>
        public static IRepository Repo { get; set; }

        /// <summary>The selected objects one by one</summary>
        internal static IEnumerable<object> SelectedObjects
            => sSelection switch { null => [], List<object> list => list, var o => [o] };

        static void Mark(bool value)
        {
            foreach (var o in SelectedObjects)
                if (!BA.SetField(o, "IsSelected", value) && o is VModel vm)
                    BA.SetField(vm.Obj, "IsSelected", value);
        }

        static object Normalize(object sel)
        {
            if (sel is not IList items) return sel;
            var list = items.Cast<object>().Where(a => a != null).Distinct(ReferenceEqualityComparer.Instance).ToList();
            return list.Count switch { 0 => null, 1 => list[0], _ => list };
        }

        static bool SameSelection(object a, object b)
            => a is List<object> la && b is List<object> lb ? la.SequenceEqual(lb, ReferenceEqualityComparer.Instance) : ReferenceEquals(a, b);
    }
}
