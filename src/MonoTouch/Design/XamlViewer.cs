using System;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Designer;

namespace MonoTouch.Design
{
	public static class XamlViewer
	{
		[Serializable]
		public class RenderData
		{
			public RenderData ()
			{
			}

			public RenderData (List<byte []> images)
			{
				Images = images;
			}

			public RenderData (ProxiedException error)
			{
				Error = error;
			}

			// One PNG per requested size.
			public List<byte []> Images { get; set; }

			public ProxiedException Error { get; set; }

			// 0-based line of the XAML that is not XML; -1 when there is none.
			public int InvalidXmlAtLine { get; set; } = -1;

			public bool BaseClassNotFound { get; set; }

			public bool XamarinFormsTooOld { get; set; }

			// Full name of a root type a ContentPage cannot hold.
			public string UnsupportedType { get; set; }

			// Full name of an x:Class type without a default constructor.
			public string XamarinFormsNoDefaultConstructor { get; set; }
		}

		// Wraps whatever else fails while the XAML is loaded (for a call through reflection, what the callee threw).
		public class LoadXamlException : Exception
		{
			public LoadXamlException (Exception inner) : base (inner.Message, (inner as TargetInvocationException)?.InnerException ?? inner)
			{
			}
		}
	}
}
