using System.Collections;

namespace Flux
{
    /// <summary>What changed in an AList.</summary>
    public enum AListAction { Add, Insert = Add, Remove }

    /// <summary>The change an AList reports: an item added at Index (after the add) or removed from Index (before the removal).</summary>
    public class AListEventArgs(AListAction action, int index) : EventArgs
    {
        public AListAction Action { get; } = action;
        public int Index { get; } = index;
    }

    /// <summary>A list that reports each added or removed item through Changed.</summary>
    public class AList<T> : IList<T>, IReadOnlyList<T>
    {
        public AList() { }
        public AList(IEnumerable<T> items) => mList.AddRange(items);

        /// <summary>Raised after an item is added (its index) and before an item is removed (its index).</summary>
        public event EventHandler<AListEventArgs> Changed;

        public int Count => mList.Count;
        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => mList[index];
            set
            {
                if (Equals(mList[index], value)) return;
                OnRemoving(mList[index]);
                Fire(AListAction.Remove, index);
                mList[index] = value;
                OnAdded(value);
                Fire(AListAction.Add, index);
            }
        }

        public void Add(T item) => Insert(mList.Count, item);

        public void Insert(int index, T item)
        {
            mList.Insert(index, item);
            OnAdded(item);
            Fire(AListAction.Add, index);
        }

        public void AddRange(IEnumerable<T> items) { foreach (var a in items.ToList()) Add(a); }

        public bool Remove(T item)
        {
            int i = mList.IndexOf(item);
            if (i < 0) return false;
            RemoveAt(i);
            return true;
        }

        public void RemoveAt(int index)
        {
            Fire(AListAction.Remove, index);
            var item = mList[index];
            mList.RemoveAt(index);
            OnRemoving(item);
        }

        public void RemoveRange(IEnumerable<T> items) { foreach (var a in items.ToList()) Remove(a); }

        /// <summary>Removes every item that matches; returns how many went.</summary>
        public int RemoveIf(Func<T, bool> match)
        {
            int n = 0;
            for (int i = mList.Count - 1; i >= 0; i--)
                if (match(mList[i])) { RemoveAt(i); n++; }
            return n;
        }

        public void ForEach(Action<T> action) { foreach (var a in mList.ToList()) action(a); }

        public void Clear() { for (int i = mList.Count - 1; i >= 0; i--) RemoveAt(i); }

        public int IndexOf(T item) => mList.IndexOf(item);
        public bool Contains(T item) => mList.Contains(item);
        public void CopyTo(T[] array, int index) => mList.CopyTo(array, index);
        public IEnumerator<T> GetEnumerator() => mList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => mList.GetEnumerator();

        /// <summary>Called after an item enters the list (before Changed fires).</summary>
        protected virtual void OnAdded(T item) { }
        /// <summary>Called after an item has left the list.</summary>
        protected virtual void OnRemoving(T item) { }

        void Fire(AListAction action, int index) => Changed?.Invoke(this, new AListEventArgs(action, index));

        readonly List<T> mList = [];
    }
}
