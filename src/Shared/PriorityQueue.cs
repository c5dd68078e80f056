using Priority_Queue;

namespace Seltalia.Shared
{
	/// <summary>
	/// Queue ordered by ascending priority; items of equal priority leave in the order they came.
	/// </summary>
	public class PriorityQueue<T> : SimplePriorityQueue<T>
	{
		public void Add(T item, float priority)
		{
			Enqueue(item, priority);
		}

		public T Pop()
		{
			return Dequeue();
		}

		public T Peek()
		{
			return First;
		}

		/// <summary>
		/// Sets a new priority; false when the item is not queued.
		/// </summary>
		public bool Update(T item, float priority)
		{
			return TryUpdatePriority(item, priority);
		}

		public void AddOrUpdate(T item, float priority)
		{
			if (!TryUpdatePriority(item, priority)) Enqueue(item, priority);
		}
	}
}
