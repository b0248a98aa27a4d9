using System;

namespace SpaceGameBase.Util
{
	/// <summary>
	/// Lets a lambda be the target of a signal or a tween callback, which Godot calls by method name.
	/// </summary>
	public class LambdaWrapper : Godot.Object
	{
		private readonly Action action;

		public LambdaWrapper( Action action )
		{
			this.action = action;
		}

		public void Invoke() => action();
	}
}
