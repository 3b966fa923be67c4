using System;
using System.Collections.Generic;
using System.Linq;
using Slash.Unity.DataBind.Core.Data;

namespace Melnovia
{
	/// <summary>
	/// Shows a list one page at a time: SelectableObjects holds the entries of the current page,
	/// pages count from 0. With a comparison the list is kept sorted by it (ties keep their order).
	/// </summary>
	public class PageSelectionContext<T> : Context
	{
		private readonly List<T> list;
		private readonly Comparison<T> comparison;
		private int pageSize;
		private int page;

		private readonly Property<Collection<T>> selectableObjectsProperty = new Property<Collection<T>>(new Collection<T>());

		/// <summary>
		/// Called after SelectableObjects was filled with a page.
		/// </summary>
		public Action OnPageChanged;

		public PageSelectionContext(List<T> list, int pageSize, Comparison<T> comparison = null)
		{
			this.list = list;
			this.pageSize = pageSize;
			this.comparison = comparison;
			sort();
		}

		public Collection<T> SelectableObjects
		{
			get { return this.selectableObjectsProperty.Value; }
		}

		/// <summary>
		/// Fills SelectableObjects with the current page, which is moved back onto the last page
		/// when the list got shorter.
		/// </summary>
		public void UpdateList()
		{
			page = Math.Max(0, Math.Min(page, pageCount() - 1));
			SelectableObjects.Clear();
			foreach (var entry in list.Skip((int)Math.Min((long)page * pageSize, int.MaxValue)).Take(pageSize))
			{
				SelectableObjects.Add(entry);
			}
			if (OnPageChanged != null)
			{
				OnPageChanged();
			}
		}

		public void SortList()
		{
			sort();
			UpdateList();
		}

		public void SetPageSize(int pageSize)
		{
			this.pageSize = pageSize;
			UpdateList();
		}

		public void SetPage(int page)
		{
			this.page = page;
			UpdateList();
		}

		private int pageCount()
		{
			return list.Count == 0 ? 1 : (list.Count - 1) / pageSize + 1;
		}

		private void sort()
		{
			if (comparison == null)
			{
				return;
			}
			var sorted = list.OrderBy(entry => entry, Comparer<T>.Create(comparison)).ToList();
			list.Clear();
			list.AddRange(sorted);
		}
	}
}
