using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MonoTouch.Design
{
	[Serializable]
	public class XamlRenderContext
	{
		List<SizeF> sizes = new List<SizeF> ();

		public string Xaml { get; set; }

		// The assembly that declares the XAML's x:Class; null or empty searches every assembly.
		public string XamlAssembly { get; set; }

		// Assembly name -> other XAML documents of that assembly (the Application, pages the page uses).
		public Dictionary<string, List<string>> ExtraXamls { get; set; } = new Dictionary<string, List<string>> ();

		public int ContentScale { get; set; } = 1;

		public IEnumerable<SizeF> Sizes {
			get { return sizes; }
			set { sizes = value.ToList (); }
		}

		public XamlRenderContext WithSizes (IEnumerable<SizeF> sizes)
		{
			var copy = (XamlRenderContext) MemberwiseClone ();
			copy.Sizes = sizes;
			return copy;
		}
	}
}
