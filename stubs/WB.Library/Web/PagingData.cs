// Stand-in for the host SDK's helpers of list pages: a list cut into pages, and a text cut at a
// separator.
using System;
using System.Collections.Generic;

namespace WB.Utility
{
	public class PagingData
	{
		private readonly object[] items;
		private readonly int pageSize;

		public PagingData(object[] items, int pageSize)
		{
			this.items = items ?? new object[0];
			// A page size of 0 (an empty list shown whole) is one page.
			this.pageSize = Math.Max(1, pageSize);
		}

		/// <summary>The number of pages; 1 for an empty list.</summary>
		public int PageCount { get { return Math.Max(1, (items.Length + pageSize - 1) / pageSize); } }

		/// <summary>The page GetPage gave last, from 0.</summary>
		public int Position { get; private set; }

		public bool HasNext { get { return Position < PageCount - 1; } }

		public bool HasPrevious { get { return Position > 0; } }

		/// <summary>The number of items on the page GetPage gave last.</summary>
		public int PageItemsCount { get; private set; }

		/// <summary>The items of a page, from 0.</summary>
		public object[] GetPage(int page)
		{
			Position = page;
			List<object> list = new List<object>();
			for (int i = page * pageSize; i < items.Length && i < (page + 1) * pageSize; i++)
				list.Add(items[i]);
			PageItemsCount = list.Count;
			return list.ToArray();
		}
	}

	public class Splitter
	{
		private readonly string text;

		public Splitter(string text)
		{
			this.text = text;
		}

		/// <summary>The pieces of the text between the separators.</summary>
		public string[] GetContent(string separator)
		{
			return text.Split(new[] { separator }, StringSplitOptions.None);
		}
	}
}
