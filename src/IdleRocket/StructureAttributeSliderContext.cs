using System.Collections.Generic;
using System.Linq;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	/// <summary>
	/// Builds one bound resource context for each resource key of a structure and ticks them. A key
	/// with no ResourceDefinition is skipped, so the collection can be shorter than the structure's
	/// resource map. The constructor passes each entry's icon, id and current Total. Update
	/// forwards the elapsed time to every entry.
	/// </summary>
	public class StructureAttributeSliderContext : UpdatedContext
	{
        private Structure structure;
		private readonly Property<Collection<StructureResourceContext>> structureResourcesProperty = new Property<Collection<StructureResourceContext>>(new Collection<StructureResourceContext>());

        public StructureAttributeSliderContext(Structure structure)
        {
            this.structure = structure;        

            // Copies the keys into a list so they can be indexed while the entries are built.
            List<string> tempIDList = structure.StructureResources.Keys.ToList();

            for (int i = 0; i < tempIDList.Count; i++)
            {
                ResourceDefinition rd = Definitions.GetResourceDefinition(tempIDList[i]);
                if (rd != null)
                {
                    this.StructureResources.Add(new StructureResourceContext(structure, rd.Icon, tempIDList[i], structure.StructureResources[tempIDList[i]].Total));                    
                }
            }
        }

		public Collection<StructureResourceContext> StructureResources
		{
            get { return this.structureResourcesProperty.Value; }
            set { this.structureResourcesProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
            for (int i = 0; i < StructureResources.Count; i++ )
            {
                StructureResources[i].Update(elapsed);
            }
		}
	}
}
