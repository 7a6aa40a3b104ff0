/*
 * Loads a XAML document into a live Xamarin.Forms view and its platform renderer. Every Forms type
 * and member is reached by reflection over assemblies already in the AppDomain, or loaded by
 * simple name. The constructor resolves the XAML loader, the renderer create and set methods, and
 * the XamlFileProvider property, then caches them in fields. LoadFromXaml instantiates an
 * Application found among the extra XAMLs, then the main XAML's root. It unwraps a ViewCell, wraps
 * a non-page in a ContentPage, then sets context and platform before creating and attaching the
 * renderer. Subclasses supply the platform assembly name, Init and the platform object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml;

using Xamarin.Forms;

namespace CyneBex {
	/// <summary>
	/// Pairs the page returned by LoadFromXaml with the renderer created for it.
	/// </summary>
	public struct ViewRender
	{
		public object View { get; set; }
		public object Renderer { get; set; }
	}

	public abstract class XamarinFormsLoader
	{
		/// <summary>
		/// Each field is filled on first access of its matching property and reused afterwards.
		/// </summary>
		Delegate createRendererDelegate;
		Delegate loadFromXamlDelegate;
		Delegate setRendererDelegate;
		PropertyInfo xamlFileProvider;

		/// <summary>
		/// Also used as a namespace prefix: the platform type is looked up as this name plus
		/// ".Platform".
		/// </summary>
		public abstract string PlatformAssemblyName { get; }

		public abstract void Init ();

		protected abstract object CreateXamarinFormsPlatform ();

		/// <summary>
		/// PlatformAssemblyName is read here through the renderer properties before the derived
		/// constructor body runs, so an override must not depend on state that constructor sets.
		/// </summary>
		public XamarinFormsLoader ()
		{
			if (CreateRendererDelegate == null || SetRendererDelegate == null || LoadFromXamlDelegate == null || XamlFileProvider == null)
				throw new XamarinFormsTooOldException ();
		}

		/// <summary>
		/// Picks a static Create(string, bool) of any visibility; if none exists the field stays
		/// null and the constructor reports XamarinFormsTooOldException.
		/// </summary>
		Delegate LoadFromXamlDelegate {
			get {
				if (loadFromXamlDelegate == null) {
					var xamlLoaderType = XamarinFormsXaml.GetType ("Xamarin.Forms.Xaml.XamlLoader");
					var create = xamlLoaderType.GetMethods (BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)
						.FirstOrDefault (t => {
							var p = t.GetParameters ();
							return t.Name == "Create" && p.Length == 2 && p [0].ParameterType == typeof (String) && p [1].ParameterType == typeof (bool);
					});

					if (create != null)
						loadFromXamlDelegate = create.CreateDelegate ();
				}

				return loadFromXamlDelegate;
			}
		}

		Delegate CreateRendererDelegate {
			get {
				if (createRendererDelegate == null) {
					var platform = XamarinFormsPlatform.GetType (PlatformAssemblyName + ".Platform");
					var create = platform.GetMethod ("CreateRenderer");
					createRendererDelegate = create.CreateDelegate ();
				}
				return createRendererDelegate;
			}
		}

		Delegate SetRendererDelegate {
			get {
				if (setRendererDelegate == null) {
					var platform = XamarinFormsPlatform.GetType (PlatformAssemblyName + ".Platform");
					var set = platform.GetMethod ("SetRenderer");
					setRendererDelegate = set.CreateDelegate ();
				}
				return setRendererDelegate;
			}
		}

		/// <summary>
		/// Not cached; each access searches the loaded assemblies again.
		/// </summary>
		Assembly XamarinFormsCore => GetOrLoadAssembly (new AssemblyName ("Xamarin.Forms.Core"));

		public Assembly XamarinFormsPlatform => GetOrLoadAssembly (new AssemblyName (PlatformAssemblyName));

		Assembly XamarinFormsXaml => GetOrLoadAssembly (new AssemblyName ("Xamarin.Forms.Xaml"));

		/// <summary>
		/// The null-conditional leaves the result null when the internals XamlLoader type is
		/// absent, so a later access retries the lookup.
		/// </summary>
		PropertyInfo XamlFileProvider {
			get {
						if (xamlFileProvider == null) {
							xamlFileProvider = XamarinFormsXaml.GetType ("Xamarin.Forms.Xaml.Internals.XamlLoader")?.GetProperty ("XamlFileProvider");
						}
				return xamlFileProvider;
			}
		}

		/// <summary>
		/// Matches by simple name only, ignoring version. SingleOrDefault throws if two loaded
		/// assemblies share that name. When none is loaded, Assembly.Load is tried and throws if it
		/// cannot find the assembly.
		/// </summary>
		static Assembly GetOrLoadAssembly (AssemblyName assemblyName) {
			var asm = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(t => t.GetName().Name == assemblyName.Name);
			asm = asm ?? Assembly.Load (assemblyName);
			return asm;
		}

		/// <summary>
		/// Finds the single public Layout overload taking a Rectangle on the page's runtime type.
		/// Single throws when zero or several match. It then builds the rectangle at the origin,
		/// e.g. width 320 and height 568 give (0, 0, 320, 568).
		/// </summary>
		public void Layout (object page, double width, double height)
		{
			var rectangleType = XamarinFormsCore.GetType ("Xamarin.Forms.Rectangle");
			var layout = page.GetType ()
							.GetMethods ()
							.Where (t => {
							var p = t.GetParameters ();
							return t.Name == "Layout" && p.Length == 1 && p [0].ParameterType == rectangleType;
						}).Single ();
			// Rectangle is a struct, so this is a boxed copy; PropertyInfo.SetValue changes the
			// box in place, and that same box is passed to Invoke.
			var rect = Activator.CreateInstance (rectangleType);

			rectangleType.GetProperty ("X").SetValue (rect, 0d);
			rectangleType.GetProperty ("Y").SetValue (rect, 0d);
			rectangleType.GetProperty ("Width").SetValue (rect, width);
			rectangleType.GetProperty ("Height").SetValue (rect, height);

			layout.Invoke (page, new [] { rect });
		}

		object CreatePageRenderer (object page)
		{
			return CreateRendererDelegate.DynamicInvoke (page);
		}

		/// <summary>
		/// Calls the non-public static Registrar.RegisterAll(Type[]) with the three export
		/// attribute types from the platform assembly.
		/// </summary>
		public void Registrar_RegisterAll ()
		{
			var registrar = XamarinFormsCore.GetType ("Xamarin.Forms.Registrar");

			var export_attribs = new [] {
				XamarinFormsPlatform.GetType ("Xamarin.Forms.ExportRendererAttribute"),
				XamarinFormsPlatform.GetType ("Xamarin.Forms.ExportCellAttribute"),
				XamarinFormsPlatform.GetType ("Xamarin.Forms.ExportImageSourceHandlerAttribute"),
			};

			var methods = registrar.GetMethods (BindingFlags.NonPublic | BindingFlags.Static);
			var registerAll = methods
				.Single (t => {
					var p = t.GetParameters ();
					return t.Name == "RegisterAll" && p.Length == 1 && p [0].ParameterType == typeof (Type [])
					;
			});

			// Any failure in reaching or clearing the Effects dictionary is swallowed, so
			// registration still runs.
			try {
				//Clear Xamarin.Forms.Effects
				var effects = registrar.GetProperty ("Effects", BindingFlags.NonPublic | BindingFlags.Static);
				((IDictionary<string, Type>)effects.GetValue (null, null)).Clear ();
			} catch {
			}

			registerAll.Invoke (null, new [] { export_attribs });
		}

		void SetPageRenderer (object page, object renderer)
		{
			SetRendererDelegate.DynamicInvoke (page, renderer);
		}

		/// <summary>
		/// The Platform property is looked up at any visibility and given a fresh object from
		/// CreateXamarinFormsPlatform.
		/// </summary>
		void SetPlatform (object page)
		{
			var pageType = page.GetType ();
			var platform = pageType.GetProperty ("Platform", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
			platform.SetValue (page, CreateXamarinFormsPlatform (), null);
		}

		/// <summary>
		/// No-op hook; LoadFromXaml calls it before SetPlatform.
		/// </summary>
		protected virtual void SetContext (object page) {}

		public ViewRender LoadFromXaml (MonoTouch.Design.XamlRenderContext context) {
			var applicationTypeAndXaml = GetApplicationTypeAndXaml (context);
			// The Application instance is created only for its side effects; the returned object
			// is discarded.
			if (applicationTypeAndXaml != null)
				InstantiateObject (applicationTypeAndXaml.Item1, applicationTypeAndXaml.Item2, context.ExtraXamls);

			// A null type, when the root has no x:Class, makes InstantiateObject parse the XAML
			// through the Create delegate instead of a constructor.
			var topLevelType = GetXamlFormType (context.Xaml, context.XamlAssembly); 
			var view = InstantiateObject (topLevelType, context.Xaml, context.ExtraXamls);

			var viewCellType = XamarinFormsCore.GetType ("Xamarin.Forms.ViewCell");
			// IsSubclassOf is strict, so only derived ViewCell types are unwrapped to their View.
			if (view.GetType ().IsSubclassOf (viewCellType)) {
				var viewProvider = view.GetType ().GetProperty ("View", BindingFlags.Public | BindingFlags.Instance);
				view = viewProvider.GetValue (view);
			}

			var pageType = XamarinFormsCore.GetType ("Xamarin.Forms.Page");
			if (!view.GetType ().IsSubclassOf (pageType)) {
				//view is not a page, wrap it in a content page
				var contentPageType = XamarinFormsCore.GetType ("Xamarin.Forms.ContentPage");
				var page = Activator.CreateInstance (contentPageType);
				var contentProp = contentPageType.GetProperty ("Content", BindingFlags.Public | BindingFlags.Instance);
				// A view that the Content property cannot hold is reported by type name.
				if (!contentProp.PropertyType.IsAssignableFrom (view.GetType ()))
					throw new UnsupportedTypeException (view.GetType ().FullName);
				
				contentProp.SetValue (page, view);
				view = page;
			}

			// Context and platform are set before the renderer is created, and the renderer is
			// attached to the page last.
			SetContext (view);
			SetPlatform (view);
			var renderer = CreatePageRenderer (view);
			SetPageRenderer (view, renderer);

			return new ViewRender {
				Renderer = renderer,
				View = view,
			};
		}

		/// <summary>
		/// With a type, installs a provider that returns the main XAML for the top-level type. For
		/// other types it returns the extra XAML whose x:Class resolves to that type, or null. It
		/// then runs the parameterless constructor. The provider is static and stays installed
		/// after return. Without a type, the XAML goes to XamlLoader.Create with true.
		/// </summary>
		object InstantiateObject (Type topLevelType, string xaml, Dictionary<string, List<string>> xamls)
		{
			if (topLevelType != null) {
				 Func<Type,string> access_function = current_type => {
					if (current_type != null) {
						if (current_type == topLevelType)
							return xaml;
						
						foreach (var asm_pair in xamls) {
							foreach (var each_xaml in asm_pair.Value) {
								// Every provider call re-parses each extra XAML; a malformed one
								// makes GetXamlFormType throw from inside the provider.
								var type = GetXamlFormType (each_xaml, asm_pair.Key);
								if (type != null && type == current_type) {
									return each_xaml;
								}
							}
						}
					}
					return null;
				 };
				XamlFileProvider.SetValue(null, access_function);
				var constructor = topLevelType.GetConstructor(Type.EmptyTypes);
				if (constructor != null) {
					return Activator.CreateInstance (topLevelType);
				}
				// Types without a public parameterless constructor are reported by full name.
				throw new XamarinFormsDefaultConstructorNotFoundException(topLevelType.FullName);
			}
			return LoadFromXamlDelegate.DynamicInvoke(xaml, true);
		}

		/// <summary>
		/// Returns the first extra XAML, in dictionary order, whose x:Class type is assignable to
		/// Application, paired with that type; null if none.
		/// </summary>
		Tuple<Type, string> GetApplicationTypeAndXaml (MonoTouch.Design.XamlRenderContext context)
		{
			var application = XamarinFormsCore.GetType ("Xamarin.Forms.Application");

			foreach (var asm_pair in context.ExtraXamls) {
				foreach (var each_xaml in asm_pair.Value) {
					var type = GetXamlFormType (each_xaml, asm_pair.Key);
					if (type != null && application.IsAssignableFrom (type)) {
						return Tuple.Create (type, each_xaml);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Resolves the root element's x:Class (2006 or 2009 XAML namespace) to a loaded type. It
		/// returns null when the root has no x:Class and throws
		/// XamarinFormsBaseClassNotFoundException when the class names no loadable type.
		/// </summary>
		Type GetXamlFormType (string xaml, string assemblyName)
		{
			Type rootType = null;

			using (var s = new StringReader (xaml)) {
				var doc = new XmlDocument ();
				// A null resolver keeps XmlDocument from fetching external DTDs or entities.
				doc.XmlResolver = null;
				try {
					doc.Load (s);
				} catch (XmlException e) {
					throw new XamarinFormsInvalidXamlException (e.LineNumber - 1);
				}

				var nsmgr = new XmlNamespaceManager (doc.NameTable);
				nsmgr.AddNamespace ("x", "http://schemas.microsoft.com/winfx/2006/xaml");
				nsmgr.AddNamespace ("x2009", "http://schemas.microsoft.com/winfx/2009/xaml");
				nsmgr.AddNamespace ("f", "http://xamarin.com/schemas/2014/forms");

				var node = doc.SelectSingleNode ("/*", nsmgr);

				if (node != null) {
					string rootClass = null;
					var rootClassAttribute = node.Attributes ["Class", "http://schemas.microsoft.com/winfx/2006/xaml"]
					                         ?? node.Attributes ["Class", "http://schemas.microsoft.com/winfx/2009/xaml"];
					if (rootClassAttribute == null)
						return null;
					rootClass = rootClassAttribute.Value;

					// Without an assembly name, the first loaded assembly that defines the class
					// wins; otherwise only the named assembly is searched.
					if (string.IsNullOrEmpty (assemblyName))
						rootType = AppDomain.CurrentDomain.GetAssemblies ().Select (asm => asm.GetType (rootClass)).FirstOrDefault (t => t != null);
					else {
						var assembly = AppDomain.CurrentDomain.GetAssemblies ()
							.Where (n => n.GetName ().Name == assemblyName)
							.FirstOrDefault ();
						rootType = assembly?.GetType (rootClass);
					}

					if (rootType == null)
						throw new XamarinFormsBaseClassNotFoundException ();
				}
			}
			return rootType;
		}

		/// <summary>
		/// Reads the renderer's public NativeView property by reflection.
		/// </summary>
		public object GetNativeView (object vcRenderer)
		{
			return vcRenderer.GetType ().GetProperty ("NativeView").GetValue (vcRenderer);
		}
	}

	/// <summary>
	/// Thrown by the loader constructor when a required Forms member cannot be resolved.
	/// </summary>
	public class XamarinFormsTooOldException : Exception { }
}
