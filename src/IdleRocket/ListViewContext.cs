/*
 * Bindable heading and row list for a list screen. The heading is set at construction, ListEntries
 * stays null until it is assigned, and Update does nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;

namespace IdleRocket
{
	public class ListViewContext : UpdatedContext
	{
		public ListViewContext(String heading)
		{
			this.Heading = heading;

		}

		private readonly Property<string> headingProperty = new Property<string>();

		public string Heading
		{
			get { return this.headingProperty.Value; }
			set { this.headingProperty.Value = value; }
		}

		/// <summary>
		/// Items added to an existing List do not pass through the setter. Assign a new list when
		/// the change has to go through the property.
		/// </summary>
		private readonly Property<List<ListEntryContext>> listEntriesProperty =
			new Property<List<ListEntryContext>>();

		public List<ListEntryContext> ListEntries
		{
			get { return this.listEntriesProperty.Value; }
			set { this.listEntriesProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
		}
	}												
}
