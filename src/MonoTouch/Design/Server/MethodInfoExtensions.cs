/*
 * Tells whether a type's public parameterless AwakeFromNib overrides NSObject's own.
 */
using System;
using System.Reflection;

using Foundation;

namespace MonoTouch.Design.Server
{
	public static class MethodInfoExtensions
	{
		public static bool OverridesAwakeFromNib (this Type type)
		{
			var baseAwakeFromNib = typeof (NSObject).GetMethod ("AwakeFromNib", Type.EmptyTypes);
			var awakeFromNib = type.GetMethod ("AwakeFromNib", Type.EmptyTypes);
			return awakeFromNib != null && awakeFromNib.IsOverrideOf (baseAwakeFromNib);
		}

		static bool IsOverrideOf (this MethodInfo method, MethodInfo baseMethod)
		{
			// An inherited, non-overridden method still has NSObject as its declaring type and so
			// is rejected.
			return method.DeclaringType != baseMethod.DeclaringType && method.GetBaseDefinition () == baseMethod;
		}
	}
}
