/*
 * Data for the flight view: a start and end colour for a region gradient, and per-state height
 * range, duration, resource multipliers, rocket animation and rewards.
 */
using System.Collections.Generic;
using Melnovia;
using UnityEngine;

namespace IdleRocket
{
	public class FlightRegionGradientDefinition
    	{
    		public Color StartColor;
    		public Color EndColor;
    	}
}

namespace IdleRocket
{
	public class FlightStateDefinition
	{
		public string StateName;
		public double StartHeight;
		public double EndHeight;
		public Dictionary<string, double> ResourceMultipliers;
		public double Duration;

		public string RocketAnimation;
		public Dictionary<string, double> Rewards;

		public FlightStateDefinition()
		{
		}
		/// <summary>
		/// Only the fields are copied. ResourceMultipliers and Rewards are dictionary references,
		/// so changes made through the copy also show in the original.
		/// </summary>
		public FlightStateDefinition(FlightStateDefinition state)
		{

			StateName = state.StateName;
			StartHeight = state.StartHeight;
			EndHeight = state.EndHeight;
			Duration = state.Duration;
			ResourceMultipliers = state.ResourceMultipliers;
			RocketAnimation = state.RocketAnimation;
			Rewards = state.Rewards;
		}
	}
}
