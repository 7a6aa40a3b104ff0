// Stand-in for the handler registry of the Xamarin.Forms Core assembly (not the real one).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
	// Base of the assembly attributes that name a handler (e.g. a renderer) for a target type.
	public abstract class HandlerAttribute : Attribute
	{
		protected HandlerAttribute (Type target, Type handler)
		{
			TargetType = target;
			HandlerType = handler;
		}

		public Type TargetType { get; }

		public Type HandlerType { get; }
	}

	public static class Registrar
	{
		static readonly Dictionary<Type, Type> handlers = new Dictionary<Type, Type> ();

		static Dictionary<string, Type> Effects { get; } = new Dictionary<string, Type> ();

		// Records the handlers that the loaded assemblies export with the given attribute types.
		static void RegisterAll (Type [] attrTypes)
		{
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies ())
				foreach (var attrType in attrTypes)
					foreach (HandlerAttribute a in asm.GetCustomAttributes (attrType, false))
						handlers [a.TargetType] = a.HandlerType;
		}

		// The handler registered for the type or its nearest base type, or null.
		public static Type GetHandlerType (Type type)
		{
			for (; type != null; type = type.BaseType)
				if (handlers.TryGetValue (type, out var handler))
					return handler;
			return null;
		}
	}
}
