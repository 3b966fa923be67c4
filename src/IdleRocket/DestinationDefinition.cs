/*
 * Holds destination data whose durations and incomes are stored raw and scaled on every read by
 * remotely configured factors. Durations are multiplied by GlobalDurationFactor. Money, Science
 * and Income are multiplied by a per-tier factor that is parsed once from a semicolon-separated
 * remote string and cached in a static array shared by all destinations. CloneForMission copies a
 * destination into a mission variant and divides those factors back out, so that the clone stores
 * raw values.
 */
using System;
using Melnovia;
using UnityEngine;

namespace IdleRocket
{
	public class DestinationDefinition
	{
		public string DestinationId;
		public string Title;
		public string LandingAnim;
		public string BackgroundAnimId;
		public string EventId;
		public string FlightStateDefinitionId;
		public int Tier;

		public double GlobalDurationFactor { get
		{
			double value = Constants.Instance.GetRemoteDouble("GlobalDurationFactor");
			// A zero or negative remote value falls back to 1, so durations are never scaled to
			// zero or flipped in sign.
			return value <= 0 ? 1 : value;
		}}

		private double minDuration;
		public double MinDuration { get { return minDuration * GlobalDurationFactor; } set { minDuration = value; } }

		private double maxDuration;
		public double MaxDuration { get { return maxDuration * GlobalDurationFactor; } set { maxDuration = value; } }
		
		public double AccelerationPhaseStart = 0.4;
		public double DecelerationPhaseStart = 0.8;
		
		public double Factor;
		public string IncomeType;

		private static double[] GlobalIncomeFactors;
		
		public double GlobalIncomeFactor { get
		{
			// The factors are parsed on the first read by any destination and then kept for the
			// process, so later changes to the remote string are not seen.
			if (GlobalIncomeFactors == null)
			{

				string StringFactors = Constants.Instance.GetRemoteString("GlobalIncomeFactorString");
				
				string[] parts = StringFactors.Split(';');
				
				GlobalIncomeFactors = new double[parts.Length];
				
				for (int i = 0 ; i < GlobalIncomeFactors.Length; i++)
				{
					// Every part must be a number double.Parse accepts under the current culture,
					// or this throws on the first read.
					GlobalIncomeFactors[i] = double.Parse(parts[i]);
				}				
			}


			// A tier outside the list uses the last factor. With "1;2;5", tier 1 gives 2 while
			// tier 7 or -1 gives 5.
			if (Tier >= 0 && Tier < GlobalIncomeFactors.Length)
			{
				return GlobalIncomeFactors[Tier];
			}
			else
			{
				return GlobalIncomeFactors[GlobalIncomeFactors.Length-1];
			}
		}}

		private double money;
		public double Money { get { return money * GlobalIncomeFactor; } set { money = value;}}
		private double science;
		public double Science { get { return science * GlobalIncomeFactor; } set { science = value; }}
		private double income;
		public double Income { get { return income * GlobalIncomeFactor; } set { income = value; }}

		public double Distance;
		public string TargetGraphic;
		public string MapDiscoveredGraphic;
		public string MapUndiscoveredGraphic;
		public string GroundGraphic;
		public string DestinationType;
		
		public string[] NextDestinationIDs;

		public bool IsMission;

		public static DestinationDefinition CloneForMission(DestinationDefinition original)
		{
			return new DestinationDefinition
			{
				DestinationId = original.DestinationId,
				Title = original.Title,
				BackgroundAnimId = original.BackgroundAnimId,
				EventId = original.EventId,
				FlightStateDefinitionId = original.FlightStateDefinitionId,
				Tier = original.Tier,
				MinDuration = original.MinDuration / original.GlobalDurationFactor,
				MaxDuration = original.MaxDuration / original.GlobalDurationFactor,
				AccelerationPhaseStart = original.AccelerationPhaseStart,
				DecelerationPhaseStart = original.DecelerationPhaseStart,
				Factor = original.Factor,
				IncomeType = original.IncomeType,
				Money = original.Money / original.GlobalIncomeFactor,
				Science = original.Science / original.GlobalIncomeFactor,
				Distance = original.Distance,
				TargetGraphic = original.TargetGraphic,
				MapDiscoveredGraphic = original.MapDiscoveredGraphic,
				MapUndiscoveredGraphic = original.MapUndiscoveredGraphic,
				GroundGraphic = original.GroundGraphic,
				DestinationType = original.DestinationType,
				NextDestinationIDs = null,
				IsMission = true
			};
		}
	}
}
