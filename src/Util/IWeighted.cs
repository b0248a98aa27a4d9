/*
 * Something that carries a float weight, read-only through this interface.
 */
namespace PetKar.Util
{
	public interface IWeighted
	{
		float Weight { get; }
	}
}
