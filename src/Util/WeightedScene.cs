/*
 * A resource that pairs a packed scene with a selection weight, plus a weighted random pick over
 * an array of IWeighted items.
 */
using Godot;

namespace PetKar.Util 
{
	[Tool]
	public class WeightedScene : Resource, IWeighted
	{
		[Export]
		public float Weight { get; set; }

		[Export(PropertyHint.GlobalDir, "")]
		public PackedScene Contents { get; set; }
	}

	public static class WeightedExtensions
	{
		/// <summary>
		/// Draws a point in [0, total) and walks the array, subtracting weights until the point
		/// falls inside one. With weights 1 and 3 and a draw of 2.5, it skips the first (1.5 left)
		/// and returns the second. An empty array returns default.
		/// </summary>
		public static T Choose< T >( this T[] array, System.Random rand ) where T : IWeighted
		{
			double weight = 0;
			foreach ( var choice in array )
				weight += choice.Weight;
			
			double chosen = rand.NextDouble() * weight;
			foreach ( var choice in array )
			{
				if ( chosen >= choice.Weight )
					chosen -= choice.Weight;
				else
					return choice;
			}

			return default( T );
		}
	}
}
