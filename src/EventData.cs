/*
 * Plain data for events, fields only: an event points to its event type by id and carries
 * string-to-string rewards, and a type describes its structure and text.
 */
using System.Collections.Generic;
using Melnovia;

public class EventDefinition
{
	public string EventTypeId;
	public string PodId;
	public Dictionary<string, string> Rewards;
}

public class EventTypeDefinition
{
	public string StructureId;
	public string DefaultCharacter;
	public string Title;
	public string Description;

	public string ShortDescription;
	public string EventInformationCharacter;
	public string StructureModel;
	public string EventMission;
}
