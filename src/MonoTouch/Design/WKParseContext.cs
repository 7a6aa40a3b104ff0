using System;
using Xamarin.Designer;
using System.Collections.Generic;
using System.Xml.Linq;
using Foundation;
using UIKit;
using MonoTouch.Design.Server;

namespace MonoTouch.Design
{
	public class WKParseContext : ParseContext
	{
		// this is shared across a tree of WKParseContexts
		// should not hold a strong reference to anything but UINativeObject.Handle
		// the consumer must clear
		public Dictionary<IntPtr, ProxiedUiKitObject> NativeViewMap { get; set; }

		public NSMutableDictionary ItemPlist { get; set; }

		public WKParseContext (ParseContext parent)
			: base(parent, parent.XObject, /* propertyInfo */ null, null)
		{
			var wkParent = parent as WKParseContext;
			NativeViewMap = wkParent == null? new Dictionary<IntPtr, ProxiedUiKitObject> () : wkParent.NativeViewMap;
		}

		public static WKParseContext Create (ParseContext parent, ProxiedUiKitObject model, NSMutableDictionary itemPlist = null)
		{
			var context = new WKParseContext (parent);
			context.ModelObject = model;
			context.ItemPlist = itemPlist ?? new NSMutableDictionary ();
			// this requires handle to be stable:
			context.NativeViewMap[context.ItemPlist.Handle] = model;
			return context;
		}

		public UIImage GetImage (NSString imageName)
		{
			return GetImage ((string)imageName);
		}
		
		public UIImage GetImage (string imageName)
		{
			return ((SessionController)Controller).ImageResources.GetImage (imageName);
		}
	}
}
