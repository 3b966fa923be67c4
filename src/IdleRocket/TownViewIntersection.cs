/*
 * Groups child waypoints into one node so they share occupancy: a member that gains a car forwards
 * it here, and the intersection's Open and Close cascade back to every member. Refresh rebuilds
 * the member list from the children and keeps each member's Intersections list pointing back here,
 * and those links are removed again on destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace IdleRocket
{
	[ExecuteInEditMode]
	public class TownViewIntersection : TownViewWaypointBase
	{
		public List<TownViewWaypointBase> Waypoints = new List<TownViewWaypointBase>();
		/// <summary>
		/// Mirror of Waypoints for constant-time lookups in ContainsWaypoint.
		/// </summary>
		protected HashSet<TownViewWaypointBase> waypointSet = new HashSet<TownViewWaypointBase>();

		protected int lastChildCount;


		protected override void Refresh()
		{
			base.Refresh();
			// Unlinks from the old members before the list is cleared, so children removed since
			// the last refresh lose their reference.
			RemoveReferencesToIntersection();
			Waypoints.Clear();
			waypointSet.Clear();

			for(int i = 0; i < transform.childCount; i++)
			{
				TownViewWaypointBase wP = transform.GetChild(i).GetComponent<TownViewWaypointBase>();
				if(wP == null)
					continue;
				Waypoints.Add(wP);
				waypointSet.Add(wP);
				if(!wP.Intersections.Contains(this))
					wP.Intersections.Add(this);
			}
			lastChildCount = transform.childCount;
		}

		protected void RemoveReferencesToIntersection()
		{
			for(int c = 0; c < Waypoints.Count; c++)
			{
				if(Waypoints[c].Intersections.Contains( this ))
				{
					Waypoints[c].Intersections.Remove( this );
				}
			}
		}

		protected virtual void OnDestroy()
		{
			RemoveReferencesToIntersection();
		}
			
		public bool ContainsWaypoint(TownViewWaypointBase waypoint)
		{
			if(waypointSet.Contains( waypoint ))
				return true;
			return false;
		}

		public override bool IsWaypointOrIsInIntersectionWithWaypoint(TownViewWaypoint waypoint, bool askedByIntersection = false)
		{
			if(ContainsWaypoint( waypoint ))
				return true;
			
			if(base.IsWaypointOrIsInIntersectionWithWaypoint( waypoint, askedByIntersection ))
				return true;
			
			// Only a top-level intersection, or one asked by a parent, descends into its members;
			// members are asked with true so they don't climb back up, which keeps the search from
			// looping.
			if(Intersections.Count == 0 || askedByIntersection)
			{
				for(int i = 0; i < Waypoints.Count; i++)
				{
					if(Waypoints[i].IsWaypointOrIsInIntersectionWithWaypoint( waypoint, true ))
					{
						return true;
					}
				}
			}
			return false;
		}

		protected override void Update()
		{
			base.Update();
		}

		public override void Open()
		{
			base.Open();
			for(int i = 0; i < Waypoints.Count; i++)
			{
				Waypoints[i].Open();
			}
		}

		public override void Close()
		{
			base.Close();
			for(int i = 0; i < Waypoints.Count; i++)
			{
				Waypoints[i].Close();
			}
		}
	}
}
