// Stand-in for Mirror's SyncList<T>: in one process there is nothing to synchronise, so it is a plain list.
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
	public class SyncList<T> : IList<T>, IReadOnlyList<T>
	{
		readonly List<T> objects = new List<T>();

		public int Count => objects.Count;
		/// <summary>
		/// This is always false here. In Mirror a SyncList is read-only on clients, and changing it
		/// there throws.
		/// </summary>
		public bool IsReadOnly => false;

		public T this[int i]
		{
			get => objects[i];
			set => objects[i] = value;
		}

		public void Add(T item) => objects.Add(item);
		public void Clear() => objects.Clear();
		public bool Contains(T item) => objects.Contains(item);
		public void CopyTo(T[] array, int index) => objects.CopyTo(array, index);
		public int IndexOf(T item) => objects.IndexOf(item);
		public void Insert(int index, T item) => objects.Insert(index, item);
		public bool Remove(T item) => objects.Remove(item);
		public void RemoveAt(int index) => objects.RemoveAt(index);
		public IEnumerator<T> GetEnumerator() => objects.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();
	}
}
