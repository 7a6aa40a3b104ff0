using System;

namespace CyneBex
{
	public class UnsupportedTypeException : Exception
	{
		public UnsupportedTypeException (string typeName) : base (typeName)
		{}
	}

	public class XamarinFormsInvalidXamlException : Exception
	{
		public XamarinFormsInvalidXamlException (int lineNumber) : base (lineNumber.ToString ())
		{}
	}
}
