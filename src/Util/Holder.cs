/*
 * A mutable box around one value, so a shared value type can be changed in place, as HoverManager
 * does with its counts.
 */
namespace PetKar.Util
{
	public class Holder< T >
	{
		public T Value { get; set; }

		public Holder() {}
		public Holder( T t ) { Value = t; }

		public override string ToString() => Value.ToString();
	}
}
