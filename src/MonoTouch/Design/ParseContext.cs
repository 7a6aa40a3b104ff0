using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	// Where the parser is: the element or attribute being read, the model object it belongs to,
	// and what the whole parse shares (document, cache of native objects by id, session objects).
	// A child context starts with everything its parent has.
	public class ParseContext
	{
		public ParseContext (ParseContext parent, XObject xobject, PropertyInfo propertyInfo = null, string[] viewsToHide = null)
		{
			XObject = xobject;
			PropertyInfo = propertyInfo;
			if (parent != null) {
				Cache = parent.Cache;
				ModelObject = parent.ModelObject;
				Storyboard = parent.Storyboard;
				TargetRuntime = parent.TargetRuntime;
				Controller = parent.Controller;
				CustomClassManager = parent.CustomClassManager;
				Window = parent.Window;
				Parser = parent.Parser;
			}
			Cache = Cache ?? new NativeObjectCache ();
			ViewsToHide = viewsToHide ?? parent?.ViewsToHide ?? new string [0];
		}

		// A root context for a document: its model is read at once (without native objects), and
		// the parser for its target runtime is made.
		public static ParseContext CreateRenderingContext (XElement document, Func<DeviceFamily, ServerParser> parserFactory)
		{
			var context = new ParseContext (null, document) { IsRoot = true };
			new Parser ().ParseCore (context);
			context.Parser = parserFactory (context.TargetRuntime);
			return context;
		}

		public ParseContext CreateSubcontext ()
		{
			return new ParseContext (this, XObject);
		}

		// The context a load starts at (a rendering context, or one for a reloaded scene or object);
		// the contexts the parser makes for children are not.
		public bool IsRoot { get; set; }

		// xml id -> native object, shared by every context of one parse.
		public NativeObjectCache Cache { get; private set; }

		public ModelObject ModelObject { get; set; }

		// The model object the current one sits in.
		public ModelObject ParentModel {
			get { return ModelObject?.Parent; }
		}

		public IosDocument Storyboard { get; internal set; }

		public DeviceFamily TargetRuntime { get; internal set; }

		public bool IsWatchKitStoryboard {
			get { return TargetRuntime == DeviceFamily.WatchKit; }
		}

		public Parser Parser { get; internal set; }

		// The SessionController
		public object Controller { get; set; }

		// The Server.CustomClassManager
		public object CustomClassManager { get; set; }

		// The UIWindow
		public object Window { get; set; }

		public string[] ViewsToHide { get; private set; }

		public XObject XObject { get; private set; }

		// The property an attribute or keyed element sets.
		public PropertyInfo PropertyInfo { get; internal set; }

		public XElement AsXElement {
			get { return XObject as XElement; }
		}

		public XAttribute AsXAttribute {
			get { return XObject as XAttribute; }
		}

		public string LocalName {
			get { return AsXElement != null ? AsXElement.Name.LocalName : AsXAttribute?.Name.LocalName; }
		}

		public string AttributeName {
			get { return AsXAttribute?.Name.LocalName; }
		}

		public string ElementKey {
			get { return AsXElement?.AttributeOrDefault ("key"); }
		}
	}

	// Looking up a missing id (null) finds nothing.
	public class NativeObjectCache : Dictionary<string, object>
	{
		public new bool TryGetValue (string key, out object value)
		{
			value = null;
			return key != null && base.TryGetValue (key, out value);
		}
	}
}
