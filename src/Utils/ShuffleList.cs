using System.Collections.Generic;
using Dordevel.Helpers.Extensions;

namespace Utils
{
	/// <summary>
	/// The items in an order shuffled once, when the list is made.
	/// </summary>
	public class ShuffleList<T>
	{
		private readonly List<T> items;

		public ShuffleList(IEnumerable<T> items)
		{
			this.items = new List<T>(items);
			this.items.Shuffle();
		}

		public int Count => items.Count;
		public T this[int index] => items[index];
	}
}
