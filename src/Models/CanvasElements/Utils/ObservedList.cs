/*
 * Wraps an IList<T> by reference and passes every member through to it. Add, Clear, Remove,
 * Insert, RemoveAt and the indexer setter each invoke OnUpdate and then set HasBeenEdited. Reads
 * notify nothing, and neither do changes made to the wrapped list directly or to items inside it.
 * HasBeenEdited is never reset here; consumers such as Polygon.Draw clear it once they have
 * handled the change.
 */
using System;
using System.Collections.Generic;

namespace Blazor.ManagedGraphics.Models.CanvasElements.Utils
{
    public class ObservedList<T> : IList<T>
    {
        private readonly IList<T> _list;

        public bool HasBeenEdited { get; set; }

        public event Action OnUpdate;

        public ObservedList(IList<T> list, Action onUpdate)
        {
            _list = list;
            // Makes the given handler the first subscriber; a null handler is allowed, since the
            // invoke below checks for null.
            this.OnUpdate = onUpdate;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item)
        {
            _list.Add(item);
            OnOnUpdate();
        }

        public void Clear()
        {
            _list.Clear();
            OnOnUpdate();
        }

        public bool Contains(T item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            var ret = _list.Remove(item);
            // Notifies even when the item was not found and nothing was removed.
            OnOnUpdate();
            return ret;
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf(T item)
        {
            return _list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _list.Insert(index, item);
            OnOnUpdate();
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
            OnOnUpdate();
        }

        public T this[int index]
        {
            get { return _list[index]; }
            set
            {
                _list[index] = value;
                OnOnUpdate();
            }
        }

        protected virtual void OnOnUpdate()
        {
            OnUpdate?.Invoke();
            this.HasBeenEdited = true;
        }
    }
}
