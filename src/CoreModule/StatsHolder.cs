/*
 * Applies per-stat levels to vehicle stats in place. Each level scales its stats by a fixed
 * percentage per point, and extra fields are touched only when the stats object is a basic or
 * flight subtype.
 */
using System;
using System.Collections.Generic;
using PetKar.Entities;
using PetKar.Interfaces;

namespace PetKar.CoreModule
{
  class StatsHolder : IStatModifier
  {
    public Dictionary<StatType, int> Stats { get; } = new Dictionary<StatType, int>();
    
    public void Modify(BaseVehicleStats stats)
    {
      BasicVehicleStats basicStats = (stats as BasicVehicleStats);
      FlightVehicleStats flightStats = (stats as FlightVehicleStats);
      
      // Because values are multiplied in place, a second Modify call compounds: TopSpeed level 3
      // gives 1.3 after one call and 1.69 after two.
      foreach (KeyValuePair<StatType, int> kvp in Stats)
      {
        switch (kvp.Key)
        {
          case StatType.TopSpeed:
            // Example: TopSpeed level 3 scales TopSpeed by 1.3 and, for flight stats,
            // MaxAscendRate by 1.15; a level of -10 drives TopSpeed to zero.
            stats.TopSpeed *= 1f + 0.1f * kvp.Value;
            if (flightStats != null)
              flightStats.MaxAscendRate *= 1f + 0.05f * kvp.Value;
            break;
          case StatType.Acceleration:
            stats.Acceleration *= 1f + 0.1f * kvp.Value;
            if (basicStats != null)
              basicStats.BrakeStrength *= 1f + 0.15f * kvp.Value;
            if (flightStats != null)
              flightStats.AscendRate *= 1f + 0.05f * kvp.Value;
            break;
          case StatType.Charge:
            if (basicStats != null)
              basicStats.ChargeRate *= 1f + 0.1f * kvp.Value;
            break;
          case StatType.Boost:
            if (basicStats != null)
              basicStats.BoostFactor *= 1f + 0.1f * kvp.Value;
            break;
          case StatType.Turn:
            stats.TurnRate *= 1f + 0.1f * kvp.Value;
            if (basicStats != null)
              basicStats.TurnRateStopped *= 1f + 0.1f * kvp.Value;
            break;
          case StatType.Health:
            // Health grows 20 percent per level, twice the usual step, so level 2 gives 1.4.
            if (basicStats != null)
              basicStats.MaxHealth *= 1f + 0.2f * kvp.Value;
            break;
          case StatType.Offense:
            if (basicStats != null)
              basicStats.Strength *= 1f + 0.1f * kvp.Value;
            break;
          case StatType.Defense:
            if (basicStats != null)
              basicStats.Defense *= 1f + 0.1f * kvp.Value;
            break;
          case StatType.Flight:
            if (flightStats != null)
              flightStats.GlideTime *= 1f + 0.1f * kvp.Value;
            break;
          default:
            // Stats handled earlier in the loop are already applied when this throws, so the
            // object is left partly modified.
            throw new NotImplementedException("Stat boosting for stat type " + kvp.Key + " not implemented!");
        }
      }
    }
  }
}
