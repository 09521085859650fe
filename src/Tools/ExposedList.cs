using System;

namespace Galtenor.Tools
{
	/// <summary>
	/// A growing list whose own array is handed out when it is exactly full.
	/// </summary>
	public class ExposedList<T>
	{
		private T[] items;
		private int count;

		public ExposedList(int capacity)
		{
			items = new T[capacity];
		}

		public void Add(T item)
		{
			if (count == items.Length)
			{
				Array.Resize(ref items, Math.Max(4, count * 2));
			}
			items[count++] = item;
		}

		/// <summary>
		/// An array of exactly the items added.
		/// </summary>
		public T[] StrictLengthArray
		{
			get
			{
				if (items.Length != count)
				{
					Array.Resize(ref items, count);
				}
				return items;
			}
		}
	}
}
