/*
 * Intersection whose members are set by hand in Waypoints rather than taken from child objects;
 * Refresh undoes the base class's child-based registration and registers the kept list instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace IdleRocket
{
	[ExecuteInEditMode]
	public class TownViewIntersectionManual : TownViewIntersection
	{
		protected int lastWaypointCount;


		protected override void Refresh()
		{
			// Copied first because base.Refresh clears and refills this same list with children.
			List<TownViewWaypointBase> lastWaypoints = new List<TownViewWaypointBase>( Waypoints );

			base.Refresh();
			RemoveReferencesToIntersection();
			Waypoints = lastWaypoints;

			waypointSet.Clear();
			for(int i = 0; i < Waypoints.Count; i++)
			{
				waypointSet.Add( Waypoints[i] );
				if(!Waypoints[i].Intersections.Contains( this ))
					Waypoints[i].Intersections.Add( this );
			}
			lastWaypointCount = Waypoints.Count;
		}

		protected override void Update()
		{
			base.Update();
		}
	}
}
