/*
 * Fixed-size ring buffer in which index 0 reads the latest Add and higher indices reach further
 * back; adding past capacity overwrites the oldest slot.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElviVo
{
	public class RotaryBuffer<T>
	{
		private T[] array;
		private int cursor;

		public RotaryBuffer(int size)
		{
			array = new T[size];
		}

		public RotaryBuffer(IEnumerable<T> collection)
		{
			array = collection.ToArray();
		}

		public int Length { get { return array.Length; } }

		public void Add(T item)
		{
			// The cursor moves backwards and wraps from 0 to the last slot. With size 3, the first
			// three adds land in slots 2, 1 and 0, and the fourth overwrites slot 2.
			--cursor;
			if(cursor == -1)
				cursor = array.Length - 1;

			array[cursor] = item;
		}

		public T this[int index]
		{
			get
			{
				if(index < 0 || index >= array.Length)
					throw new System.IndexOutOfRangeException("Index out of range!");

				index = cursor + index;
				if(index >= array.Length)
					index -= array.Length;

				return array[index];
			}

			set
			{
				if(index < 0 || index >= array.Length)
					throw new System.IndexOutOfRangeException("Index out of range!");

				index = cursor + index;
				if(index >= array.Length)
					index -= array.Length;

				array[index] = value;
			}
		}
	}
}
