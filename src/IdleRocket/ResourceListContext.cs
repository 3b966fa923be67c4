/*
 * Wraps a bindable collection of resource contexts together with the Structure it belongs to, so a
 * view can bind to the whole list. Clear and Add change that collection in place, and Update does
 * nothing.
 */
using UnityEngine;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;

namespace IdleRocket
{
	public class ResourceListContext : UpdatedContext
	{
		public Structure model;
		readonly Slash.Unity.DataBind.Core.Data.Property<Collection<ResourceContext>> resourceListProperty = new Slash.Unity.DataBind.Core.Data.Property<Collection<ResourceContext>>();  

		public ResourceListContext(){
			ResourceContexts = new Collection<ResourceContext>();
		}

		/// <summary>
		/// Takes its collection and model from another instance.
		/// </summary>
		public ResourceListContext(ResourceListContext rlc){
			ResourceContexts = rlc.ResourceContexts;
			model = rlc.model;
		}

		/// <summary>
		/// With the default list of null, ResourceContexts stays null, so a collection must be
		/// assigned before Clear or Add is called.
		/// </summary>
		public ResourceListContext(Structure model, Collection<ResourceContext> list = null){
			ResourceContexts = list;
			this.model = model;
		}

		public override bool Initialized {
			get {
				return true;
			}
		}

		public Collection<ResourceContext> ResourceContexts
		{
			get { return resourceListProperty.Value; }
			set { resourceListProperty.Value = value; }
		}

		public void Clear(){
			ResourceContexts.Clear();
		}

		public void Add(ResourceContext resource){
			ResourceContexts.Add(resource);
		}

		public override void Update (float elapsed)
		{
		}
	}
}
