/*
 * Sets up the simulator side of a design session and turns layout XML into live UIKit objects. The
 * static constructor runs once. It resolves the Xcode and Xamarin.iOS roots, picks the render
 * scale, selects the catalog for the detected Xcode version and indexes library assemblies. It
 * also hooks assembly resolution, so user assemblies later loaded with LoadAssemblies can find
 * their dependencies. LoadFullXml must run before LoadOptimisedXml, because it stores the
 * RootContext that later loads derive from. PostResources feeds images and fonts into shared
 * stores that parsing and the session's font library read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;

using Foundation;
using UIKit;
using CoreGraphics;
using CoreText;
using ObjCRuntime;

using TouchUnit.Bindings;

namespace MonoTouch.Design.Server {
	public partial class SessionController {

		static readonly string xcodeRoot;
		static readonly string developerRoot;
		static readonly string tmRoot;

		static SessionController ()
		{
			// The order matters. developerRoot and the later ReadXcodeVersion call both read
			// XcodeAppRoot, so xcodeRoot has to be assigned first. If no variable is set, the
			// throw surfaces as a TypeInitializationException on first use of the class.
			xcodeRoot = TryGetXcodeAppRoot ("XCODE_APP_ROOT", "IOS_SIMULATOR_PLATFORM_RUNTIME_ROOT", "IPHONE_SIMULATOR_ROOT");
			developerRoot = Path.Combine (XcodeAppRoot, "Contents", "Developer");
			tmRoot = TryGetMonoTouchAssemblyRoot ("MONOTOUCH_ASSEMBLY_ROOT", "/Library/Frameworks/Xamarin.iOS.framework/Versions/Current/lib/mono/Xamarin.iOS");

			FontResources = new Dictionary <string, FontLibrary.FontInfo> ();
			FontBuffers = new HashSet <byte[]> ();
			SetScaleFactor();
			var detectedPlatform = PlatformInfo.Host.Name.ToDeviceFamily();
			Catalog.SelectXcodeVersion (ReadXcodeVersion (), detectedPlatform);

			try {
				// Entries are keyed with Comparers.AssemblyName, which ignores version. Two DLLs
				// with the same name, culture and token collide, and only the first one enumerated
				// is kept.
				gacAssemblyPaths = new Dictionary<AssemblyName, string> (Comparers.AssemblyName);
				foreach (var assemblyPath in Directory.EnumerateFiles (MonoTouchAssemblyRoot, "*.dll", SearchOption.AllDirectories)) {
					try {
						var assemblyName = AssemblyName.GetAssemblyName (assemblyPath);
						if (!gacAssemblyPaths.ContainsKey (assemblyName))
							gacAssemblyPaths.Add (assemblyName, assemblyPath);
					} catch {
						LoggingService.LogError ("Assembly '{0}' could not be loaded from the GAC", assemblyPath);
					}
				}
			} catch (Exception e) {
				LoggingService.LogError ("Couldn't enumerate GAC assemblies: ", e);
			}

			// The handler tries the indexed library path first, then any assembly already in the
			// domain with a matching name, such as user assemblies loaded from bytes. Returning
			// null lets the load fail as usual.
			AppDomain.CurrentDomain.AssemblyResolve += (s, e) => {
				string gacPath;
				if (gacAssemblyPaths.TryGetValue (new AssemblyName (e.Name), out gacPath)) {
					var assembly = Assembly.LoadFile (gacPath);
					LoggingService.LogInfo ("Loaded `{0}` from the GAC from path `{1}`", assembly.GetName (), gacPath);
					return assembly;
				}

				var currentAssemblies = AppDomain.CurrentDomain.GetAssemblies ();
				foreach (var assembly in currentAssemblies) {
					if (Comparers.AssemblyName.Equals (new AssemblyName (e.Name), assembly.GetName ())) {
						LoggingService.LogInfo ("\t- Using `{0}' to satisfy dependency `{1}'", assembly.GetName (), e.Name);
						return assembly;
					}
				}

				LoggingService.LogWarning ("\t- Could not resolve dependency `{0}'", e.Name);

				return null;
			};
		}

		public static string XcodeAppRoot {
			get { return xcodeRoot; }
		}

		public static string XcodeDeveloperRoot {
			get { return developerRoot; }
		}

		public static string MonoTouchAssemblyRoot {
			get { return tmRoot; }
		}

		/// <summary>
		/// Falls back to deriving the bundle from another variable. For example,
		/// "/Applications/Xcode.app/Contents/Developer/Platforms/x" finds ".app/Contents/Developer"
		/// at index 18, and Substring(0, 22) keeps "/Applications/Xcode.app". A match at index 0 or
		/// no match uses the default bundle path instead.
		/// </summary>
		static string TryGetXcodeAppRoot (string primaryEnvVar, params string[] fallbackEnvVars)
		{
			var envVar = Environment.GetEnvironmentVariable (primaryEnvVar);
			if (!String.IsNullOrEmpty (envVar))
				return envVar;

			foreach (var e in fallbackEnvVars) {
				envVar = Environment.GetEnvironmentVariable (e);
				if (!String.IsNullOrEmpty (envVar)) {
					int idx = envVar.IndexOf (".app/Contents/Developer", StringComparison.Ordinal);
					if (idx > 0)
						envVar = envVar.Substring (0, idx + 4);
					else
						envVar = "/Applications/Xcode.app";
					LoggingService.LogWarning ("Environment variable '{0}' was not set, defaulting to {1}", primaryEnvVar, envVar);

					return envVar;
				}
			}

			throw new NotSupportedException ("Cannot auto-detect the current xcode app bundle.");
		}

		static string TryGetMonoTouchAssemblyRoot (string primaryEnvVar, string fallbackDefault)
		{
			string envVar = Environment.GetEnvironmentVariable (primaryEnvVar);

			if (String.IsNullOrEmpty (envVar)) {
				envVar = fallbackDefault;
				LoggingService.LogWarning ("Environment variable '{0}' was not set, defaulting to {1}", primaryEnvVar, envVar);
			}

			return envVar;
		}

		/// <summary>
		/// Has an empty body. Calling it only forces the static constructor to run.
		/// </summary>
		public static void Init() { }
		
		static void SetScaleFactor() {
			if (PlatformInfo.Host.Name == PlatformName.TvOS)
				Renderer.ScaleFactor = 1;
			else
				Renderer.ScaleFactor = 2;
			// The override is parsed with int.Parse. A non-numeric value throws inside the static
			// constructor.
			if (Environment.GetEnvironmentVariable("FORCE_RETINA_QUALITY_FACTOR") != null) 
				Renderer.ScaleFactor = int.Parse(Environment.GetEnvironmentVariable("FORCE_RETINA_QUALITY_FACTOR"));
			LoggingService.LogInfo("Retina scale factor set to: {0}", Renderer.ScaleFactor);
		}

		public CustomClassManager CustomClassManager { get; private set;}
		
		public SessionController (string id)
		{
			Version iosVersion;
			// IosVersion stays null when the device version string doesn't parse. Assemblies
			// loaded from byte arrays have an empty Location, so the Where drops them from
			// LoadedAssemblies.
			Session = new DesignSession (id) {
				IosVersion = !Version.TryParse (UIDevice.CurrentDevice.SystemVersion, out iosVersion) ? null : iosVersion,
				XcodeVersion = ReadXcodeVersion (),
				FontLibrary = this.FontLibrary,
				LocaleRegistry = GetLocaleRegistry (),
				DefaultPredefinedColors = GetDefaultPredefinedColors (),
				LoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies ().Select (a => Path.GetFileName (a.Location)).Where (a => !String.IsNullOrEmpty (a)).ToArray ()
			};
			ImageResources = new ImageResourceManager ();

			CustomClassManager = new CustomClassManager();
		}

		ServerParser GetServerParser (DeviceFamily family)
		{
			if (family == DeviceFamily.WatchKit)
				return new WatchKitParser ();
			
			return new UIKitParser ();
		}

		public DesignSession Session { get; private set; }

		public ImageResourceManager ImageResources { get; private set; }

		public ParseContext RootContext { get; private set; }

		/// <summary>
		/// Works in two passes. Every resource is loaded first, so that while types are enumerated,
		/// references between assemblies in the same batch can be satisfied by the AssemblyResolve
		/// handler's scan of loaded assemblies. A failure in either pass is logged and skips only
		/// that assembly.
		/// </summary>
		public void LoadAssemblies (AssemblyResource[] resources)
		{
			var assemblies = new List <Assembly>();
				
			foreach (var resource in resources) {
				try {
					LoggingService.LogInfo("Loading assembly `{0}' ...", resource.Name);
					var assembly = Assembly.Load(resource.Content, resource.Symbols);
					assemblies.Add (assembly);
				} catch (Exception e) {
					LoggingService.LogInfo("\tCould not load assembly `{0}'...{1}{2}", resource.Name, Environment.NewLine, e);
				}
			}

			foreach (var assembly in assemblies) {
				try {
					LoggingService.LogInfo("Loading custom controls from `{0}' ...", assembly.FullName);
					foreach (var type in assembly.GetTypes()) {
						var entry = CustomClassManager.Add(type);
						if (entry != null)
							LoggingService.LogInfo("\tLoaded: {0} / {1}", entry.ObjCTypeName, entry.Type.FullName);
					}
					ImageResources.RegisterAssembly (assembly);
					LoggingService.LogInfo("\tSuccessfully loaded custom controls from `{0}'", assembly.FullName);
				} catch (Exception e) {
					LoggingService.LogError("\tCould not load custom controls from `{0}': {1}", assembly.FullName, e);
				}
			}
		}

		/// <summary>
		/// Created lazily on first access and made key and visible. The same window is then handed
		/// to every rendering context built by CreateParseContext.
		/// </summary>
		public static UIWindow ReusableWindow {
			get {
				if (reusableWindow == null) {
					reusableWindow = new UIWindow ();
					reusableWindow.MakeKeyAndVisible ();
				}

				return reusableWindow;
			}
		}
		
		public object LoadFullXml (XElement xml, bool freezeMisplacements = false, string[] viewsToHide = null)
		{
			// Clearing RootContext makes LoadXml build a new root context from this document,
			// instead of deriving a child of the previous one.
			RootContext = null;
			return LoadXml (xml, freezeMisplacements, viewsToHide);
		}

		public object[] LoadOptimisedXml (XElement[] xml, bool freezeMisplacements = false, string[] viewsToHide = null)
		{
			// ToArray forces every element to be parsed, so all toplevel replacements land before
			// any of them is loaded. RootContext must already be set by LoadFullXml.
			IEnumerable<ModelObject> ret = xml
				.Select (e => new Parser().Parse (e, RootContext.TargetRuntime))
				.ToArray ();

			// replace parent in one batch operation, better performance
			foreach (var m in ret)
				RootContext.Storyboard.ReplaceToplevelById (m.Id, m);

			if (RootContext.Storyboard is Storyboard)
				ret = ModelObjectSorter.SortBySegue (ret, (Storyboard) RootContext.Storyboard);

			// Loading may follow segue order, so the results are mapped back to input order by the
			// position of each element. For example, input [A, B] sorted to [B, A] still returns
			// [A, B].
			return ret
				.Select (m => (ModelObject) LoadXml (m.Element, freezeMisplacements, viewsToHide))
				.OrderBy (t => Array.IndexOf (xml, t.Element))
				.ToArray ();
		}

		object LoadXml (XElement xml, string[] viewsToHide = null)
		{
			return LoadXml (xml, false, viewsToHide);
		}

		/// <summary>
		/// Views marked misplaced keep their stored frame. In the older format any misplaced frame
		/// element blocks the update. In the Xcode 8 format a misplaced size-class variation allows
		/// it, but a misplaced base element blocks it. Otherwise freezeMisplacements forces an
		/// update. Without it, a view is updated only for a specific size class whose variation is
		/// missing or has no "frame" rect.
		/// </summary>
		bool ShouldUpdateFrameFromConstraints (bool freezeMisplacements, SizeClass sizeClass, ProxiedView view)
		{
			bool newXcode = view.Storyboard?.IsXcode8Format == true;

			XElement variation = view.GetVariation (sizeClass);
			XElement frameXml = sizeClass == SizeClass.Any ? view.Element : variation;

			if (frameXml != null && frameXml.AttributeOrDefault ("misplaced", false)) {
				if (!newXcode || variation != frameXml)
					return false;
			}

			if (newXcode && view.Element != null && view.Element.AttributeOrDefault ("misplaced", false))
				return false;

			if (freezeMisplacements)
				return true;

			return sizeClass != SizeClass.Any && (variation == null || variation.GetRect ("frame") == null);
		}

		object MaybeFixMisplacedViews (XElement xml, object obj, bool freezeMisplacements, string[] viewsToHide = null)
		{
			ModelObject model = (ModelObject) obj;

			var changed = false;
			var sizeClass = model.CurrentSizeClass;
			foreach (var v in model.WalkChildren ().OfType<ProxiedView> ()) {
				if (!ShouldUpdateFrameFromConstraints (freezeMisplacements, sizeClass, v)) {
					continue;
				}

				// Uses |= rather than ||, so every qualifying view gets its frame updated even
				// after one has already changed.
				changed |= v.UpdateFrameFromConstraints ();
			}

			// Frames changed in the model, so the whole element is parsed again with a fresh
			// context and an emptied cache. The returned object then reflects the corrected
			// geometry.
			if (changed) {
				LoggingService.LogInfo ("Fixing misplaced elements");
				var ctx = new ParseContext (RootContext, xml, null, viewsToHide) { IsRoot = true };
				ctx.Cache.Clear ();
				obj = LoadXmlCore (ctx);
			}
			return obj;
		}

		object LoadXml (XElement xml, bool freezeMisplacements, string[] viewsToHide = null)
		{
			object obj = null;
			// The first load becomes RootContext. Later loads are marked IsRoot but inherit from
			// it.
			var ctx = RootContext == null
				? RootContext = CreateParseContext (xml)
				: new ParseContext (RootContext, xml, null, viewsToHide) { IsRoot = true };
			// Clearing the cache keeps objects built by an earlier load from being reused for this
			// element.
			ctx.Cache.Clear ();
			obj = LoadXmlCore (ctx);
			obj = MaybeFixMisplacedViews (xml, obj, freezeMisplacements, viewsToHide);
			ModelObject model = obj as ModelObject;
			// Writes the new object back into the document. For a xib this covers any toplevel
			// except the document itself, and for a storyboard only scenes.
			if ((RootContext.Storyboard is Xib && !(model is IosDocument)) || (RootContext.Storyboard is Storyboard && model is Scene))
				RootContext.Storyboard.ReplaceToplevelById (model.Id, model);
			return obj;
		}

		/// <summary>
		/// Builds a throwaway root context from documentContext and never stores it in RootContext,
		/// so it leaves the state used by other loads untouched.
		/// </summary>
		public object LoadBatchedXml (XElement documentContext, XElement xml, string[] viewsToHide = null)
		{
			var rootCtx = CreateParseContext (documentContext);
			ParseContext ctx = new ParseContext (rootCtx, xml, null, viewsToHide) { IsRoot = true };
			ctx.Cache.Clear ();
			var ret = LoadXmlCore (ctx);
			// Detaches the result from the temporary document so it doesn't reference that
			// document.
			if (ret is ModelObject && ((ModelObject) ret).Parent == rootCtx.Storyboard)
				((ModelObject) ret).Parent = null;
			return ret;
		}

		object LoadXmlCore (ParseContext ctx)
		{
			// Runs before parsing, so image lookups during the parse go to this controller's
			// ImageResources.
			ImageResources.SetCurrent ();

			var ret = GetServerParser (ctx.TargetRuntime).Parse (ctx);

			// A ModelObject recorded on the context takes precedence over whatever the parser
			// returned.
			if (ctx.ModelObject != null) {
				ret = ctx.ModelObject;
			}
			
			return ret;
		}

		public void PostResources (params ImageResource[] entries)
		{
			foreach (var entry in entries) {
				if (entry.Type == ImageResource.ResourceType.Image) {
					// Decoding and scaling are deferred until the image is first read. Either
					// failure is logged, and a decode failure makes the lazy value null.
					var image = new Lazy<UIImage> (() => {
						var data = NSData.FromArray (entry.Content);
						var decoded = UIImage.LoadFromData (data);
						if (decoded == null) {
							LoggingService.LogError ("Could not load image resource '{0}'", entry.ResourceName);
							return null;
						}
						decoded = decoded.Scale ((CGSize) entry.Size);
						if (decoded == null) {
							LoggingService.LogError ("Could not scale image resource '{0}' to size '{1}'", entry.ResourceName, entry.Size);
						}
						return decoded;
					});
				
					ImageResources.SetImage (entry.ResourceName, image);
				} else if (entry.Type == ImageResource.ResourceType.Font) {
					RegisterCustomFont (entry.Content, entry.ResourceName);
				}
			}
		}

		ParseContext CreateParseContext (XElement document)
		{
			var ctx = ParseContext.CreateRenderingContext (document, GetServerParser);
			ctx.Controller = this;
			ctx.CustomClassManager = CustomClassManager;
			ctx.Window = ReusableWindow;
			return ctx;
		}

		/// <summary>
		/// Caches the result, including the 0.0 fallback after a parse failure, so a bad Info.plist
		/// is read only once.
		/// </summary>
		public static Version ReadXcodeVersion ()
		{
			if (cachedXcodeVersion == null) {
				try {
					cachedXcodeVersion = DesignSession.ReadXcodeVersion (XcodeAppRoot);
				} catch (Exception ex) {
					LoggingService.LogError ("Could not parse the Info.plist containing the Xcode version:", ex);
					cachedXcodeVersion = new Version (0, 0);
				}
			}

			return cachedXcodeVersion;
		}

		static FontLibrary.FontInfo RegisterFontAndGetFontInfo (byte[] data)
		{
			// The extra native retains on the provider and the font keep them alive past the
			// managed wrappers, so the registered font remains usable.
			var fontProvider = new CGDataProvider (data, 0, data.Length);
			CGDataProviderRetain (fontProvider.Handle);

			var font = CGFont.CreateFromProvider (fontProvider);
			CGFontRetain (font.Handle);

			NSError error = null;
			bool registered = CTFontManager.RegisterGraphicsFont (font, out error);

			// A failed registration without an NSError still continues to the family lookup below.
			if (!registered && error != null) {
				LoggingService.LogError ("Error loading custom font: {0}", error.LocalizedDescription);
				return null;
			}

			var fontInfo = new FontLibrary.FontInfo {
				FontFamily = font.FullName
			};

			// Looks up the family first by the font's full name, then by its PostScript name. It
			// returns null when UIKit lists no styles under either name.
			fontInfo.AvailableStyles = UIFont.FontNamesForFamilyName (fontInfo.FontFamily);
			if (fontInfo.AvailableStyles.Any ())
				return fontInfo;

			fontInfo.AvailableStyles = UIFont.FontNamesForFamilyName (font.PostScriptName);
			if (fontInfo.AvailableStyles.Any ()) {
				fontInfo.FontFamily = font.PostScriptName;
				return fontInfo;
			}

			return null;
		}

		string[] GetSystemFontStyles (string name)
		{
			if (name != "System")
				return new [] { "Regular" };
			
			// Only the "System" entry gets weight names, with "Bold" removed, on watchOS, tvOS and
			// iOS 8.2 or later. All other cases get just "Regular".
			if (ServerParser.IsWatchOS || ServerParser.IsTVOS || ServerParser.AtLeastiOS82)
				return Enum.GetNames (typeof (UIFontWeight)).Except ("Bold").ToArray ();

			return new [] { "Regular" };
		}

		void RegisterCustomFont (byte[] data, string name)
		{
			try {
				FontLibrary.FontInfo fontInfo;
				// Each font name is registered once, and FontBuffers keeps the byte array
				// referenced. FontResources[name] exists only if registration succeeded now or
				// earlier; otherwise the indexer throws and the catch logs the failure.
				if (!FontResources.ContainsKey (name)) {
					fontInfo = RegisterFontAndGetFontInfo (data);
					if (fontInfo != null) {
						FontBuffers.Add (data);
						FontResources.Add (name, fontInfo);
					} else {
						LoggingService.LogError ("Custom font '{0}' could not be loaded", name);
					}
				}

				var userFonts = this.FontLibrary.UserFonts;
				// Distinct keeps the user font list free of repeats when the same resource is
				// posted again.
				this.FontLibrary.UserFonts = userFonts.Concat (new[] { FontResources [name] }).Distinct ().ToArray ();
			} catch {
				LoggingService.LogError ("Custom font '{0}' could not be loaded", name);
			}
		}

		FontLibrary.SystemFontInfo CreateFontInfo (string name, UIFont font, DeviceFamily[] devices)
		{
			return new FontLibrary.SystemFontInfo {
				Name = name,
				FontFamily = font.FamilyName,
				FontStyles = GetSystemFontStyles (name),
				SupportedDevices = devices
			};
		}

		static SerializableDictionary <string> cachedLocales;

		/// <summary>
		/// Built once and shared. Identifiers are sorted, and each maps to its display name in the
		/// system locale.
		/// </summary>
		static SerializableDictionary <string> GetLocaleRegistry ()
		{
			if (cachedLocales == null) {
				cachedLocales = new SerializableDictionary <string> ();
				var locales = NSLocale.AvailableLocaleIdentifiers;
				Array.Sort (locales);
				foreach (var locale in locales)
					cachedLocales.Add (locale, NSLocale.SystemLocale.GetIdentifierDisplayName (locale));
			}

			return cachedLocales;
		}

		static PredefinedColor[] GetDefaultPredefinedColors ()
		{
			// Entries with an identifier name a UIKit color. Entries with a null identifier are
			// plain colors. The two fixed RGB values skip device conversion.
			return new [] {
				PredefinedColor.New ("darkTextColor", "Dark text color", UIColor.DarkTextColor.ColorToString (convertToDeviceColor: true)),
				PredefinedColor.New ("lightTextColor", "Light text color", UIColor.LightTextColor.ColorToString (convertToDeviceColor: true)),
				PredefinedColor.New ("groupTableViewBackgroundColor", "Group TableView Background color", UIColor.GroupTableViewBackgroundColor.ColorToString (convertToDeviceColor: true)),
				PredefinedColor.New ("tableCellGroupedBackgroundColor", "Table Cell Grouped Background color", UIColor.GroupTableViewBackgroundColor.ColorToString (convertToDeviceColor: true)), // Using GroupTableViewBackgroundColor as a backup
				PredefinedColor.New ("scrollViewTexturedBackgroundColor", "Scrollview Textured Background color", UIColor.FromRGB (0.43f, 0.44f, 0.47f).ColorToString (false)),
				PredefinedColor.New ("viewFlipsideBackgroundColor", "View flipside Background color", UIColor.FromRGB (0.09f, 0.09f, 0.11f).ColorToString (false)),
				PredefinedColor.New (null, "Black Color", UIColor.Black.ColorToString (convertToDeviceColor: true)),
				PredefinedColor.New (null, "Dark Gray Color", UIColor.DarkGray.ColorToString (convertToDeviceColor: true)),
				PredefinedColor.New (null, "Light Gray Color", UIColor.LightGray.ColorToString (convertToDeviceColor: true)),
				PredefinedColor.New (null, "White Color", UIColor.White.ColorToString (convertToDeviceColor: true)),
				PredefinedColor.New (null, "Clear Color", UIColor.Clear.ColorToString (convertToDeviceColor: true))
			};
		}

		FontLibrary cachedFonts;

		[DllImport ("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics", EntryPoint="CGFontRetain")]
		static extern nint CGFontRetain (nint font);

		[DllImport ("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics", EntryPoint="CGDataProviderRetain")]
		static extern nint CGDataProviderRetain (nint provider);

		static Dictionary <string, FontLibrary.FontInfo> FontResources;
		static HashSet <byte[]> FontBuffers;
		static Dictionary <AssemblyName, string> gacAssemblyPaths;
		static UIWindow reusableWindow;
		static Version cachedXcodeVersion;

	}
}

namespace MonoTouch.Design {
	public static class Comparers {
		/// <summary>
		/// Compares by Objective-C isEqual, hashes with the native hash, and throws on a null hash
		/// argument.
		/// </summary>
		public static readonly IEqualityComparer<NSObject> NSObject = new NSObjectComparer ();
		public static readonly IEqualityComparer<UIColor> UIColor = new UIColorComparer ();
		public static readonly IEqualityComparer<AssemblyName> AssemblyName = new AssemblyNameComparer ();

		class NSObjectComparer : IEqualityComparer<NSObject> {
			public bool Equals (NSObject x, NSObject y)
			{
				if (x == null)
					return y == null;
				if (y == null)
					return false;

				return x.IsEqual (y);
			}

			public int GetHashCode (NSObject obj)
			{
				if (obj == null)
					throw new ArgumentNullException ("obj");

				return (int)obj.GetNativeHash ();
			}
		}
		
		class UIColorComparer : IEqualityComparer<UIColor> {
			public bool Equals (UIColor one, UIColor two)
			{
				if (one == null)
					return two == null;
				if (two == null)
					return false;

				// Colors are compared by RGBA components when both convert, and otherwise fall
				// back to native equality.
				if (one.CanGetRGBA () && two.CanGetRGBA ()) {
					nfloat red1, green1, blue1, alpha1;
					nfloat red2, green2, blue2, alpha2;
					
					one.GetRGBA (out red1, out green1, out blue1, out alpha1);
					two.GetRGBA (out red2, out green2, out blue2, out alpha2);

					return red1 == red2 && green1 == green2 && blue1 == blue2 && alpha1 == alpha2;
				} else {
					return Comparers.NSObject.Equals (one, two);
				}
			}

			public int GetHashCode (UIColor obj)
			{
				if (obj == null)
					throw new ArgumentNullException ("obj");

				if (obj.CanGetRGBA ()) {
					nfloat red, green, blue, alpha;
					obj.GetRGBA (out red, out green, out blue, out alpha);
					return (int)red ^ (int)green ^ (int)blue ^ (int)alpha;
				} else {
					return Comparers.NSObject.GetHashCode (obj);
				}
			}
		}

		class AssemblyNameComparer : IEqualityComparer<AssemblyName> {
			public AssemblyNameComparer ()
			{
			}

			/// <summary>
			/// Equal when name (ordinal) and culture match. The public key token is compared only
			/// when neither side is retargetable and at least one has a token, with a missing token
			/// treated as empty. Version is never compared.
			/// </summary>
			public bool Equals (AssemblyName x, AssemblyName y)
			{
				if (x == null)
					return y == null;
				if (y == null)
					return false;

				return string.Equals (x.Name, y.Name, StringComparison.Ordinal)
					&& ((x.CultureInfo == null && y.CultureInfo == null) || (x.CultureInfo != null && x.CultureInfo.Equals (y.CultureInfo)))
					&& (
						!x.Flags.HasFlag (AssemblyNameFlags.Retargetable)
						&& !y.Flags.HasFlag (AssemblyNameFlags.Retargetable)
						&& (x.GetPublicKeyToken () != null
						|| y.GetPublicKeyToken () != null) ? (x.GetPublicKeyToken () ?? new byte [0]).SequenceEqual (y.GetPublicKeyToken () ?? new byte [0]) : true);
			}

			public int GetHashCode (AssemblyName obj)
			{
				if (obj == null)
					throw new ArgumentNullException ("obj");

				// Hashes only name and culture, both of which always take part in Equals, so equal
				// names always hash alike.
				return obj.Name.GetHashCode() ^ (obj.CultureInfo == null ? 0 : obj.CultureInfo.GetHashCode());
			}
		}
	}
}
