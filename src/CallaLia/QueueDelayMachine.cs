/*
 * Calls back items in arrival order after one fixed delay, measured against its own clock, which
 * Update advances.
 */
namespace CallaLia
{
	using System;
	using System.Collections.Generic;

	public class QueueDelayMachine<T>
	{
		private float delay;
		private float time;
		private Action<T> defaultCallback;
		private Queue<float> dequeueTimes;
		private Queue<T> items;
		private Queue<Action<T>> callbacks;

		public QueueDelayMachine(float delay, Action<T> defaultCallback = null, int capacity = 0)
		{
			this.delay = delay;
			this.defaultCallback = defaultCallback;
			this.dequeueTimes = new Queue<float>(capacity);
			this.items = new Queue<T>(capacity);
			this.callbacks = new Queue<Action<T>>(capacity);
		} // QueueDelayMachine()

		public void Delay(T item, Action<T> overrideCallback = null)
		{
			// Every entry shares the same delay and time only grows, so due times stay in
			// nondecreasing order and Update need only check the head.
			this.dequeueTimes.Enqueue(time + this.delay);
			this.items.Enqueue(item);
			// A null override is stored as null and resolved to the default callback when the item
			// is dispatched.
			this.callbacks.Enqueue(overrideCallback);
		} // Delay()

		public int GetItemCount()
		{
			return this.items.Count;
		} // GetItemCount()
		
		public void Update(float deltaTime)
		{
			while (this.dequeueTimes.Count > 0 && this.dequeueTimes.Peek() <= this.time)
			{
				this.dequeueTimes.Dequeue();
				T item = this.items.Dequeue();
				Action<T> callback = this.callbacks.Dequeue();
				if (callback == null)
					this.defaultCallback(item);
				else
					callback(item);
			} // while
			// time advances after dispatch. With delay 1 and steps of .5, the item due at 1 fires
			// on the third Update.
			this.time += deltaTime;
		} // Update()
	} // class
} // namespace
