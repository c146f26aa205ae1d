namespace MelneDor.Common.Applications.Infrastructure.Helpers
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// This class allows you to specify how many
	/// elements can be held by the stack.
	/// When the maximum size is exceeded by the
	/// push operation, the bottom element is removed.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	[Serializable()]
	public class LimitedCapacityStack<T>
	{
		// Injected _limit value
		private int _limit;
		private LinkedList<T> _list;

		public int Count => this._list.Count;

		public LimitedCapacityStack(int maxSize)
		{
			this._limit = maxSize;
			this._list = new LinkedList<T>();
		}

		public void Push(T value)
		{
			if (this._list.Count == this._limit)
			{
				this._list.RemoveLast();
			}

			this._list.AddFirst(value);
		}

		public T Pop()
		{
			if (this._list.Count > 0)
			{
				var val = this._list.First.Value;
				this._list.RemoveFirst();
				return val;
			}

			throw (new InvalidOperationException("The Stack is empty"));
		}

		public T Peek()
		{
			if (this._list.Count > 0)
			{
				return this._list.First.Value;
			}

			throw (new InvalidOperationException("The Stack is empty"));
		}

		public void Clear()
		{
			this._list.Clear();
		}

		public bool IsTop(T value)
		{
			bool result = false;

			if (this.Count > 0)
			{
				result = this.Peek().Equals(value);
			}

			return result;
		}

		public bool Contains(T value)
		{
			bool result = false;

			if (this.Count > 0)
			{
				result = this._list.Contains(value);
			}

			return result;
		}

		public IEnumerator GetEnumerator()
		{
			return this._list.GetEnumerator();
		}
	}
}
