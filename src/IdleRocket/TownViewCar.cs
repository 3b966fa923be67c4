/*
 * Drives one UI car image along a graph of TownViewWaypoint nodes. Each frame Update derives a
 * speed limit from the car type, from reversing and parking-lot rules and from the target node's
 * own ramping limit, then moves toward that target. On arrival it asks the node for a random free
 * connection, and SetCurWaypoint moves the occupancy claim from the old node to the new one.
 * Parking nodes hold the car for a random wait, then bar it from entering another spot until it is
 * back on the street. Distance per frame is scaled by the size TownViewScaler gave the image, so
 * speed follows the town's zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityEngine.UI;


namespace IdleRocket
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Image))]
	[RequireComponent(typeof(CanvasLayerSetter))]
	public class TownViewCar : MonoBehaviour
	{
		/// <summary>
		/// Distance in local units at which the car counts as having reached its target.
		/// </summary>
		public const float CLOSE_DISTANCE = 3f;

		/// <summary>
		/// Bounds in seconds for the random wait at a Parking node.
		/// </summary>
		public const float PARKING_MIN_TIME = 10;
		public const float PARKING_MAX_TIME = 60;

		public CarDefinition[] CarTypes;
		public TownViewWaypoint CurWaypoint;

		public bool RandomStartType = true;
		public bool Stop = true;


		private TownViewScaler townViewScaler;
		private RectTransform rectTransform;

		private Image image;

		/// <summary>
		/// Index into CarTypes; the array must be non-empty, since every frame indexes it.
		/// </summary>
		private int curCarType;
		private float scaleMultiplierX;

		/// <summary>
		/// The node the car came from; Parking or ParkingOut here means the car is reversing.
		/// </summary>
		private TownViewWaypoint lastWaypoint;

		/// <summary>
		/// Set on arrival while a next node is requested; while it holds, speed and carried
		/// distance are zeroed so the car stands still.
		/// </summary>
		private bool hadStopped;
		/// <summary>
		/// Seconds still to wait at a Parking node; counted down only once the car has arrived
		/// there.
		/// </summary>
		private float waitingTime;

		/// <summary>
		/// True from entering a Parking node until the car reaches a node outside the parking
		/// types; while set, Parking and ParkingIn targets are refused.
		/// </summary>
		private bool parkingOut;
		private bool isMovingBackward;

		/// <summary>
		/// Overshoot carried into the next target so movement isn't lost when a target is reached
		/// mid-step.
		/// </summary>
		private float distanceLeft;
		private Vector2 curDirection = Vector2.zero;


		/// <summary>
		/// Values from the last frame that moved the car, compared on arrival to decide whether the
		/// flip and sprite need updating.
		/// </summary>
		private bool lastTickMovingBackward;
		private float lastTickScaleMultiplierX;
		private TownViewWaypoint lastTickWaypoint;



		public float CurrentAcceleration { get; protected set; }
		public float CurrentMaxSpeed { get; protected set; }
		public float CurrentSpeed { get; protected set; }

		private void Awake()
		{
			rectTransform = transform as RectTransform;
			image = GetComponent<Image>();

			FindTownViewScaler();

			if(CurWaypoint != null)
			{
				// Claiming the starting node marks it occupied, so other cars treat it as taken.
				CurWaypoint.ConnectCar(this);
				lastTickWaypoint = CurWaypoint;
			}

			SetRandomType();
		}

		private void FindTownViewScaler()
		{
			if(townViewScaler != null)
				return;
			
			// Walks up the parents until one carries a TownViewScaler; if none does, the field
			// stays null and Update tries again.
			Transform t = transform.parent;
			do
			{
				if(t == null)
					break;
				townViewScaler = t.GetComponent<TownViewScaler>();
				t = t.parent;
			}
			while(townViewScaler == null);
		}

		private void Update()
		{
			// Reversing out of a spot is detected from the previous node, not the current one.
			isMovingBackward = lastWaypoint != null && ( lastWaypoint.WaypointType == TownViewWaypoint.WaypointTypes.Parking || lastWaypoint.WaypointType == TownViewWaypoint.WaypointTypes.ParkingOut );

			CurrentAcceleration = CarTypes[curCarType].Acceleration;
			CurrentMaxSpeed = CarTypes[curCarType].MaxSpeed;
			// Each rule below can only lower the limits through Mathf.Min, so the tightest
			// applies; with the defaults, reversing inside a lot gives acceleration 5 and max
			// speed 20.
			if(isMovingBackward)
			{
				CurrentAcceleration = Mathf.Min(CurrentAcceleration, CarTypes[curCarType].AccelerationBackward);
				CurrentMaxSpeed = Mathf.Min(CurrentMaxSpeed, CarTypes[curCarType].MaxSpeedBackward);
			}
			if(CurWaypoint.WaypointType == TownViewWaypoint.WaypointTypes.ParkingLot 
				|| CurWaypoint.WaypointType == TownViewWaypoint.WaypointTypes.ParkingIn 
				|| CurWaypoint.WaypointType == TownViewWaypoint.WaypointTypes.ParkingOut)
			{
				CurrentAcceleration = Mathf.Min(CurrentAcceleration, CarTypes[curCarType].AccelerationParkingLot);
				CurrentMaxSpeed = Mathf.Min(CurrentMaxSpeed, CarTypes[curCarType].MaxSpeedParkingLot);
			}
			// The node's limit drops to 0 when it reopens and then ramps up, so a car following
			// another into a freed node starts slowly.
			CurrentMaxSpeed = Mathf.Min(CurrentMaxSpeed, CurWaypoint.MaxSpeed);

			Vector2 direction = CurWaypoint.transform.position - transform.position;

			// Distance to target in local units
			float distance = Vector2.Distance(Vector2.zero, direction);

			// Normalized direction to target
			curDirection = direction;
			curDirection.Normalize();

			CurrentSpeed += Time.deltaTime * CurrentAcceleration;
			CurrentSpeed = Mathf.Min(CurrentSpeed, CurrentMaxSpeed);
			if(hadStopped)
			{
				distanceLeft = 0;
				CurrentSpeed = 0;
			}

			if(townViewScaler == null)
			{
				FindTownViewScaler();
			}
			// sizeDelta.x from TownViewScaler is preferredWidth × BuildingsScaleFactor × further
			// multipliers, so this ratio equals those multipliers; width 60 from preferredWidth
			// 100 and factor 0.5 gives 1.2.
			float localUnitsPerScreenPixel = rectTransform.sizeDelta.x / (image.preferredWidth * townViewScaler.BuildingsScaleFactor);
			float localDistance = localUnitsPerScreenPixel * Time.deltaTime * CurrentSpeed + distanceLeft;
			// Clamps the step to the target and stores the excess: with distance 2 and a step of
			// 5, distanceLeft becomes 3 and the car moves exactly 2.
			distanceLeft = Mathf.Max(0, localDistance - distance);
			localDistance -= distanceLeft;
			Vector2 toMove = curDirection * localDistance;

			if(distance < CLOSE_DISTANCE || (distance < localDistance))
			{
				// While parked, or when no next node is free, the car stays put and retries next
				// frame; the last-tick values are left unchanged.
				if(!AskForNextWaypoint())
					return;
				// Runs the frame again toward the new target so curDirection points at it before
				// the flip and sprite are chosen; a teleport target lies at distance zero, so the
				// nested call can arrive and ask onward at once.
				Update();

				// Flip sign from the heading: (1,1) gives -1, (1,-1) gives 1, (-1,-1) gives -1.
				scaleMultiplierX = ( curDirection.x > 0 ? -1 : 1 ) * ( curDirection.y > 0 ? 1 : -1 );

				if(scaleMultiplierX != lastTickScaleMultiplierX || isMovingBackward != lastTickMovingBackward)
				{
					transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * scaleMultiplierX, Mathf.Abs(transform.localScale.y));
					// Heading upward shows the back sprite and downward the front, inverted while
					// reversing.
					image.sprite = (isMovingBackward ? -1 : 1) * curDirection.y > 0 ? CarTypes[curCarType].CarBack : CarTypes[curCarType].CarFront;
				}
				return;
			}
			else
			{
				hadStopped = false;
				transform.Translate(toMove);
			}

			lastTickMovingBackward = isMovingBackward;
			lastTickScaleMultiplierX = scaleMultiplierX;
			lastTickWaypoint = CurWaypoint;
		}

		public bool GetNextWaypoint()
		{
			// Also yields false when the node returns null, which happens while it is throttled or
			// when no connection is free.
			if(CurWaypoint == null || CurWaypoint.Connections.Length == 0)
				return false;
			TownViewWaypoint next;
			// A car leaving a parking spot must not pick another spot.
			if(parkingOut)
			{
				next = CurWaypoint.GetNextWaypoint(this, new List<TownViewWaypoint.WaypointTypes>(){ TownViewWaypoint.WaypointTypes.Parking, TownViewWaypoint.WaypointTypes.ParkingIn });
			}
			else
			{
				next = CurWaypoint.GetNextWaypoint(this);
			}
			if(next == null)
				return false;
			
			return SetCurWaypoint(next);
		}

		public bool AskForNextWaypoint()
		{
			// Waiting also drops carried overshoot, so the car doesn't jump when it leaves.
			if(waitingTime > 0)
			{
				distanceLeft = 0;
				waitingTime -= Time.deltaTime;
				return false;
			}
			// Stays set if no next node is found, keeping the car at rest; SetCurWaypoint clears
			// it on success.
			hadStopped = true;
			return GetNextWaypoint();
		}

		public void SetRandomType()
		{
			// Integer Random.Range excludes the upper bound, giving any index from 0 to Length-1.
			curCarType = UnityEngine.Random.Range(0, CarTypes.Length);
			image.sprite = (isMovingBackward ? -1 : 1) * curDirection.y > 0 ? CarTypes[curCarType].CarBack : CarTypes[curCarType].CarFront;
		}

		public bool SetCurWaypoint(TownViewWaypoint next)
		{
			// A SwitchCarType node changes the car's look as the car leaves it.
			switch(CurWaypoint.WaypointType)
			{
				case TownViewWaypoint.WaypointTypes.SwitchCarType:
					SetRandomType();
					break;
			}

			hadStopped = false;

			// The old node is released before the new one is claimed; both keep a car count that
			// opens and closes them.
			lastWaypoint = CurWaypoint;
			CurWaypoint.DisconnectCar(this);
			next.ConnectCar(this);
			CurWaypoint = next;
			lastTickWaypoint = CurWaypoint;

			// parkingOut ends once the car reaches a node outside all four parking types.
			if(parkingOut && CurWaypoint.WaypointType != TownViewWaypoint.WaypointTypes.Parking 
				&& CurWaypoint.WaypointType != TownViewWaypoint.WaypointTypes.ParkingLot 
				&& CurWaypoint.WaypointType != TownViewWaypoint.WaypointTypes.ParkingOut
				&& CurWaypoint.WaypointType != TownViewWaypoint.WaypointTypes.ParkingIn)
				parkingOut = false;

			if(CurWaypoint.TeleportTo)
				transform.position = CurWaypoint.transform.position;

			switch(CurWaypoint.WaypointType)
			{
				case TownViewWaypoint.WaypointTypes.Parking:
					// Float Random.Range, so any wait from 10 to 60 seconds.
					waitingTime = UnityEngine.Random.Range(PARKING_MIN_TIME, PARKING_MAX_TIME);
					parkingOut = true;
					break;
			}

			return true;
		}

		/// <summary>
		/// Per-type sprites and limits; the backward and parking-lot values only take effect where
		/// they are lower than the normal ones.
		/// </summary>
		[System.Serializable]
		public class CarDefinition
		{
			public Sprite CarFront;
			public Sprite CarBack;

			public float Acceleration = 15;
			public float MaxSpeed = 45;

			public float AccelerationBackward = 5;
			public float MaxSpeedBackward = 20;

			public float AccelerationParkingLot = 8;
			public float MaxSpeedParkingLot = 25;


		}
	}
}
