/*
 * Plain display data for a resource: icon, colour, title and description.
 */
using UnityEngine;
using Melnovia;

namespace IdleRocket
{
	public class ResourceDefinition
	{
		public string Icon;
		public string Color;
		public string Title;
		public string Description;
	}
}
