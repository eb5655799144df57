/*
 * Schedules items for a callback after a delay, optionally repeating at an interval. Entries are
 * held in parallel lists that share one index per entry. Update fires every due entry, reschedules
 * or drops it, and then counts all remaining delays down.
 */
namespace CallaLia
{
	using System;
	using System.Collections.Generic;

	public class DelayMachine<T>
	{
		private Action<T> defaultCallback;
		private List<float> countdowns;
		private List<float> intervals;
		/// <summary>
		/// An iteration count of -1 repeats without end. A count of 0 is removed on the next Update
		/// without firing.
		/// </summary>
		private List<int> iterations;
		private List<T> items;
		private List<Action<T>> callbacks;

		public DelayMachine(Action<T> defaultCallback = null, int capacity = 0)
		{
			this.defaultCallback = defaultCallback;
			this.countdowns = new List<float>(capacity);
			this.iterations = new List<int>(capacity);
			this.intervals = new List<float>(capacity);
			this.items = new List<T>(capacity);
			this.callbacks = new List<Action<T>>(capacity);
		} // DelayMachine()

		public void Delay(T item, float delay, Action<T> overrideCallback = null)
		{
			Delay(item, delay, delay, 1, overrideCallback);
		} // Delay()

		public void Delay(T item, float interval, int iterations, Action<T> overrideCallback = null)
		{
			Delay(item, interval, interval, iterations, overrideCallback);
		} // Delay()

		public void Delay(T item, float firstDelay, float interval, int iterations, Action<T> overrideCallback = null)
		{
			// Inserts before the first entry with a longer countdown and after equal ones. This
			// order decides the order in which callbacks run within one Update.
			for (int i = 0; i <= this.intervals.Count; ++i)
				if (i == this.intervals.Count || firstDelay < this.countdowns [i])
				{
					this.countdowns.Insert(i, firstDelay);
					this.iterations.Insert(i, iterations);
					this.intervals.Insert(i, interval);
					this.items.Insert(i, item);
					this.callbacks.Insert(i, overrideCallback ?? this.defaultCallback);
					break;
				}
		} // Delay()

		public int GetItemCount()
		{
			return this.items.Count;
		} // GetItemCount()

		public void Clear()
		{
			this.countdowns.Clear();
			this.intervals.Clear();
			this.iterations.Clear();
			this.items.Clear();
			this.callbacks.Clear();
		} // Clear()
		
		public void Update(float deltaTime)
		{
			// Countdowns are reduced only after firing, so an entry fires on the first Update that
			// starts with its countdown at or below zero. For example, Delay(item, 1) with steps
			// of .6 goes 1, .4, -.2 and fires on the third Update.
			for (int i = 0; i < this.countdowns.Count; ++i)
			{
				while (iterations [i] > 0 && countdowns [i] <= 0f)
				{
					callbacks [i].Invoke(items [i]);
					// Adding the interval instead of resetting the countdown lets an entry fire
					// several times in one Update to catch up after a large deltaTime.
					countdowns [i] += intervals [i];
					iterations [i]--;
				} // while
				while (iterations [i] == -1 && countdowns [i] <= 0f)
				{
					callbacks[i].Invoke(items[i]);
					countdowns[i] += intervals[i];
				} // while
				if (iterations [i] == 0)
				{
					this.countdowns.RemoveAt(i);
					this.iterations.RemoveAt(i);
					this.intervals.RemoveAt(i);
					this.items.RemoveAt(i);
					this.callbacks.RemoveAt(i);
					// --i makes the loop revisit this slot, which now holds the next entry.
					--i;
				} // if
			} // for
			for (int i = 0; i < this.countdowns.Count; ++i)
				this.countdowns[i] -= deltaTime;
		} // Update()
	} // class
} // namespace
