/*
 * Builds a delegate for a static method. Its delegate type comes from the method's parameter types
 * followed by its return type.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace CyneBex
{
	public static class MethodExtensions
	{
		public static Delegate CreateDelegate (this MethodInfo method)
		{
			if (method == null)
				throw new ArgumentNullException ("method");
			if (!method.IsStatic)
				throw new ArgumentException ("The provided method must be static.", "method");

			// Expression.GetDelegateType yields a Func type, or an Action type when the last type
			// is void.
			return method.CreateDelegate (
				Expression.GetDelegateType (
				(from parameter in method.GetParameters () select parameter.ParameterType)
				.Concat (new[] { method.ReturnType })
				.ToArray ())
			);
		}
	}
}
