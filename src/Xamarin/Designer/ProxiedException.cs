/*
 * An exception as the IDE receives it: the message, type name and stack trace of the exception
 * it wraps, without the exception itself, whose type the IDE may not know.
 */
using System;
using System.Runtime.Serialization;

namespace Xamarin.Designer {
	[Serializable]
	public class ProxiedException : Exception {
		readonly string typeName;
		readonly string stackTrace;

		public ProxiedException (string message) : base (message)
		{
		}

		public ProxiedException (Exception exception) : base (exception.Message)
		{
			typeName = exception.GetType ().FullName;
			stackTrace = exception.StackTrace;
		}

		protected ProxiedException (SerializationInfo info, StreamingContext context) : base (info, context)
		{
			typeName = info.GetString ("ProxiedTypeName");
			stackTrace = info.GetString ("ProxiedStackTrace");
		}

		public string TypeName {
			get { return typeName; }
		}

		public override string StackTrace {
			get { return stackTrace; }
		}

		public override void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue ("ProxiedTypeName", typeName);
			info.AddValue ("ProxiedStackTrace", stackTrace);
		}
	}
}
