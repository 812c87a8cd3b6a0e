using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace FolderExplorer
{
    /// <summary>
    /// A list that scan threads add to while WPF shows it. Every change and read holds one lock,
    /// and enumeration walks a snapshot, so a change during a foreach does not throw.
    /// CollectionChanged reaches a subscriber living on a dispatcher (a WPF view) as a Reset
    /// posted with BeginInvoke, without waiting: during a scan the UI thread sits in ParseFolder's
    /// wait loop, so a blocking Invoke would deadlock. Other subscribers are called directly on
    /// the changing thread with the real change.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : IList<T>, IList, INotifyCollectionChanged
    {
        private readonly List<T> list = new List<T>();
        private readonly object lockObject = new object();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get
            {
                lock (lockObject)
                {
                    return list.Count;
                }
            }
        }

        public T this[int index]
        {
            get
            {
                lock (lockObject)
                {
                    return list[index];
                }
            }
            set
            {
                T old;
                lock (lockObject)
                {
                    old = list[index];
                    list[index] = value;
                }
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public bool IsReadOnly => false;

        public void Add(T item)
        {
            int index;
            lock (lockObject)
            {
                index = list.Count;
                list.Add(item);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void Insert(int index, T item)
        {
            lock (lockObject)
            {
                list.Insert(index, item);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            int index;
            lock (lockObject)
            {
                index = list.IndexOf(item);
                if (index < 0)
                {
                    return false;
                }
                list.RemoveAt(index);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public void RemoveAt(int index)
        {
            T item;
            lock (lockObject)
            {
                item = list[index];
                list.RemoveAt(index);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Clear()
        {
            lock (lockObject)
            {
                list.Clear();
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item)
        {
            lock (lockObject)
            {
                return list.Contains(item);
            }
        }

        public int IndexOf(T item)
        {
            lock (lockObject)
            {
                return list.IndexOf(item);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (lockObject)
            {
                list.CopyTo(array, arrayIndex);
            }
        }

        /// <summary>
        /// Walks a copy taken under the lock.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            T[] snapshot;
            lock (lockObject)
            {
                snapshot = list.ToArray();
            }
            return ((IEnumerable<T>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = CollectionChanged;
            if (handler == null)
            {
                return;
            }
            foreach (NotifyCollectionChangedEventHandler subscriber in handler.GetInvocationList())
            {
                if (subscriber.Target is DispatcherObject dispatcherObject)
                {
                    // By the time the dispatcher runs this the list may have changed again, so
                    // the view is told to read it anew rather than given an index.
                    dispatcherObject.Dispatcher.BeginInvoke(subscriber, this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                else
                {
                    subscriber(this, e);
                }
            }
        }

        // The non-generic IList is what WPF uses to index an ItemsSource.
        object IList.this[int index]
        {
            get => this[index];
            set => this[index] = (T)value;
        }

        bool IList.IsFixedSize => false;

        bool ICollection.IsSynchronized => true;

        object ICollection.SyncRoot => lockObject;

        int IList.Add(object value)
        {
            int index;
            lock (lockObject)
            {
                index = list.Count;
                list.Add((T)value);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value, index));
            return index;
        }

        bool IList.Contains(object value) => value is T item && Contains(item);

        int IList.IndexOf(object value) => value is T item ? IndexOf(item) : -1;

        void IList.Insert(int index, object value) => Insert(index, (T)value);

        void IList.Remove(object value)
        {
            if (value is T item)
            {
                Remove(item);
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            lock (lockObject)
            {
                ((ICollection)list).CopyTo(array, index);
            }
        }
    }
}
