/*
 * Four exception types, three of which pass their argument through as the message; only the
 * missing-default-constructor exception also keeps its type name in a property.
 */
using System;

namespace CyneBex
{
	public class XamarinFormsDefaultConstructorNotFoundException : System.Exception
	{
		private readonly string fullTypeName;

		public XamarinFormsDefaultConstructorNotFoundException (string fullTypeName) : base (fullTypeName)
			=> this.fullTypeName = fullTypeName;

		public string FullTypeName
			=> fullTypeName;
	}

	public class XamarinFormsBaseClassNotFoundException : System.Exception
	{
		/// <summary>
		/// No message is passed, so the base class supplies its default message.
		/// </summary>
		public XamarinFormsBaseClassNotFoundException ()
		{ }
	}

	public class UnsupportedTypeException : Exception
	{
		public UnsupportedTypeException (string typeName) : base (typeName)
		{}
	}

	public class XamarinFormsInvalidXamlException : Exception
	{
		/// <summary>
		/// The message is only the number, e.g. 12 becomes "12".
		/// </summary>
		public XamarinFormsInvalidXamlException (int lineNumber) : base (lineNumber.ToString ())
		{}
	}
}
