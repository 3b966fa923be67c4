/*
 * Holds event text and a resource list for data binding to the view. Its constructors either
 * create an empty ResourceListContext, take one supplied by the caller, or build one from a
 * structure and a collection of resource contexts. Update is empty, so nothing on this context
 * changes per frame.
 */
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class EventContext : Melnovia.UpdatedContext
    {
        #region Context Properties
        private readonly Property<string> eventTextProperty = new Property<string>();
        public string EventText
        {
            get { return this.eventTextProperty.Value; }
            set { this.eventTextProperty.Value = value; }
        }
        private readonly Property<ResourceListContext> resourceListProperty = new Property<ResourceListContext>();
        public ResourceListContext ResourceList
        {
            get { return this.resourceListProperty.Value; }
            set { this.resourceListProperty.Value = value; }
        }
        #endregion
        public EventContext()
        {
            ResourceList = new ResourceListContext();
        }

        /// <summary>
        /// The caller's ResourceListContext is stored as given, and the model argument is not read.
        /// </summary>
        public EventContext(string eventText, ResourceListContext resourceList, Structure model)
        {
            this.EventText = eventText;
            if (ResourceList == null)
            {
                ResourceList = new ResourceListContext();
            }
            this.ResourceList = resourceList;
        }

        /// <summary>
        /// Wraps the given resource contexts in a new ResourceListContext tied to the supplied
        /// structure.
        /// </summary>
        public EventContext(string eventText, Collection<ResourceContext> resourceList, Structure model)
        {
            this.EventText = eventText;
            this.ResourceList = new ResourceListContext(model, resourceList);
        }

        public override void Update(float elapsed)
        {
        }
    }
}
