/*
 * The XML that creates a catalog item in a document. The fragments are kept as text, so a
 * snippet travels to the IDE, and every CreateFragmentElements call gives new elements that the
 * caller may change.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace MonoTouch.Design.Catalog.Snippets
{
	[Serializable]
	public class Snippet
	{
		readonly string[] fragments;

		public Snippet (XElement[] fragments)
		{
			this.fragments = fragments.Select (f => f.ToString ()).ToArray ();
		}

		public XElement[] CreateFragmentElements ()
		{
			return fragments.Select (f => XElement.Parse (f)).ToArray ();
		}
	}
}
