/*
 * Builds the road graph that cars drive on. TownViewWaypointBase counts the cars on a node, opens
 * and closes the node for others, and ramps its speed limit after it reopens; membership in
 * TownViewIntersection objects makes a car on one member count against all of them.
 * TownViewWaypoint adds typed nodes with outgoing Connections, keeps the back-references in
 * fromConnections in step with them, and picks a random free connection for a car, throttled per
 * node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace IdleRocket
{
	[ExecuteInEditMode]
	public class TownViewWaypoint : TownViewWaypointBase
	{
		private const float ARROW_LENGTH = 5;
		private const float ARROW_WIDTH = 2;

		private const float CROSS_SIZE = 4;

		private const float WAIT_DISTANCE = 20;


		public WaypointTypes WaypointType;

		public bool TeleportTo;
		public bool HideConnectionInEditor;

		public bool AddBetweenNext;

		public bool RemoveWaypoint;

		public bool FillBehind;

		public TownViewWaypoint[] Connections = new TownViewWaypoint[0];
		protected List<TownViewWaypoint> fromConnections = new List<TownViewWaypoint>();
		/// <summary>
		/// Snapshot of the targets registered at the last Refresh, used to remove this node from
		/// their fromConnections before the current ones are registered.
		/// </summary>
		private TownViewWaypoint[] lastConnections = new TownViewWaypoint[0];

		/// <summary>
		/// Seconds until this node answers GetNextWaypoint again.
		/// </summary>
		private float askDelay;
		private bool dontDestroy;


		protected override void Refresh()
		{
			base.Refresh();

			for(int i = 0; i < Connections.Length; i++)
			{
				if(Connections[i] == null)
				{
					// A single null makes the whole array be rebuilt without nulls.
					Connections = Connections.Where(x => x != null).ToArray();
					break;
				}
			}

			for(int i = 0; i < Intersections.Count; i++)
			{
				// Drops intersections that were destroyed or no longer list this node; i-- keeps
				// the index on the element that shifts into place.
				if(Intersections[i] == null || !Intersections[i].ContainsWaypoint( this ))
				{
					Intersections.RemoveAt(i);
					i--;
				}
			}

			for(int i = 0; i < lastConnections.Length; i++)
			{
				if(lastConnections[i] != null)
					lastConnections[i].fromConnections.Remove( this );
			}
			lastConnections = new TownViewWaypoint[Connections.Length];

			for(int i = 0; i < fromConnections.Count; i++)
			{
				if(fromConnections[i] == null)
				{
					fromConnections.RemoveAt(i);
					i--;
				}
			}
			for(int i = 0; i < Connections.Length; i++)
			{
				if(!Connections[i].fromConnections.Contains( this ))
					Connections[i].fromConnections.Add( this );
				lastConnections[i] = Connections[i];
			}
		}

		protected override void Update()
		{
			base.Update();
			{
				if(askDelay > 0)
					askDelay -= Time.deltaTime;
			}
		}

		protected virtual void OnDestroy()
		{
			dontDestroy = true;

			RemoveWaypoint = true;
			Update();
		}

		/// <summary>
		/// Parking makes a car wait and then leave in reverse; ParkingLot, ParkingIn and ParkingOut
		/// lower its speed; SwitchCarType gives it a new random type as it leaves.
		/// </summary>
		public enum WaypointTypes
		{
			Street,
			Parking,
			ParkingLot,
			ParkingIn,
			ParkingOut,
			SwitchCarType,
		}

		public void AddConnection(TownViewWaypoint waypoint)
		{
			List<TownViewWaypoint> list = new List<TownViewWaypoint>( Connections );
			// Duplicates are ignored; Refresh then registers the back-reference on the new target.
			if(list.Contains( waypoint ))
				return;
			list.Add( waypoint );
			Connections = list.ToArray();
			Refresh();
			Update();
		}

		public void RemoveConnection(TownViewWaypoint waypoint)
		{
			int index = -1;
			for(int i = 0; i < Connections.Length; i++)
			{
				if(Connections[i] == waypoint)
				{
					index = i;
					break;
				}
			}

			if(index == -1)
				return;

			List<TownViewWaypoint> list = new List<TownViewWaypoint>();
			for(int i = 0; i < Connections.Length; i++)
			{
				if(i != index)
					list.Add( Connections[i] );
			}
			waypoint.fromConnections.Remove( this );
			Connections = list.ToArray();
			Refresh();
			Update();
		}

		public TownViewWaypoint GetNextWaypoint(TownViewCar car, List<WaypointTypes> restrictedTypes = null)
		{
			// While throttled this returns null and the car retries on a later frame; each
			// answered request blocks the node for 0.2 s.
			if(askDelay > 0)
			{
				return null;
			}
			askDelay = 0.2f;

			// A connection counts as free when it is open or shares an intersection with the car's
			// current node, since the car's own claim has closed that intersection.
			List<TownViewWaypoint> free = Connections
				.Where(x => x.IsAvailable || x.IsWaypointOrIsInIntersectionWithWaypoint( car.CurWaypoint )).ToList();

			if(free.Count == 0)
			{
				return null;
			}
			if(restrictedTypes != null)
			{
				for(int i = 0; i < free.Count; i++)
				{
					for(int j = 0; j < restrictedTypes.Count; j++)
					{
						if(free[i].WaypointType == restrictedTypes[j])
						{
							// i-- re-checks the element that slides into the removed slot.
							free.RemoveAt(i);
							i--;
							break;
						}
					}
				}
			}
			if(free.Count == 0)
			{
				return null;
			}
			// Integer Random.Range, so every remaining connection is equally likely.
			int randomId = UnityEngine.Random.Range(0, free.Count);
			return free[randomId];
		}
	}


	public class TownViewWaypointBase : MonoBehaviour
	{
		/// <summary>
		/// Reset to 10000 by Refresh; set to 0 when the node reopens, then grows by
		/// lastAcceleration per second, so at 15 per second it reaches 7.5 after half a second.
		/// </summary>
		public float MaxSpeed { get; protected set; }

		public bool AlwaysAvailable;

		/// <summary>
		/// Cars currently claiming this node directly; an intersection's count includes cars
		/// claimed through any member.
		/// </summary>
		protected int connectedCount;

		public List<TownViewIntersection> Intersections = new List<TownViewIntersection>();

		private bool openSoon;
		private float openTimer;

		public bool IsAvailable = true;

		/// <summary>
		/// Capacity: Open does nothing at or above it and Close does nothing below it.
		/// </summary>
		public int MaxCarsOnNode = 1;

		/// <summary>
		/// Acceleration of the last car to claim this node, used for the speed ramp; 100 until a
		/// car connects.
		/// </summary>
		private float lastAcceleration = 100;


		protected virtual void Awake()
		{
			Refresh();
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Refresh()
		{
			MaxSpeed = 10000;
			IsAvailable = true;
			connectedCount = 0;
		}

		protected virtual void Update()
		{
			if(openSoon)
			{
				openTimer -= Time.deltaTime;
				// Reopens after the 0.3 s delay with the speed limit at zero.
				if(openTimer <= 0)
				{
					openSoon = false;
					IsAvailable = true;
					MaxSpeed = 0;
				}
			}

			MaxSpeed += Time.deltaTime * lastAcceleration;
		}

		public virtual void Open()
		{
			if(GetConnectedCount() >= MaxCarsOnNode)
			{
				return;
			}

			// A member can't reopen while any of its intersections is closed and not about to
			// open.
			for(int i = 0; i < Intersections.Count; i++)
			{
				if(!Intersections[i].CurrentlyFree())
					return;
			}

			openSoon = true;
			openTimer = 0.3f;
		}

		public virtual void Close()
		{
			if(AlwaysAvailable)
				return;
			if(GetConnectedCount() < MaxCarsOnNode)
				return;
			
			openSoon = false;
			IsAvailable = false;
		}

		public bool CurrentlyFree()
		{
			// Also true during the 0.3 s delay, so an intersection about to open lets its members
			// schedule their own opening.
			return IsAvailable || openSoon;
		}

		public virtual bool IsWaypointOrIsInIntersectionWithWaypoint(TownViewWaypoint waypoint, bool askedByIntersection = false)
		{
			if(waypoint == this)
				return true;
					
			if(!askedByIntersection)
			{
				for(int i = 0; i < Intersections.Count; i++)
				{
					if(Intersections[i].IsWaypointOrIsInIntersectionWithWaypoint( waypoint ))
						return true;
				}
			}
			
			return false;
		}

		public int GetConnectedCount()
		{
			// Occupancy is the highest of this node's count and its intersections' counts, so a
			// member of a busy intersection counts as busy; own 0 with intersection 1 gives 1.
			int max = connectedCount;
			for(int i = 0; i < Intersections.Count; i++)
				max = Mathf.Max(max, Intersections[i].GetConnectedCount());

			return max;
		}

		public virtual void ConnectCar(TownViewCar car)
		{
			connectedCount++;
			lastAcceleration = car.CurrentAcceleration;
			// Nodes inside an intersection leave closing to it; its Close cascades to every
			// member, this one included.
			if(Intersections.Count > 0)
			{
				for(int i = 0; i < Intersections.Count; i++)
				{
					Intersections[i].ConnectCar( car );
				}
				return;
			}
			Close();
		}

		public virtual void DisconnectCar(TownViewCar car)
		{
			// Mirrors ConnectCar: a member of an intersection reopens through the intersection's
			// Open cascade.
			connectedCount--;
			if(Intersections.Count > 0)
			{
				for(int i = 0; i < Intersections.Count; i++)
				{
					Intersections[i].DisconnectCar( car );
				}
				return;
			}
			if(AlwaysAvailable)
				return;
			Open();
		}
	}
}
