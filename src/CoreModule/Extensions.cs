/*
 * Gives a Player lazily created stat totals, stored in its StateData under a key built from the
 * core module id.
 */
using System.Collections.Generic;
using PetKar.Entities;

using SpaceGameBase.Util; using System.Linq;
using Newtonsoft.Json;
using Godot;

namespace PetKar.CoreModule
{
	public static class Extensions
	{
		private static readonly string PlayerStatState = ModuleConstants.Id + ":Stats";

		public static Dictionary<StatType, int> GetCollectedStats( this Player player )
		{
			// On first use it stores an empty StatsHolder and recurses once; the second call finds
			// the key and returns that holder's Stats.
			if ( !player.StateData.ContainsKey( PlayerStatState ) )
			{
				player.StateData.Add( PlayerStatState, new StatsHolder() );
				return player.GetCollectedStats();
			}
			else
				return ( player.StateData[ PlayerStatState ] as StatsHolder ).Stats;
		}
	}
}
