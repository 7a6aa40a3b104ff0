/*
 * The iOS loader names the iOS platform assembly. It creates that assembly's Platform object
 * through a parameterless constructor, public or not, and invokes the static Forms.Init with no
 * arguments.
 */
using System;
using System.Reflection;
using Foundation;
using UIKit;

namespace CyneBex {
	public class XamarinFormsLoaderiOS : XamarinFormsLoader {
		public XamarinFormsLoaderiOS ()
		{
		}

		public override string PlatformAssemblyName {
			get {
				return "Xamarin.Forms.Platform.iOS";
			}
		}

		protected override object CreateXamarinFormsPlatform ()
		{
			var platform = XamarinFormsPlatform.GetType (PlatformAssemblyName + ".Platform");
			return Activator.CreateInstance (platform, true);
		}

		public override void Init ()
		{
			var forms = XamarinFormsPlatform.GetType ("Xamarin.Forms.Forms");
			var initMethod = forms.GetMethod ("Init");
			initMethod.Invoke (null, null);
		}
	}
}
