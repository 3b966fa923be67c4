/*
 * Holds a structure's unlock price, its name and whether it can be bought, as data-bind properties
 * for a view. The constructor and Update leave all three values untouched, so they change only
 * through the public setters.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class UnlockStructureContext : UpdatedContext
    {
		#region Properties

		/// <summary>
		/// Each property reads and writes its backing bind property, so views bound to it follow
		/// changes made through the setter.
		/// </summary>
		public double Price
		{
			get
			{
				return this.priceProperty.Value;
			}
			set
			{
				this.priceProperty.Value = value;
			}
		}

		public string StructureName
		{
			get
			{
				return this.structureNameProperty.Value;
			}
			set
			{
				this.structureNameProperty.Value = value;
			}
		}

		public bool CanBuy
		{
			get
			{
				return this.canBuyProperty.Value;
			}
			set
			{
				this.canBuyProperty.Value = value;
			}
		}

		#endregion Properties

		private Structure structure;

		private StructureContext structureContext;

		private readonly DoubleProperty priceProperty = new DoubleProperty();

		private readonly Property<string> structureNameProperty = new Property<string>();

		private readonly BoolProperty canBuyProperty = new BoolProperty();

		public UnlockStructureContext(Structure structure, StructureContext structureContext)
		{
		}

		#region Context implementation

        public override void Update(float elapsed)
        {
        }

		#endregion Context implementation
    }
}
