using System;

namespace MonoTouch.Design
{
	// A stand-in object that renders in place of another; outlets are bound to ActualObject.
	public interface IPlaceholder
	{
		Type ActualType { get; }

		object ActualObject { get; }
	}
}
