/*
 * View model for one layouted rocket component: its main image plus sub-part images placed at
 * named anchor slots. AddMatchingComponentPart keeps only parts whose slot exists in the layout
 * and sorts them into the background or foreground list by the slot's z value. Update does
 * nothing.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket {
	public class RocketVisualComponentContext : UpdatedContext {

		public class ComponentPartContext : Context
		{
			internal string effect;
			internal string state;
			internal string slotName;
			internal Vector2 anchor;

			private readonly Property<string> imageProperty = new Property<string>();
			private readonly Property<Vector3> positionProperty = new Property<Vector3>();

			public ComponentPartContext(ComponentVisualsDefinition.SubPart definition, Vector3 position)
			{
				// A missing effect or state falls back to Default or All.
				effect = definition.Effect??"Default";
				state = definition.State??"All";
				slotName = definition.AnchorSlot;
				anchor = definition.Anchor;
				Image = definition.Image;
				Position = position;
			}

			public string Image
			{
				get { return this.imageProperty.Value; }
				set { this.imageProperty.Value = value; }
			}

			public Vector3 Position
			{
				get { return this.positionProperty.Value; }
				set { this.positionProperty.Value = value; }
			}
		}
		/// <summary>
		/// Always reports initialized.
		/// </summary>
		public override bool Initialized {
			get {
				return true;
			}
		}


		/// <summary>
		/// Both lists exist from construction, so parts can be added without further setup.
		/// </summary>
		private readonly Property<Collection<ComponentPartContext>> backgroundPartsProperty =
			new Property<Collection<ComponentPartContext>>(new Collection<ComponentPartContext>());

		private readonly Property<Collection<ComponentPartContext>> foregroundPartsProperty =
			new Property<Collection<ComponentPartContext>>(new Collection<ComponentPartContext>());

		private readonly Property<string> imageProperty = new Property<string>();
		private ComponentVisualsDefinition.LayoutedPart layoutedDefinition;

		public RocketVisualComponentContext( ComponentVisualsDefinition.LayoutedPart layoutedDefinition) {

			this.layoutedDefinition = layoutedDefinition;
			this.Image = layoutedDefinition.Image;
		}
		public Collection<ComponentPartContext> BackgroundParts
		{
			get { return this.backgroundPartsProperty.Value; }
			set { this.backgroundPartsProperty.Value = value; }
		}

		public Collection<ComponentPartContext> ForegroundParts
		{
			get { return this.foregroundPartsProperty.Value; }
			set { this.foregroundPartsProperty.Value = value; }
		}

		public string Image
		{
			get { return this.imageProperty.Value; }
			set { this.imageProperty.Value = value; }
		}

		public void AddMatchingComponentPart(ComponentVisualsDefinition.SubPart definition)
		{
			// Parts whose anchor slot is not in the layout are silently skipped.
			if (this.layoutedDefinition.Slots.ContainsKey(definition.AnchorSlot))
			{
				var slotValue = this.layoutedDefinition.Slots[definition.AnchorSlot];
				// A negative z sends the part to the background list; zero or positive goes to the
				// foreground, e.g. z of -1 is background and 0 foreground. The slot vector also
				// becomes the part's position.
				if (slotValue.z < 0f)
				{
					this.BackgroundParts.Add(new ComponentPartContext(definition, slotValue));
				}
				else
				{
					this.ForegroundParts.Add(new ComponentPartContext(definition, slotValue));
				}
			}
		}


		public override void Update(float elapsed) {

		}
	}
}
