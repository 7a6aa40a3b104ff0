/*
 * Writes XML through XcodeStyleXmlWriter. The storyboard overload saves a document that holds only
 * a UTF-8 declaration. The object overload opens and closes the writer without writing any
 * content.
 */
using System.IO;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	public class Serializer
	{
		public static void Serialize (Storyboard storyboard, TextWriter writer)
		{
			var doc = new XDocument (new XDeclaration ("1.0", "UTF-8", "no"));

			var xw = new XcodeStyleXmlWriter (writer);
			doc.Save (xw);
			xw.Close ();
		}

		public static void Serialize (object thing, TextWriter writer, Storyboard context = null)
		{
			var xw = new XcodeStyleXmlWriter (writer);

			xw.Close ();
		}
	}
}
