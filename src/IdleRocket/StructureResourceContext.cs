/*
 * Shows a resource with a maximum and keeps its amount and percent in step with the entry of the
 * same name in a Structure.
 */
using UnityEngine;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	public class StructureResourceContext :  ResourceContext
	{
		readonly Slash.Unity.DataBind.Core.Data.DoubleProperty maxProperty = new Slash.Unity.DataBind.Core.Data.DoubleProperty(); 
		readonly Slash.Unity.DataBind.Core.Data.BoolProperty maxIsDisplayedProperty = new Slash.Unity.DataBind.Core.Data.BoolProperty();
		private Structure structure;

		/// <summary>
		/// The base gets no amount or percent, so it hides both; the percent flag is then switched
		/// back on.
		/// </summary>
		public StructureResourceContext(Structure structure, string icon, string resourceName, double  max) : base ( icon, resourceName) {
			this.structure = structure;
			Icon = icon;
			Max = max;
			IconIsDisplayed = true;
			PercentIsDisplayed = true;
			MaxIsDisplayed = true;
		}

		public double Max {
			get { return maxProperty.Value; }
			set { maxProperty.Value = value; }
		}

		public bool MaxIsDisplayed {
			get { return maxIsDisplayedProperty.Value; }
			set { maxIsDisplayedProperty.Value = value; }
		}

		/// <summary>
		/// Name must stay a key of StructureResources. Base Update is not called, so the flags set
		/// in the constructor persist and the amount stays hidden.
		/// </summary>
		public override void Update (float elapsed)
		{
			Percent = structure.StructureResources [Name].Percent;
			Amount = structure.StructureResources [Name].Current;
		}
		
	}
}
