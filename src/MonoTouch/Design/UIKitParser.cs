/*
 * Turns Interface Builder XML (xibs, storyboards, single scenes, controllers or views) into live
 * UIKit objects inside the designer process, lays them out, and copies the resulting frames back
 * into the model objects. Parse is the entry point: base.Parse builds the object graph through the
 * overridden hooks (InstantiateNativeObject, ParseFromXml, the ParseElement overloads). Parse then
 * applies frames and variations, attaches outlets, renders every controller or view, and matches
 * constraint conflicts. The static SwizzledViews map is shared state: Parse clears it,
 * instantiation registers each new controller with a null view, parsing a "view" element fills in
 * the view, and the swizzled loadView reads it when UIKit asks for the view.
 */
namespace MonoTouch.Design
{
	using AVKit;
	using CoreGraphics;
	using Foundation;
	using GLKit;
	using iAd;
	using MapKit;
	using MetalKit;
	using ObjCRuntime;
	using SceneKit;
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;
	using System.Xml.Linq;
	using UIKit;
	using Xamarin.Designer;

	/// <summary>
	/// Specializes ServerParser for UIKit: it maps element names to CLR types, creates native
	/// objects or placeholders, and drives layout so the models receive the frames UIKit computes.
	/// </summary>
	public class UIKitParser : ServerParser
	{
		public UIKitParser()
		{
		}

		/// <summary>
		/// Holds the MonoTouch-declared controller types whose loadView has already been replaced.
		/// It is never cleared, so each type is swizzled at most once for the life of the process.
		/// </summary>
		static HashSet<Type> SwizzledViewControllers = new HashSet<Type>();
		/// <summary>
		/// Maps each controller created by the static InstantiateNativeObject to the view parsed
		/// for it, or to null until a "view" element is seen. Controllers missing from the map keep
		/// the original loadView behaviour.
		/// </summary>
		public static Dictionary<UIViewController, UIView> SwizzledViews = new Dictionary<UIViewController, UIView>();

		/// <summary>
		/// Replaces loadView on the nearest type in the hierarchy that is declared in MonoTouch.
		/// For example, a custom subclass of UITableViewController swizzles UITableViewController
		/// itself, so every controller of that kind routes through SwizzledLoadView.
		/// </summary>
		static void SwizzleViewController(Type viewControllerType)
		{
			var type = viewControllerType;
			// Walks up base types and stops at the first MonoTouch-declared type, at object, or
			// when the chain ends.
			while (type != null && type != typeof(object) && !type.IsDeclaredInMonoTouch())
				type = type.BaseType;
			// Returns if no MonoTouch type was found; HashSet.Add returns false for a type already
			// swizzled, which prevents a second swizzle.
			if (type == null || !type.IsDeclaredInMonoTouch() || !SwizzledViewControllers.Add(type))
				return;
			var clazz = new Class(type);
			clazz.SwizzleInstanceMethod(Selector.GetHandle("loadView"), SwizzledLoadView);
		}

		/// <summary>
		/// Runs in place of loadView. For a registered controller it installs the parsed view or a
		/// placeholder and skips the original implementation; for any other controller it calls
		/// through to the original loadView.
		/// </summary>
		static void SwizzledLoadView(IMP0 originalLoadView, IntPtr id, IntPtr sel)
		{
			var vc = (UIViewController)Runtime.GetNSObject(id);
			UIView view;
			if (SwizzledViews.TryGetValue(vc, out view)) 
			{
				if (view == null)
				{
					// GLKit controllers get a GLKit placeholder. AVPlayerViewController leaves
					// view null, so the original loadView runs for it below.
					if (vc is GLKViewController)
					{
						view = new GLKPlaceholderView("GLKit View Controller", PlaceholderStyle.ViewController);
					}
					else if (vc is AVPlayerViewController)
					{
					}
					else
					{
						// Builds the placeholder label from the runtime type name with a leading
						// "UI" removed, so UITableViewController becomes "TableViewController"
						// before ToHumanString is applied.
						var placeholderText = vc.GetType().Name;
						if (placeholderText.StartsWith("UI", StringComparison.Ordinal))
							placeholderText = placeholderText.Substring(2);
						view = new PlaceholderView(placeholderText.ToHumanString(), PlaceholderStyle.ViewController);
					}
				}

				// A null view here means either the AVPlayerViewController case or nothing else
				// produced a view, so UIKit builds the view itself.
				if (view == null)
					originalLoadView(id, sel);
				else
					vc.View = view;
			} 
			else 
			{
				originalLoadView(id, sel);
			}
		}

		// Synthesizes lambda Funcs of the form:
		// static Func<ParseContext, object> InstantiateObjectMethods = 
		//     (a) => UIKit.UIView.InstantiateObject(a);
		static readonly Dictionary<Type, Func<ParseContext, object>> InstantiateObjectMethods = CreateInstantiateObjectMethods();
		/// <summary>
		/// Holds the TypeParser conversions, keyed by each method's return type; ParseFromXml looks
		/// them up by exact type.
		/// </summary>
		static readonly Dictionary<Type, Func<ParseContext, object>> XmlTypeConverters = CreateXmlTypeConverters();

		/// <summary>
		/// Reflects over every public static method of TypeInstantiators that takes exactly one
		/// ParseContext and compiles each into a Func keyed by its return type. Each return type
		/// may appear only once, because a duplicate makes Dictionary.Add throw during static
		/// initialization.
		/// </summary>
		static Dictionary<Type, Func<ParseContext, object>> CreateInstantiateObjectMethods()
		{
			var map = new Dictionary<Type, Func<ParseContext, object>>();
			foreach (var m in typeof(TypeInstantiators).GetMethods(BindingFlags.Static | BindingFlags.Public))
			{
				var parms = m.GetParameters();
				if (parms.Length == 1 && parms[0].ParameterType == typeof(ParseContext))
				{
					var parameter = Expression.Parameter(typeof(ParseContext), "a");
					// Expression.Convert boxes value-type results so that every method fits the
					// same Func<ParseContext, object> signature.
					var call = Expression.Convert(Expression.Call(null, m, parameter), typeof(object));
					// Compiling once at type initialization makes later lookups plain delegate
					// calls instead of reflection invokes.
					var lambda = Expression.Lambda<Func<ParseContext, object>> (call, parameter).Compile();
					map.Add(m.ReturnType, lambda);
				}
			}
			return map;
		}

		/// <summary>
		/// Builds the XmlTypeConverters table from TypeParser, using the same
		/// one-ParseContext-parameter filter and the same rule of one method per return type as
		/// CreateInstantiateObjectMethods.
		/// </summary>
		static Dictionary<Type, Func<ParseContext, object>> CreateXmlTypeConverters()
		{
			var map = new Dictionary<Type, Func<ParseContext, object>>();
			foreach (var m in typeof(TypeParser).GetMethods(BindingFlags.Static | BindingFlags.Public))
			{
				var parms = m.GetParameters();
				if (parms.Length == 1 && parms[0].ParameterType == typeof(ParseContext))
				{
					var parameter = Expression.Parameter(typeof(ParseContext), "a");
					var call = Expression.Convert(Expression.Call(null, m, parameter), typeof(object));
					var lambda = Expression.Lambda<Func<ParseContext, object>> (call, parameter).Compile();
					map.Add(m.ReturnType, lambda);
				}
			}
			return map;
		}

		/// <summary>
		/// Adds conversions to native-sized numbers and to CoreGraphics structs before deferring to
		/// the base conversion. For example, the string "1.5" becomes the float 1.5 under the
		/// invariant culture and then an nfloat, whatever the machine's decimal separator is.
		/// </summary>
		protected override object ChangeType(object value, Type type)
		{
			if (type == typeof(nfloat))
			{
				return (nfloat)(float)Convert.ChangeType(value, typeof(float), CultureInfo.InvariantCulture);
			}
			if (type == typeof(nint))
			{
				return (nint)(int)Convert.ChangeType(value, typeof(int), CultureInfo.InvariantCulture);
			}
			if (type == typeof(nuint))
			{
				return (nuint)(uint)Convert.ChangeType(value, typeof(uint), CultureInfo.InvariantCulture);
			}
			// The struct conversions apply only when the source is the matching System.Drawing
			// struct; any other source for CGSize, CGRect or CGPoint goes to base.ChangeType.
			if (type == typeof(CGSize) && value is SizeF)
			{
				var size = (SizeF)value;
				return new CGSize(size.Width, size.Height);
			}
			if (type == typeof(CGRect) && value is RectangleF)
			{
				var rect = (RectangleF)value;
				return new CGRect(rect.X, rect.Y, rect.Width, rect.Height);
			}
			if (type == typeof(CGPoint) && value is PointF)
			{
				var point = (PointF)value;
				return new CGPoint(point.X, point.Y);
			}
			return base.ChangeType(value, type);
		}

		protected override PropertyInfo XmlPropertyToClrProperty(object value, string localName)
		{
			return ServerTypeSystem.XmlPropertyToClrProperty(value.GetType(), localName);
		}

		protected override object XmlToEnum(Type enumType, string localName)
		{
			return ServerTypeSystem.XmlToEnum(enumType, localName);
		}

		/// <summary>
		/// Resolves the CLR type from the element name first and fails if the name is unknown, even
		/// when a customClass is given. A customClass that CustomClassManager resolves replaces the
		/// XML type; a null result keeps the XML type.
		/// </summary>
		protected override bool ParseFromXml(ParseContext context, out object result)
		{
			Type customType = null;
			var customClassName = context.AsXElement.AttributeOrDefault("customClass");
			if (!String.IsNullOrWhiteSpace(customClassName))
				customType = ((Server.CustomClassManager)context.CustomClassManager).ToType(customClassName);

			Type type;
			if (!ServerTypeSystem.XmlTypeToClrType(context.LocalName, out type, context.IsWatchKitStoryboard))
			{
				result = null;
				return false;
			}

			if (customType == null)
			{
				customType = type;
			}

			return ParseFromXml(context, customType, out result);
		}

		/// <summary>
		/// Tries the base parser first. If that fails, it tries a TypeParser converter keyed by the
		/// exact type, without looking up base types. A converter exception is logged and rethrown,
		/// and a missing converter returns false with a null result.
		/// </summary>
		protected override bool ParseFromXml(ParseContext context, Type type, out object result)
		{
			if (base.ParseFromXml(context, type, out result))
				return true;

			Func<ParseContext, object> method = null;
			try
			{
				if (XmlTypeConverters.TryGetValue(type, out method))
				{
					result = method(context);
					return true;
				}
			}
			catch (Exception e)
			{
				LoggingService.LogError("Error in type parser for: {0}{1}{2}", type, Environment.NewLine, e);
				throw;
			}

			result = null;
			return false;
		}

		public override object Parse(ParseContext context)
		{
			// Clears the map before base.Parse, because instantiation during base.Parse registers
			// the controllers of this parse, and stale entries from an earlier document must not
			// steer loadView.
			SwizzledViews.Clear();

			var timer = Stopwatch.StartNew();
			// Builds the native object graph and fills context.Cache; every later step depends on
			// both.
			var result = base.Parse(context);

			var xib = context.ModelObject as Xib;
			var storyboard = context.ModelObject as Storyboard;
			var scene = context.ModelObject as Scene;
			var controller = context.ModelObject as ProxiedViewController;
			var view = context.ModelObject as ProxiedUiKitObject;
			var constraintMatcher = new Server.ConstraintModelMatcher();

			// Pushes model frames (and legacy insets) onto the native views before variations,
			// outlets and rendering see them.
			if (context.ModelObject != null)
				UpdateNativeFrameFromModel(context.ModelObject);

			if (xib != null)
			{
				foreach (var vc in xib.Objects.OfType<ProxiedViewController>())
					ApplyVariations(vc);
				foreach (var v in xib.Objects.OfType<ProxiedView>())
					ApplyVariations(v);
			}
			else if (storyboard != null)
			{
				foreach (var s in storyboard.Scenes)
					ApplyVariations(s);
			}
			else
			{
				ApplyVariations(context.ModelObject);
			}

			// Outlets are attached only after the whole graph exists, because destinations are
			// looked up by id in context.Cache.
			if (xib != null) 
			{
				foreach (var model in xib.Objects.OfType<ProxiedUiKitObject>())
					AttachOutlets(model, context);
			} 
			else if (storyboard != null) 
			{
				foreach (var model in storyboard.Scenes)
					AttachOutlets(model.ViewController, context);
			} 
			else if (scene != null)
			{
				AttachOutlets(scene.ViewController, context);
			} 
			else if (controller != null)
			{
				AttachOutlets(controller, context);
			}
			else if (view != null)
			{
				AttachOutlets(view, context);
			}

			var window = (UIWindow)context.Window;
			// When context.Storyboard is not a Storyboard, the null-conditional yields null and
			// the window's tint is reset to null.
			if (!NativeExtensions.ApplicationUsesLegacyUI)
				window.TintColor = (UIColor)(context.Storyboard as Storyboard)?.GlobalTintColor;

			var renderStart = DateTime.Now;
			Render(context);
			var renderTime = (DateTime.Now - renderStart).TotalMilliseconds;

			// Constraint conflict matching runs only for the root context, and only when there is
			// no storyboard or the storyboard uses Auto Layout.
			if (context.IsRoot)
				if (context.Storyboard == null || context.Storyboard.UseAutolayout) 
				{
					var matchStart = DateTime.Now;
					constraintMatcher.ParseLogsIfNecessary();
					constraintMatcher.MatchConflictsWithModel(context.ModelObject);
					LoggingService.LogInfo("Matching constraints took: {0}", (DateTime.Now - matchStart).TotalMilliseconds);
				}

			timer.Stop();
			LoggingService.LogInfo("Rendering took: {0}ms", renderTime);
			LoggingService.LogInfo("Server parse took {0}ms", timer.ElapsedMilliseconds);
			return result;
		}

		/// <summary>
		/// Visits every VisualObject descendant whose element carries a frame or frameInset and
		/// copies the model frame to the native view. Under the legacy UI it first adds the
		/// insetFor6xAndEarlier inset and stores the negated inset as DocumentFrameDelta. For
		/// example, inset (0,20,0,-20) turns (0,0,320,480) into (0,20,320,460) with delta
		/// (0,-20,0,20).
		/// </summary>
		void UpdateNativeFrameFromModel(ModelObject root)
		{
			foreach (var model in root.WalkChildren().OfType<VisualObject>())
			{
				if (model.Element.GetFrameOrFrameInset() == null)
				{
					continue;
				}

				var frame = model.Frame;
				var element = model.Element;
				var obj = (model as ProxiedUiKitObject)?.ProxiedObject;
				if (NativeExtensions.ApplicationUsesLegacyUI)
				{
					var inset = element.GetInset("insetFor6xAndEarlier");
					// A "variation" element without its own inset falls back to the inset on its
					// parent element.
					if (!inset.HasValue && element.Name.LocalName == "variation")
						inset = element.Parent.GetInset("insetFor6xAndEarlier");

					if (inset.HasValue)
					{
						frame.X += inset.Value.X;
						frame.Y += inset.Value.Y;
						frame.Width += inset.Value.Width;
						frame.Height += inset.Value.Height;
						model.DocumentFrameDelta = new RectangleF(-inset.Value.X, -inset.Value.Y, -inset.Value.Width, -inset.Value.Height);
					}
				}

				var bar = model as ProxiedBar;
				// A bar owned by its controller only has its model frame updated; its native frame
				// is left to the controller. Other native views get the frame directly.
				if (bar != null && bar.IsOwnedByController)
					model.SetFrame(frame, false);
				else if (obj is UIView)
					((UIView)obj).Frame = frame;
			}
		}

		/// <summary>
		/// Unwraps a scene to its controller and a controller to its root view, then hides the
		/// native view of every model that is not installed, recursing through subviews. It only
		/// sets Hidden to true and never clears it. Models that are not views after unwrapping are
		/// ignored.
		/// </summary>
		internal static void ApplyVariations(ModelObject model)
		{
			var scene = model as Scene;
			if (scene != null)
				model = scene.ViewController;
			var controller = model as ProxiedViewController;
			if (controller != null)
				model = controller.View;
			var view = model as ProxiedView;
			if (view != null)
			{
				var native = view.ProxiedObject as UIView;
				if (native != null) 
				{
					if (!view.Installed) 
						native.Hidden = true;
				}
				foreach (var child in view.Subviews)
					ApplyVariations(child);
			}
		}

		/// <summary>
		/// Chooses what to render from the kind of context.ModelObject and returns after the first
		/// match. Each controller, scene or view is rendered inside its own NSAutoreleasePool, so
		/// native temporaries are released item by item. Within a xib, controllers render before
		/// standalone views; any other UIKit object is only preflighted.
		/// </summary>
		internal static void Render(ParseContext context)
		{
			var xib = context.ModelObject as Xib;
			if (xib != null)
			{
				foreach (var vc in xib.Objects.OfType<ProxiedViewController>())
					using (new NSAutoreleasePool())
						RenderTheViewController(vc, context);
				foreach (var v in xib.Objects.OfType<ProxiedView>())
					using (new NSAutoreleasePool())
						RenderTheView(v, context);
				return;
			} 

			var storyboard = context.ModelObject as Storyboard;
			if (storyboard != null)
			{
				foreach (var storyboardScene in storyboard.Scenes)
				{
					using (new NSAutoreleasePool())
						RenderTheScene(storyboardScene, context);
				}
				return;
			}

			var scene = context.ModelObject as Scene;
			if (scene != null) 
			{
				using (new NSAutoreleasePool())
					RenderTheScene(scene, context);
				return;
			}

			var controller = context.ModelObject as ProxiedViewController;
			if (controller != null)
			{
				using (new NSAutoreleasePool())
					RenderTheViewController(controller, context);
				return;
			}

			var view = context.ModelObject as ProxiedView;
			if (view != null) 
			{
				using (new NSAutoreleasePool())
					RenderTheView(view, context);
				return;
			}

			var o = context.ModelObject as ProxiedUiKitObject;
			if (o != null)
			{
				Server.Renderer.Preflight(o);
			}
		}

		/// <summary>
		/// Records a failure on the view's model instead of propagating it, so one broken top-level
		/// view does not stop the others in the same xib from rendering.
		/// </summary>
		static void RenderTheView(ProxiedView view, ParseContext context)
		{
			try
			{
				RenderTheViewCore(view, context);
			}
			catch (Exception ex)
			{
				view.SetError(ex);
			}
		}

		/// <summary>
		/// Lays out a standalone view in two constraint passes. First it adds temporary frame
		/// constraints and the filtered real constraints, then refreshes frames, renders, refreshes
		/// again, and attaches all constraints. A final layout and refresh follow, and the view is
		/// moved back to its original location.
		/// </summary>
		static void RenderTheViewCore(ProxiedView view, ParseContext context)
		{
			var window = (UIWindow)context.Window;

			var native = view.ProxiedObject as UIView;
			// Remembers the origin before layout so it can be restored at the end; layout inside
			// the window must not move the view within the document.
			var location = view.Frame.Location;
			if (native != null)
				location = new PointF((float)native.Frame.Location.X, (float)native.Frame.Location.Y);

			Server.Renderer.Preflight(view);

			var metrics = view.SimulatedMetrics;
			// A top-level xib view with simulated metrics takes its metrics from the storyboard
			// instead of its own.
			if (context.Storyboard != null && view.Parent is Xib && view.HasSimulatedMetrics)
				metrics = context.Storyboard.CalculateMetrics(view);
			Server.Renderer.ApplyMetrics(metrics, window, view, view.ProxiedObject);

			if (native != null)
			{
				try
				{
					// The window's root view is laid out before this view, so the view is measured
					// in an up-to-date hierarchy.
					window.RootViewController.View.SetNeedsLayout();
					window.RootViewController.View.LayoutIfNeeded();

					native.SetNeedsLayout();
					native.LayoutIfNeeded();
				}
				catch (Exception ex)
				{
					view.SetError(ex);
				}
			}

			// The order matters: temporary frame constraints go in first, and AttachConstraints
			// removes them again when real constraints involve the view.
			CreateConstraintsForFrame(view);
			AttachConstraints(view, context, false);
			RefreshFrames(view, context, false);

			RecursiveRender(window, view);

			RefreshFrames(view, context, false);
			AttachConstraints(view, context, true);

			try
			{
				if (native != null)
					native.LayoutIfNeeded();
				RefreshFrames(view, context, true);
			}
			catch (Exception ex)
			{
				view.SetError(ex);
			}

			RefreshSizeProperties(view);
			// Restores the original origin with the laid-out size, and does the same for the
			// constrained frame when constraints affect the view.
			view.SetFrame(new RectangleF(location, view.Frame.Size), false);

			if (Constraint.HasConstraintsAffecting(view))
				view.ConstrainedFrame = new RectangleF(location, view.ConstrainedFrame.Size);
		}

		/// <summary>
		/// For each outlet, it scans the object's [Export] properties, public or not, for one whose
		/// selector (or its name, when the selector is null) equals the outlet's property. It then
		/// assigns the destination found in context.Cache, unwrapping placeholders to their actual
		/// object. A destination missing from the cache leaves the property unset. Any exception
		/// stops the remaining outlets of this model and is recorded on it.
		/// </summary>
		static void AttachOutlets(ProxiedUiKitObject model, ParseContext context)
		{
			if (model == null || model.ProxiedObject == null)
				return;

			var obj = model.ProxiedObject;
			// Placeholders stand in for another type, so their properties cannot receive the real
			// type's outlets.
			if (obj is IPlaceholder)
				return;
			var type = obj.GetType();
			try
			{
				foreach (var outlet in model.Outlets)
				{
					foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
					{
						var export = prop.GetCustomAttribute<ExportAttribute>(true);
						if (export == null)
							continue;
						if (outlet.Property != (export.Selector ?? prop.Name))
							continue;

						object dest;
						if (context.Cache.TryGetValue(outlet.Destination, out dest))
						{
							var placeholder = dest as IPlaceholder;
							if (placeholder != null)
								dest = placeholder.ActualObject;

							prop.SetValue(obj, dest);
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				model.SetError(ex);
			}
		}

		/// <summary>
		/// This overload and the one below unwrap a scene to its controller and the controller to
		/// its root view. The native controller is passed down so that constraints to its layout
		/// guides can be built.
		/// </summary>
		static void AttachConstraints(Scene scene, ParseContext context, bool attachAllConstraints)
		{
			if (scene == null)
				return;
			AttachConstraints(scene.ViewController, context, attachAllConstraints);
		}

		static void AttachConstraints(ProxiedViewController controller, ParseContext context, bool attachAllConstraints)
		{
			if (controller == null)
				return;
			AttachConstraints(controller.View, context, attachAllConstraints, (UIViewController)controller.ProxiedObject);
		}

		/// <summary>
		/// Attaches constraints depth-first: children are processed before this view adds its own
		/// batch. With attachAllConstraints false, only the FilterConstraints subset is used. The
		/// parent's native constraints are passed down, so a view constrained only from its parent
		/// still counts as constrained.
		/// </summary>
		static void AttachConstraints(ProxiedView view, ParseContext context, bool attachAllConstraints, UIViewController parentController = null, NSLayoutConstraint[] parentConstraints = null)
		{
			if (view == null)
				return;

			var nativeView = view.ProxiedObject as UIView;
			NSLayoutConstraint[] constraints = null;
			if (nativeView != null)
			{
				var originalConstraints = view.Constraints;
				if (!attachAllConstraints)
					originalConstraints = FilterConstraints(view);
				// Keeps installed constraints that have a native NSLayoutConstraint and do not
				// involve a layout guide; layout-guide constraints are handled separately below.
				constraints = originalConstraints.Where(c => c.Installed && !IsLayoutGuideInvolvedIn(context, c)).Select(c => new {c, s = c.ProxiedObject as NSLayoutConstraint })
				.Where(a => a.s != null).Select(a => a.s).ToArray();

				// Constraints involving the layout guides of the parent view controller are
				// created on demand and attached together with the view's own constraints.
				if (parentController != null)
				{
					// Layout-guide constraints are created lazily and cached on the model, so the
					// first and second passes reuse the same native instance.
					var layoutGuideConstraints = (attachAllConstraints ? view.Constraints : FilterConstraints(view)).Where(c => c.Installed && IsLayoutGuideInvolvedIn(context, c)).Select(c => CreateLayoutGuideConstraintIfNecessary(context, parentController, c));
					constraints = constraints.Concat(layoutGuideConstraints).ToArray();
				}

				// Once real constraints touch this view, the temporary width, height, leading and
				// top constraints from CreateConstraintsForFrame are removed so they cannot
				// conflict. The superview's share is removed from the superview, because it was
				// added there.
				if (!view.TranslatesAutoresizingMaskIntoConstraints && IsConstrained(nativeView, constraints, parentConstraints))
				{
					if (view.TemporaryConstraints != null)
					{
						nativeView.RemoveConstraints(view.TemporaryConstraints);
						view.TemporaryConstraints = null;
					}
					if (view.TemporarySuperviewConstraints != null)
					{
						nativeView.Superview.RemoveConstraints(view.TemporarySuperviewConstraints);
						view.TemporarySuperviewConstraints = null;
					}
				}
			}

			// Children receive this view's constraint array as their parentConstraints.
			foreach (var subview in view.Subviews)
				AttachConstraints(subview, context, attachAllConstraints, parentController, constraints);

			if (constraints != null && constraints.Length > 0)
				nativeView.AddConstraints(constraints.Where(t => !nativeView.Constraints.Contains(t)).ToArray()); // Xcode only adds new constraints

		}

		/// <summary>
		/// Selects the constraints to attach in the first pass. It finds the enclosing controller,
		/// and a view with none gets an empty set. A constraint is kept when at least one endpoint
		/// is a view without a frame element and the endpoints are not two views that both differ
		/// from this one. For example, a constraint between siblings A and B stored on their parent
		/// is skipped when filtering the parent.
		/// </summary>
		static Constraint[] FilterConstraints(ProxiedView view)
		{
			ModelObject p = view;
			while (!(p is ProxiedViewController))
			{
				if (p == null)
					return new Constraint[0];
				p = p.Parent;
			}

			var children = p.ToLookupDictionary();
			return view.Constraints.Where(t =>
			{
				ProxiedView first = (string.IsNullOrEmpty(t.FirstItem) ? null : children[t.FirstItem]) as ProxiedView;
				ProxiedView second = (string.IsNullOrEmpty(t.SecondItem) ? null : children[t.SecondItem]) as ProxiedView;
				// A constraint that names neither item, such as a size constraint on its owner, is
				// treated as involving its parent view.
				if (first == null && second == null)
					first = t.Parent as ProxiedView;

				if (first != null && first.Id != view.Id && second != null && second.Id != view.Id)
					return false;

				if (first != null && !first.HasFrameElement)
					return true;
				if (second != null && !second.HasFrameElement)
					return true;

				return false;
			}).ToArray();
		}

		static void CreateConstraintsForFrame(ProxiedViewController model)
		{
			if (model.View != null)
				CreateConstraintsForFrame(model.View);
		}

		/// <summary>
		/// For each constrainable view with a superview that does not translate its autoresizing
		/// mask, it pins the model frame with temporary constraints. Width and height go on the
		/// view; leading and top go on the superview. Both sets are stored on the model for
		/// AttachConstraints to remove later, and the method recurses into every child whether or
		/// not the view itself qualified.
		/// </summary>
		static void CreateConstraintsForFrame(ProxiedView model)
		{
			var nativeView = model.ProxiedObject as UIView;
			var superview = nativeView != null ? nativeView.Superview : null;

			// BUG: ModelObject already sets Frame, but it doesn't seem to be correct in all cases
			if (model.CanConstrain && nativeView != null && superview != null && !nativeView.TranslatesAutoresizingMaskIntoConstraints)
			{
				// Constraints act on the alignment rectangle, so the frame is converted first;
				// otherwise views with alignment insets would be pinned at the wrong size.
				var r = nativeView.AlignmentRectForFrame(model.Frame);

				var width = NSLayoutConstraint.Create(nativeView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, r.Width);
				var height = NSLayoutConstraint.Create(nativeView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, r.Height);

				// A stack view with arranged subviews is probed. Its installed supporting
				// constraints are added, the ambiguous layout variables are read, and the
				// constraints are removed again. The fixed width or height is dropped when there
				// are no supporting constraints or when that axis is reported as ambiguous.
				if (model is ProxiedStackView && model.Subviews.Length > 0)
				{
					var temporaryConstraints = model.GetSupportingConstraints().Where(t => t.Installed).ToArray();
					var friendlyTemporaryConstraints = temporaryConstraints.Where(t => t.ParentView == model);
					var friendlyNativeConstraints = friendlyTemporaryConstraints.Select(t => (NSLayoutConstraint)t.ProxiedObject).Where(o => o != null).ToArray();
					var superviewTemporaryConstraints = temporaryConstraints.Where(t => t.ParentView == model.Parent);
					var superviewNativeConstraints = superviewTemporaryConstraints.Select(t => (NSLayoutConstraint)t.ProxiedObject).Where(o => o != null).ToArray();

					nativeView.AddConstraints(friendlyNativeConstraints);
					superview.AddConstraints(superviewNativeConstraints);

					var ambiguous = nativeView.GetLayoutVariablesWithAmbiguousValue().ToArray();
					nativeView.RemoveConstraints(friendlyNativeConstraints);
					superview.RemoveConstraints(superviewNativeConstraints);

					if (temporaryConstraints.Length == 0 || ambiguous.Any(t => t == ConstraintTypeFlags.Width))
						width = null;
					if (temporaryConstraints.Length == 0 || ambiguous.Any(t => t == ConstraintTypeFlags.Height))
						height = null;
				}

				if (model.HasFrameElement) 
				{
					// A child of a stack view only has a fixed size on axes where it has no
					// intrinsic size, and it never gets leading or top constraints, because the
					// stack view positions its arranged subviews.
					if (model.Parent is ProxiedStackView)
						model.TemporaryConstraints = new[] { nativeView.IntrinsicContentSize.Width == UIView.NoIntrinsicMetric ? width : null, nativeView.IntrinsicContentSize.Height == UIView.NoIntrinsicMetric ? height : null }.Where(t => t != null).ToArray();
					else
						model.TemporaryConstraints = new[] { width, height }.Where(t => t != null).ToArray();
					
					if (model.TemporaryConstraints != null)
						nativeView.AddConstraints(model.TemporaryConstraints);

					if (!(model.Parent is ProxiedStackView))
					{
						var leading = NSLayoutConstraint.Create(nativeView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, superview, NSLayoutAttribute.Leading, 1, r.X);
						var top = NSLayoutConstraint.Create(nativeView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, superview, NSLayoutAttribute.Top, 1, r.Y);
						model.TemporarySuperviewConstraints = new[] { leading, top };

						superview.AddConstraints(model.TemporarySuperviewConstraints);
					}
				}
			}

			foreach (var child in model.Subviews)
				CreateConstraintsForFrame(child);
		}

		/// <summary>
		/// Reports whether the view appears as either item of any of its own new constraints or any
		/// of its parent's constraints; a null parent set counts as empty.
		/// </summary>
		static bool IsConstrained(UIView view, NSLayoutConstraint[] newConstraints, IEnumerable<NSLayoutConstraint> parentConstraints)
		{
			return newConstraints.Concat(parentConstraints ?? Enumerable.Empty<NSLayoutConstraint>()).Any(c => c.FirstItem == view || c.SecondItem == view);
		}

		/// <summary>
		/// An endpoint counts as a layout guide when its id resolves in context.Cache to an
		/// IUILayoutSupport object.
		/// </summary>
		static bool IsLayoutGuideInvolvedIn(ParseContext context, Constraint c)
		{
			object obj;
			return (c.FirstItem != null && context.Cache.TryGetValue(c.FirstItem, out obj) && obj is IUILayoutSupport)
				|| (c.SecondItem != null && context.Cache.TryGetValue(c.SecondItem, out obj) && obj is IUILayoutSupport);
		}

		/// <summary>
		/// Translates the designer's attribute enum to UIKit's, member by member. Any value not
		/// listed maps to the enum's zero value.
		/// </summary>
		static NSLayoutAttribute DesignerLayoutAttributeToUIKitLayoutAttribute(LayoutAttribute attribute)
		{
			switch (attribute)
			{
				case LayoutAttribute.NotAnAttribute:
					return NSLayoutAttribute.NoAttribute;
				case LayoutAttribute.Left:
					return NSLayoutAttribute.Left;
				case LayoutAttribute.Right:
					return NSLayoutAttribute.Right;
				case LayoutAttribute.Top:
					return NSLayoutAttribute.Top;
				case LayoutAttribute.Bottom:
					return NSLayoutAttribute.Bottom;
				case LayoutAttribute.Leading:
					return NSLayoutAttribute.Leading;
				case LayoutAttribute.Trailing:
					return NSLayoutAttribute.Trailing;
				case LayoutAttribute.Width:
					return NSLayoutAttribute.Width;
				case LayoutAttribute.Height:
					return NSLayoutAttribute.Height;
				case LayoutAttribute.CenterX:
					return NSLayoutAttribute.CenterX;
				case LayoutAttribute.CenterY:
					return NSLayoutAttribute.CenterY;
				case LayoutAttribute.Baseline:
					return NSLayoutAttribute.Baseline;
				case LayoutAttribute.FirstBaseline:
					return NSLayoutAttribute.FirstBaseline;
				case LayoutAttribute.LeftMargin:
					return NSLayoutAttribute.LeftMargin;
				case LayoutAttribute.RightMargin:
					return NSLayoutAttribute.RightMargin;
				case LayoutAttribute.TopMargin:
					return NSLayoutAttribute.TopMargin;
				case LayoutAttribute.BottomMargin:
					return NSLayoutAttribute.BottomMargin;
				case LayoutAttribute.LeadingMargin:
					return NSLayoutAttribute.LeadingMargin;
				case LayoutAttribute.TrailingMargin:
					return NSLayoutAttribute.TrailingMargin;
				case LayoutAttribute.CenterXWithinMargins:
					return NSLayoutAttribute.CenterXWithinMargins;
				case LayoutAttribute.CenterYWithinMargins:
					return NSLayoutAttribute.CenterYWithinMargins;
				default:
					return default(NSLayoutAttribute);
			}
		}

		/// <summary>
		/// Returns the already-built native constraint when one exists. Otherwise it builds one
		/// from the cached items and stores it on the model. Caching keeps a single instance per
		/// model, which the Contains check in AttachConstraints relies on to avoid adding it twice.
		/// The designer relation value is cast directly to NSLayoutRelation.
		/// </summary>
		static NSLayoutConstraint CreateLayoutGuideConstraintIfNecessary(ParseContext context, UIViewController controller, Constraint constraint)
		{
			if (constraint.ProxiedObject != null)
				return (NSLayoutConstraint)constraint.ProxiedObject;

			var firstAttribute = DesignerLayoutAttributeToUIKitLayoutAttribute(constraint.FirstAttribute);
			var secondAttribute = DesignerLayoutAttributeToUIKitLayoutAttribute(constraint.SecondAttribute);

			object firstItem;
			context.Cache.TryGetValue(constraint.FirstItem, out firstItem);
			object secondItem;
			context.Cache.TryGetValue(constraint.SecondItem, out secondItem);

			var result = NSLayoutConstraint.Create((INativeObject)firstItem, firstAttribute, (NSLayoutRelation)constraint.Relation, (INativeObject)secondItem, secondAttribute, constraint.Multiplier, constraint.Constant);
			constraint.ProxiedObject = result;
			return result;
		}

		/// <summary>
		/// Creates the native object for the current element after the base hook declines. A
		/// customClass that subclasses the XML type replaces it; one that does not is recorded as
		/// an error and ignored. An object already cached under the element's id is reused instead
		/// of created. Creation failures become error placeholders, fall back to the plain XML
		/// type, or are logged and return null.
		/// </summary>
		protected override object InstantiateNativeObject(ParseContext context, out Xamarin.Designer.ProxiedException error)
		{
			var result = base.InstantiateNativeObject(context, out error);
			if (result != null)
				return result;

			Type type = null;
			if (!ServerTypeSystem.XmlTypeToClrType(context.LocalName, out type, context.IsWatchKitStoryboard) || type == null)
			{
				return null;
			}

			var xml_type = type;
			var customClassName = context.AsXElement.AttributeOrDefault("customClass");
			CustomClassInfo customClass = ((Server.CustomClassManager)context.CustomClassManager).TryGetCustomClassInfo(customClassName);
			if (customClass != null) 
			{
				if (type.IsAssignableFrom(customClass.Type))
				{
					type = customClass.Type;
				}
				else
				{
					error = new ProxiedException(string.Format ("Custom class of type '{0}' is not a subclass of '{1}'", 
						customClass.Type.FullName, type.FullName));
					customClass = null;
				}
			}

			// There is no such thing as a UICollectionViewLayout in the designer files, but there
			// is such a thing as a UICollectionViewFlowLayout.
			if (type == typeof (UICollectionViewLayout))
				type = typeof (UICollectionViewFlowLayout);

			// Swizzling happens before instantiation, so the new controller's loadView already
			// routes through SwizzledLoadView.
			if (typeof (UIViewController).IsAssignableFrom(type))
				SwizzleViewController(type);

			Func<ParseContext, object> method = null;
			var id = context.AsXElement.GetId();
			// TryGetValue writes to result, so a cache hit returns the existing object and skips
			// creation entirely.
			if (string.IsNullOrEmpty(id) || !context.Cache.TryGetValue(id, out result)) 
			{
				try
				{
					// A TypeInstantiators method for the exact resolved type takes priority over
					// generic creation.
					if (InstantiateObjectMethods.TryGetValue(type, out method)) 
					{
						result = method(context);
					} 
					else 
					{
						if (customClass != null && customClass.StaticCtorException != null)
							throw customClass.StaticCtorException;

						result = InstantiateNativeObject(context, type, customClass);

						var component = result as IComponent;
						if (component != null)
							component.Site = new Server.DesignerSite();
					}
				}
				catch (Exception e)
				{
					error = new ProxiedException(e);
					// Fallback order: a plain UIView or an unsupported UIView subclass becomes an
					// error placeholder view, and an unsupported controller becomes a placeholder
					// controller. When no instantiator was tried, creation is retried with the XML
					// type and without the custom class. Otherwise the failure is logged and null
					// is returned.
					if (xml_type == typeof(UIView) || (!NativeExtensions.IsSupported(xml_type) && typeof(UIView).IsAssignableFrom(xml_type))) {
						result = new PlaceholderView(type.Name, PlaceholderStyle.Error | PlaceholderStyle.CenterView, type);
					} else if (!NativeExtensions.IsSupported(xml_type) && typeof (UIViewController).IsAssignableFrom(xml_type)) {
						result = new PlaceholderViewController(type.Name, PlaceholderStyle.Error | PlaceholderStyle.Inset | PlaceholderStyle.CenterViewController, type);
					} else if (method == null) {
						if (InstantiateObjectMethods.TryGetValue(xml_type, out method))
							result = method(context);
						else
							result = InstantiateNativeObject(context, xml_type, null);
					} else {
						LoggingService.LogError("Could not create: {0}{1}{2}", type, Environment.NewLine, e);
						return null;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Creates a native object of a resolved type. SceneKit and MetalKit views always become
		/// labelled placeholders. UISearchDisplayController becomes UISearchController on iOS 8 or
		/// later. Unsupported types become error placeholders, or null for gesture recognizers; any
		/// other unsupported type throws NotSupportedException.
		/// </summary>
		static object InstantiateNativeObject(ParseContext context, Type type, CustomClassInfo cci = null)
		{
			if (typeof(SCNView).IsAssignableFrom(type))
				return new PlaceholderView("Scene Kit View", PlaceholderStyle.CenterView, type);
			else if (typeof(MTKView).IsAssignableFrom(type))
				return new PlaceholderView("Metal Kit View", PlaceholderStyle.CenterView, type);
			if (typeof(UISearchDisplayController).IsAssignableFrom(type) && AtLeastiOS8)
				type = typeof(UISearchController);
			if (!NativeExtensions.IsSupported(type))
			{
				if (typeof(UIViewController).IsAssignableFrom(type))
					return new PlaceholderViewController(type.Name, PlaceholderStyle.Error | PlaceholderStyle.Inset | PlaceholderStyle.CenterViewController, type);
				if (typeof(UIView).IsAssignableFrom(type))
					return new PlaceholderView(type.Name, PlaceholderStyle.Error | PlaceholderStyle.CenterView, type);
				if (typeof(UIGestureRecognizer).IsAssignableFrom(type))
					return null;
				throw new NotSupportedException(string.Format("Could not create a placeholder for the unsupported type '{0}'", type.FullName));
			}

			// UIStackView attempts to auto-fill space inside of it at init. We need to disable those behaviors on our proxy
			// stack view, so we override the init.
			if (typeof(UIStackView) == type)
				type = typeof(DesignerStackView);

			object result;

			// Without custom class info, the type's parameterless constructor is used.
			if (cci == null)
			{
				result = Activator.CreateInstance(type);
			}
			else 
			{
				// With a custom class, the Objective-C class must be registered; a zero handle
				// means it is not, and creation is refused.
				var klass = new Class(type);
				if (klass.Handle == IntPtr.Zero)
					throw new NotSupportedException("The designer does not support loading third-party Objective-C libraries.");

				// Remove the visual user data from the type to prevent 
				// calling our swizzle methods after our init's
	            type.RemoveOverride(NativeExtensions.Selectors.init);

				IntPtr handle;

				var buttonType = context.AsXElement.AttributeOrDefault("buttonType");

				// Button subclasses are created through buttonWithType so that the XML buttonType
				// takes effect, because a UIButton's type is fixed once it is created.
				if (buttonType != null && type.IsSubclassOf(typeof (UIButton)))
					handle = NativeExtensions.ButtonWithType(klass, ServerTypeSystem.XmlToEnum<UIButtonType>(buttonType));
				else
					handle = klass.AllocInit();

				// The managed wrapper is built around the allocated handle through the type's
				// IntPtr constructor.
				result = Activator.CreateInstance(type, handle);
			}

			// Registering the controller with a null view means the swizzled loadView supplies a
			// placeholder unless a "view" element later provides the parsed view.
			if (result is UIViewController)
				SwizzledViews.Add((UIViewController)result, null);

			return result;
		}

		/// <summary>
		/// Swaps views that are not rendered live for labelled placeholders. Map, web, ad-banner
		/// and SceneKit views keep the original object inside the placeholder; the GLKit
		/// placeholder does not. Date pickers are swapped only on iOS 8.x, and a window becomes an
		/// empty UIView.
		/// </summary>
		protected override object WrapViewForRendering(object view)
		{
			if (view is MKMapView)
				return new PlaceholderView("Map View", PlaceholderStyle.CenterView, view.GetType(), view);
			if (view is UIWebView)
				return new PlaceholderView("Web View", PlaceholderStyle.CenterView, view.GetType(), view);
			if (view is ADBannerView)
				return new PlaceholderView("Ad Banner View", PlaceholderStyle.CenterView, view.GetType(), view);
			if (view is UIDatePicker && AtLeastiOS8 && !AtLeastiOS9)
				return new PlaceholderView("Date Picker View", PlaceholderStyle.CenterView, view.GetType(), view);

			if (view is GLKView)
				return new GLKPlaceholderView("GL View", PlaceholderStyle.CenterView);

			if (view is SCNView)
				return new PlaceholderView("Scene Kit View", PlaceholderStyle.CenterView, view.GetType(), view);

			if (view is UIWindow)
				return new UIView();

			return view;
		}

		/// <summary>
		/// An unknown property is only logged, and parsing continues with the next element.
		/// </summary>
		protected override void ParseUnknownProperty(object result, ParseContext context)
		{
			LoggingService.LogError("Could not find {0}.{1}", result.GetType(), context.LocalName);
		}

		/// <summary>
		/// Lays out bar items on a visible bar and copies the resulting frames to the item models.
		/// Fixed spaces take their model width, flexible spaces share the leftover room, and space
		/// views are then placed in sequence.
		/// </summary>
		static void RefreshFramesForBarSubviews(UIView bar, ProxiedView[] models, bool startConstraintUpdatePhase)
		{
			if (bar.Hidden)
				return;

			// HACK: Refresh toolbar items
			// Force update of FixedSpaceItem's. This also fixes the 0 width bug in FixedSpaceView.SizeThatFits().
			var toolbar = bar as UIToolbar;
			if (toolbar != null)
			{
				var items = toolbar.Items;
				if (items != null)
				{
					// Clearing and restoring the items forces the toolbar to rebuild its item
					// views, including the FixedSpaceView widths.
					toolbar.SetItems(new UIBarButtonItem[0], false);
					toolbar.SetItems(items, false);
				}
			}
			bar.LayoutIfNeeded();

			// The item views are taken as the last models.Length subviews. For example, a bar with
			// 5 subviews and 3 item models uses subviews 2 to 4, in order.
			var subviews = bar.Subviews.Skip(bar.Subviews.Length - models.Length).ToArray();
			for (var i = 0; i < models.Length; i++)
			{
				if (subviews[i] is FixedSpaceView)
					subviews[i].Frame = new RectangleF(0, 0, ((ProxiedBarButtonItem)models[i]).Width.GetValueOrDefault(), 0);
			}

			// Space flexible items
			for (var i = 0; i < models.Length;)
			{
				if (subviews[i] is ProxiedBarSpaceView)
				{
					var index = i;
					var flexibleCount = 0;
					nfloat fixedLength = i == 0 ? 0 : subviews[i - 1].Frame.Right;
					while (index < subviews.Length && subviews[index] is ProxiedBarSpaceView)
					{
						if (subviews[index] is FixedSpaceView)
							fixedLength += subviews[index].Frame.Width;
						else if (subviews[index] is FlexibleSpaceView)
							flexibleCount++;

						index++;
					}

					var limit = (index == subviews.Length ? bar.Frame.Width - 4 : subviews[index].Frame.Left);
					nfloat spacing = limit - fixedLength;
					spacing = (nfloat)Math.Max(0, (double)(spacing - (flexibleCount * 8)));
					for (var j = i; j < index; j++)
						if (subviews[j] is FlexibleSpaceView)
							subviews[j].Frame = new RectangleF(0, 0, (int)(spacing / flexibleCount), 0);
					i = index;
				}
				else
					i++;
			}

			for (var i = 0; i < models.Length; i++)
			{
				var view = subviews[i];
				if (view is ProxiedBarSpaceView)
					view.Frame = new CGRect(4 + (i == 0 ? 0 : subviews[i - 1].Frame.Right), 0, view.Frame.Width, bar.Frame.Height);
				models[i].SetFrame(subviews[i].Frame.ToRectangleF(), startConstraintUpdatePhase);
				models[i].ProxiedObject = models[i].ProxiedObject ?? view;
			}
		}

		/// <summary>
		/// A scene without a view controller renders nothing.
		/// </summary>
		static void RenderTheScene(Scene scene, ParseContext context)
		{
			if (scene.ViewController != null)
				RenderTheViewController(scene.ViewController, context);
		}

		/// <summary>
		/// Records a failure on the controller model so the remaining scenes or objects still
		/// render.
		/// </summary>
		static void RenderTheViewController(ProxiedViewController model, ParseContext context)
		{
			try
			{
				RenderTheViewControllerCore(model, context);
			}
			catch (Exception ex)
			{
				model.SetError(ex);
			}
		}

		/// <summary>
		/// Renders a controller. It applies metrics, preflights, forces the view to load, and pins
		/// frames with temporary constraints plus the filtered real ones. Then it refreshes frames,
		/// renders the subviews and the controller, refreshes again, attaches all constraints, lays
		/// out, and takes the final frames and size properties.
		/// </summary>
		static void RenderTheViewControllerCore(ProxiedViewController model, ParseContext context)
		{
			var window = (UIWindow)context.Window;

			var viewController = (UIViewController)model.ProxiedObject;

			var metrics = model.SimulatedMetrics;
			// With a storyboard, metrics come from the storyboard's calculation instead of the
			// model's simulated metrics.
			if (context.Storyboard != null)
				metrics = context.Storyboard.CalculateMetrics(model);

			// WatchKit controllers are laid out and given metrics before preflight; all other
			// controllers get metrics after the tab bar handling further below.
			if (model.IsWatchKitStoryboard)
			{
				viewController.View.LayoutIfNeeded();
				Server.Renderer.ApplyMetrics(metrics, window, model, viewController);
			}

			Server.Renderer.Preflight(model);

			UIView nativeView;
			try
			{
				// Reading View triggers loadView (the swizzled one for registered controllers), so
				// any failure while loading the view is caught here rather than later.
				GC.KeepAlive(viewController.View);
			}
			catch (Exception ex)
			{
				model.SetError(ex);
				// On failure the view becomes a placeholder and the model's native subviews are
				// moved into it, so they still render.
				viewController.View = new PlaceholderView(viewController.GetType().Name, PlaceholderStyle.ViewController);
				if (model.View != null)
					foreach (var child in model.View.Subviews)
					{
						nativeView = (UIView)child.ProxiedObject;
						if (nativeView != null)
						{
							nativeView.RemoveFromSuperview();
							viewController.View.AddSubview(nativeView);
						}
					}
			}

			if (viewController.View != null)
			{
				var viewControllerFrame = viewController.View.Frame;
				// A root view starting 20 points down, below the status bar, is moved to the top
				// and made 20 points taller. For example, (0,20,320,460) becomes (0,0,320,480).
				if (viewControllerFrame.Y == 20f)
				{
					viewControllerFrame.Y = 0;
					viewControllerFrame.Height += 20;
					viewController.View.Frame = viewControllerFrame;
				}
			}

			CreateConstraintsForFrame(model);
			AttachConstraints(model, context, false);

			// For a tab bar controller, the tab bar frames are refreshed and the destinations of
			// its "tab" segues are added as child controllers. If a destination is the window's
			// root controller, the tab bar controller takes that place first.
			if (viewController is UITabBarController) {
				RefreshFrames(((ProxiedTabBarController)model).TabBar, context, false);

				if (context.Storyboard != null)
				{
					foreach (var segue in model.Segues.Where(s => s.RichKind == "tab"))
					{
						var d = context.Storyboard.FindById(segue.Destination) as ProxiedViewController;
					
						if (d != null && d.ProxiedObject is UIViewController) 
						{
							var controller = (UIViewController)d.ProxiedObject;
							var parentController = model.ProxiedObject as UIViewController;

							if (window.RootViewController == controller && parentController != null)
								window.RootViewController = parentController;

							viewController.AddChildViewController(controller);
						}
					}
				}
			}

			if (!model.IsWatchKitStoryboard)
				Server.Renderer.ApplyMetrics(metrics, window, model, viewController);

			// Frames are refreshed before and after rendering so the renderer works with current
			// geometry and the models see its effect.
			RefreshFrames(model, context, metrics, false);

			if (model.View != null)
				RecursiveRender(window, model.View);

			// Render the views in the scroll view
			if (model is ProxiedWKInterfaceController)
			{
				foreach (var child in ((ProxiedWKInterfaceController)model).Subviews)
					RecursiveRender(window, child);
			}

			Server.Renderer.Render(metrics, window, model, viewController);

			RefreshFrames(model, context, metrics, false);
			AttachConstraints(model, context, true);

			// The final layout follows the second constraint pass, and its frames are recorded
			// with the constraint-update flag set.
			viewController.View.SetNeedsLayout();
			viewController.View.LayoutIfNeeded();
			RefreshFrames(model, context, metrics, true);
			RefreshSizeProperties(model.View);
		}

		/// <summary>
		/// Copies a controller's native geometry into its models: the status bar frame (empty
		/// without a status bar metric) and the layout guide lengths once the view is loaded. It
		/// also updates the root view, WatchKit subviews, visible navigation bar and toolbar, tab
		/// bar and tab bar item, navigation item and toolbar items, each positioned relative to the
		/// scene.
		/// </summary>
		static void RefreshFrames(ProxiedViewController model, ParseContext context, SimulatedMetricsContainer metrics, bool startConstraintUpdatePhase)
		{
			if (model == null)
				return;

			if (metrics.StatusBar == null)
				model.StatusBarFrame = RectangleF.Empty;
			else
				model.StatusBarFrame = UIApplication.SharedApplication.GetStatusBarFrame().ToRectangleF();

			var nativeController = (UIViewController)model.ProxiedObject;

			if (model.LayoutGuides != null && nativeController.IsViewLoaded)
			{
				foreach (var guide in model.LayoutGuides)
					guide.Length = (float)((IUILayoutSupport)guide.ProxiedObject).Length;
			}

			if (model.View != null)
				FixFrameRelativeToScene(model.View, (UIView)model.View.ProxiedObject, context, startConstraintUpdatePhase);

			ProxiedWKInterfaceController wc;
			UIScrollView scroll;
			float offset;

			if (model is ProxiedWKInterfaceController)
			{
				wc = (ProxiedWKInterfaceController)model;
				scroll = wc.NativeScrollView as UIScrollView;
				// WatchKit subviews are shifted down by the top content inset of the controller's
				// scroll view, or by 0 when there is none.
				offset = scroll == null ? 0f : GetScrollViewContentOffset(scroll);
				foreach (var subview in wc.Subviews)
					FixFrameRelativeToScene(subview, (UIView)subview.ProxiedObject, context, startConstraintUpdatePhase, offset);
			}

			ProxiedNavigationController n;
			UINavigationController nc;

			if (model is ProxiedNavigationController)
			{
				n = (ProxiedNavigationController)model;
				nc = ((UINavigationController)nativeController);
				if (n.NavigationBar != null && !n.NavigationBarHidden)
					FixFrameRelativeToScene(n.NavigationBar, nc.NavigationBar, context, startConstraintUpdatePhase);
				if (n.Toolbar != null && !n.ToolbarHidden)
					FixFrameRelativeToScene(n.Toolbar, nc.Toolbar, context, startConstraintUpdatePhase);
			}

			if (model is ProxiedTabBarController)
			{
				RefreshFrames(((ProxiedTabBarController)model).TabBar, context, startConstraintUpdatePhase);
			}

			// A tab bar item takes its vertical position from the parent tab bar controller's bar.
			if (model.TabBarItem != null && nativeController.TabBarController != null)
				FixFrameRelativeToScene(model.TabBarItem, nativeController.TabBarController.TabBar, context, startConstraintUpdatePhase);

			if (model.NavigationItem != null && nativeController.NavigationController != null)
				RefreshFrames(model.NavigationItem, context, startConstraintUpdatePhase);

			// A controller inside a navigation controller, or a navigation controller itself, lays
			// out its toolbar items on the navigation controller's toolbar.
			var navigationController = nativeController.NavigationController ?? nativeController as UINavigationController;
			if (navigationController != null)
			{
				if (model.ToolbarItems != null && model.ToolbarItems.Count > 0)
				{
					navigationController.View.LayoutIfNeeded();
					RefreshFramesForBarSubviews(navigationController.Toolbar, model.ToolbarItems.ToArray<ProxiedView>(), startConstraintUpdatePhase);
					foreach (var toolbarItem in model.ToolbarItems)
						FixFrameRelativeToScene(toolbarItem, navigationController.Toolbar, context, startConstraintUpdatePhase);
				}
			}
		}

		/// <summary>
		/// Copies native frames onto a view model and its descendants. The frame comes from the
		/// backing view of bar items and tab bar items, from the parent bar for navigation items,
		/// or from the view itself. It also applies placeholder intrinsic sizes, records baseline
		/// frames, shifts frames by a scroll view's content offset, and handles table, toolbar,
		/// segmented control and collection view children specially.
		/// </summary>
		static void RefreshFrames(ProxiedView view, ParseContext context, bool startConstraintUpdatePhase, float contentOffset = 0)
		{
			UIView frameView = null;
			if (view == null)
				return;

			if (view.ProxiedObject is UITabBarItem)
				frameView = ((UITabBarItem)view.ProxiedObject).GetView();
			else if (view.ProxiedObject is UINavigationItem && view.Parent is ProxiedNavigationBar)
				frameView = (UIView)((ProxiedNavigationBar)view.Parent).ProxiedObject;
			else if (view.ProxiedObject is UIBarButtonItem)
				frameView = ((UIBarButtonItem)view.ProxiedObject).GetView();
			else if (view.ProxiedObject is UIView)
				frameView = (UIView)view.ProxiedObject;

			if (frameView != null)
			{
				// Placeholder intrinsic sizes replace only the axes they specify before the frame
				// is read; the other axis keeps the native intrinsic value.
				if (view.HasPlaceholderIntrinsicWidth || view.HasPlaceholderIntrinsicHeight) {
					try {
						var intrinsicSize = frameView.IntrinsicContentSize;
						if (view.HasPlaceholderIntrinsicWidth)
							intrinsicSize.Width = view.PlaceholderIntrinsicSize.Width;
						if (view.HasPlaceholderIntrinsicHeight)
							intrinsicSize.Height = view.PlaceholderIntrinsicSize.Height;
						frameView.SetIntrinsicContentSize(intrinsicSize);
					} catch (Exception ex) {
						view.SetError(ex);
					}
				}

				view.SetFrame(frameView.Frame.ToRectangleF(), startConstraintUpdatePhase);
				if (frameView.GetViewForBaselineLayout() != null) {
					try {
						frameView.GetViewForBaselineLayout().LayoutIfNeeded();
						view.BaselineFrame = frameView.GetViewForBaselineLayout().Frame.ToRectangleF();
					} catch (Exception ex) {
						view.SetError(ex);
					}
				}
			}

			// Inside a scroll view, the frame moves down by the content offset and
			// DocumentFrameDelta records the opposite shift.
			if (contentOffset != 0)
			{
				var frame = view.GetFrame(startConstraintUpdatePhase);
				frame.Offset(0, contentOffset);
				view.SetFrame(frame, startConstraintUpdatePhase);
				view.DocumentFrameDelta = new RectangleF(0, -contentOffset, 0, 0);
			}

			if (view is ProxiedTableView)
			{
				var table = (UITableView)view.ProxiedObject;
				table.LayoutIfNeeded();
				// Fix section views. Refer to -[UITableView _beginUpdates] which calls [self _updateSectionsForHeadersAndFooters].
				for (var i = 0; i < view.Subviews.Length; i++)
				{
					var section = view.Subviews [i] as ProxiedTableViewSection;
					if (section != null)
					{
						section.ProxiedHeaderView = table.GetHeaderView(i);
						section.ProxiedFooterView = table.GetFooterView(i);
					}
				}

				// If it's the table footer view is a placeholder, spent all the way down.
				if (table.TableFooterView is PlaceholderView)
				{
					var frame = table.TableFooterView.Frame.ToRectangleF();
					frame = new RectangleF(frame.X, frame.Y, frame.Width, (float)table.Frame.Height - frame.Y);
					table.TableFooterView.Frame = frame;
				}
				else if (table.TableFooterView != null)
				{
					var frame = table.TableFooterView.Frame;
					frame.X = 0;
					frame.Y = table.Frame.Height - table.TableFooterView.Frame.Height;
					table.TableFooterView.Frame = frame;
				}
			}

			if (view is ProxiedToolbar) {
				RefreshFramesForBarSubviews((UIToolbar)view.ProxiedObject, view.Subviews, startConstraintUpdatePhase);
			}

			if (view is ProxiedSegmentedControl)
			{
				var segmentedControl = (UISegmentedControl)view.ProxiedObject;
				for (int i = 0; i < view.Subviews.Length; i++)
				{
					// Each segment model is bound to the direct subview of the control that
					// contains that segment's info view, and takes that subview's frame.
					var subview = GetParentUntil(segmentedControl.GetInfoViewForSegment(i), v => v.Superview == segmentedControl);
					if (subview != null)
					{
						view.Subviews[i].ProxiedObject = subview;
						view.Subviews[i].SetFrame(subview.Frame.ToRectangleF(), startConstraintUpdatePhase);
					}
				}
			}
			else
			{
				// Recursively refresh subviews
				float childContentOffset = 0;
				var scroll = frameView as UIScrollView;
				if (scroll != null)
				{
					// A scroll view's content inset top becomes the offset for its children, and
					// the model's content size is at least the view's own frame.
					childContentOffset = GetScrollViewContentOffset(scroll);
					var contentSize = scroll.ContentSize;
					view.ContentSize = new SizeF((float)Math.Max(view.Frame.Width, contentSize.Width), (float)Math.Max(view.Frame.Height, contentSize.Height));
				}


				foreach (var subview in view.Subviews)
				{
					RefreshFrames(subview, context, startConstraintUpdatePhase, childContentOffset);
					// Here we're resetting the navigation bar "items" to maximum
					// size since we can't trust that anyone is going to readjust things.
					if (subview is ProxiedNavigationItem && view is ProxiedNavigationBar)
						subview.SetFrame(new RectangleF(PointF.Empty, view.GetFrame(startConstraintUpdatePhase).Size), startConstraintUpdatePhase);
					if (view is ProxiedBarItem)
						subview.SetFrame(new RectangleF(PointF.Empty, subview.GetFrame(startConstraintUpdatePhase).Size), startConstraintUpdatePhase);
				}

				// Frames for static (non-prototype) table cells are made relative to their
				// section. For example, a section at y 100 with a row at y 144 gives the cell y 44
				// and DocumentFrameDelta y 100. Before iOS 7, the first row of a grouped table is
				// one point shorter.
				var tableModel = view as ProxiedTableView;
				if (tableModel != null && !tableModel.IsPrototype)
				{
					var table = (UITableView)frameView;
					// Update cell frames
					var i = 0;
					foreach (var section in tableModel.Subviews.OfType<ProxiedTableViewSection>())
					{
						var sectionFrame = table.RectForSection(i).ToRectangleF();
						var j = 0;
						foreach (var cell in section.Subviews.OfType<ProxiedTableViewCell>())
						{
							var realFrame = table.RectForRowAtIndexPath(NSIndexPath.FromItemSection(j, i)).ToRectangleF();

							var additiveFrame = realFrame;
							additiveFrame.Y -= sectionFrame.Y;
							// Quick and dirty hack to fix cell separator issue. It will be covered more if the designer tries to fix the row and the section gap.
							if (!AtLeastiOS7 && j == 0 && table.Style == UITableViewStyle.Grouped)
								additiveFrame.Height -= 1;

							cell.DocumentFrameDelta = new RectangleF(0, realFrame.Y - additiveFrame.Y, 0, 0);
							cell.SetFrame(additiveFrame, startConstraintUpdatePhase);

							++j;
						}

						sectionFrame.Y += childContentOffset;
						section.SetFrame(sectionFrame, startConstraintUpdatePhase);
						++i;
					}
				}
			}

			// Collection view cells, and the header and footer, take their frames from the layout
			// attributes of section 0, where cell i is item i.
			var collectionView = view as ProxiedCollectionView;
			if (collectionView != null)
			{
				var collView = (UICollectionView)collectionView.ProxiedObject;
				for (int i = 0; i < collectionView.Cells.Length; i++)
				{
					var attr = collView.GetLayoutAttributesForItem(NSIndexPath.FromItemSection(i, 0));
					collectionView.Cells[i].SetFrame(attr.Frame.ToRectangleF(), startConstraintUpdatePhase);
				}
				if (collectionView.HeaderView != null)
				{
					var attr = collView.GetLayoutAttributesForSupplementaryElement(UICollectionElementKindSectionKey.Header, NSIndexPath.FromItemSection(0, 0));
					collectionView.HeaderView.SetFrame(attr.Frame.ToRectangleF(), startConstraintUpdatePhase);
				}
				if (collectionView.FooterView != null)
				{
					var attr = collView.GetLayoutAttributesForSupplementaryElement(UICollectionElementKindSectionKey.Footer, NSIndexPath.FromItemSection(0, 0));
					collectionView.FooterView.SetFrame(attr.Frame.ToRectangleF(), startConstraintUpdatePhase);
				}
			}
		}

		/// <summary>
		/// Uses the top content inset as the vertical offset applied to a scroll view's children.
		/// </summary>
		static float GetScrollViewContentOffset(UIScrollView scroll)
		{
			return (float)scroll.ContentInset.Top;
		}

		/// <summary>
		/// Refreshes the model, then replaces its Y with the sum of the view's Y and every
		/// superview's Y up to the window, plus the content offset. X and size are kept. For
		/// example, a view at y 44 inside a superview at y 20 in the window gets y 64.
		/// </summary>
		static void FixFrameRelativeToScene(ProxiedView model, UIView uiView, ParseContext context, bool startConstraintUpdatePhase, float contentOffset = 0)
		{
			RefreshFrames(model, context, startConstraintUpdatePhase, contentOffset);
			if (model == null || uiView == null)
				return;

			float contentOffsetY = contentOffset;
			var view = uiView;
			do
			{
				if (!(view is UIWindow))
					contentOffsetY += (float)view.Frame.Y;
				view = view.Superview;
			}
			while (view != null);

			var frame = model.GetFrame(startConstraintUpdatePhase);
			model.SetFrame(new RectangleF(new PointF(frame.X, contentOffsetY), frame.Size), startConstraintUpdatePhase);
		}

		/// <summary>
		/// Tests the view itself first and then each ancestor, returning the first that satisfies
		/// the predicate, or null when none does.
		/// </summary>
		static UIView GetParentUntil(UIView view, Predicate<UIView> predicate)
		{
			do
			{
				if (predicate(view))
					return view;
				view = view.Superview;
			}
			while (view != null);

			return null;
		}

		/// <summary>
		/// Records the intrinsic size, the alignment insets and the ambiguous layout variables for
		/// the view and all its descendants. A failure on one view is recorded on it and does not
		/// stop the recursion into its subviews.
		/// </summary>
		static void RefreshSizeProperties(ProxiedView view)
		{
			if (view == null)
				return;

			try
			{
				var native = view.ProxiedObject as UIView;
				if (native != null)
				{
					view.IntrinsicSize = native.IntrinsicContentSize.ToSizeF();
					var insets = native.AlignmentRectInsets;
					// The insets are packed as (Left, Top, Right, Bottom) into the RectangleF
					// fields, not as origin and size.
					view.EdgeInsets = new RectangleF((float)insets.Left, (float)insets.Top, (float)insets.Right, (float)insets.Bottom);

					view.MissingConstraintTypes = native.GetLayoutVariablesWithAmbiguousValue().ToArray();
				}
			}
			catch (Exception ex)
			{
				view.SetError(ex);
			}

			if (view.Subviews != null)
			{
				foreach (var subview in view.Subviews)
					RefreshSizeProperties(subview);
			}
		}

		/// <summary>
		/// Renders each model through the view that shows it: the backing view of bar and tab bar
		/// items, the title view of navigation items, or the object itself. No metrics are passed.
		/// </summary>
		static void RecursiveRender(UIWindow window, ProxiedView view)
		{
			var o = view.ProxiedObject;
			if (o is UIBarButtonItem)
				o = ((UIBarButtonItem)o).GetView();
			else if (o is UINavigationItem)
				o = ((UINavigationItem)o).GetTitleView();
			else if (o is UITabBarItem)
				o = ((UITabBarItem)o).GetView();

			Server.Renderer.Render(null, window, view, o);

			foreach (var subview in view.Subviews)
				RecursiveRender(window, subview);
		}

		/// <summary>
		/// After the base parse, a view's alpha and opaque are read again with defaults of 1 and
		/// true. Views listed in ViewsToHide get alpha 0. Hidden views stay visible at half their
		/// alpha, so alpha 0.8 becomes 0.4. User-defined runtime attributes are applied last.
		/// </summary>
		protected override void ParseElementsAndAttributes(ParseContext context, object result)
		{
			var native = result as UIView;
			base.ParseElementsAndAttributes(context, result);
			var element = context.AsXElement;
			if (native != null)
			{
				native.Alpha = element.AttributeOrDefault<float>("alpha", 1f);
				native.Opaque = element.AttributeOrDefault<bool>("opaque", true);

				if (context.ViewsToHide.Contains(context.ModelObject.Id))
					native.Alpha = 0;

				if (element.Attribute("hidden") != null)
				{
					native.Hidden = TypeParser.ParseBool(element.Attribute("hidden"));
					if (native.Hidden)
					{
						native.Hidden = false;
						native.Alpha = native.Alpha * (nfloat)0.5f;
					}
				}
			}
			ParseCustomProperties(context, result);
		}

		/// <summary>
		/// Applies userDefinedRuntimeAttributes. Key paths are matched against [Export] selectors
		/// (or property names when the selector is null); "layer.cornerRadius" on a view is handled
		/// directly. Values come from booleans, image resources, a value attribute or a parsed
		/// nested value element. Each failure is logged and recorded on the model, and the
		/// remaining attributes are still processed.
		/// </summary>
		void ParseCustomProperties(ParseContext context, object result)
		{
			var udra = context.AsXElement.Element("userDefinedRuntimeAttributes");
			if (udra != null)
			{
				var selector_to_property = new Dictionary<string, PropertyInfo>();
				foreach (var prop in result.GetType().GetProperties())
				{
					var attributes = prop.GetCustomAttributes(typeof(ExportAttribute), true);
					foreach (var attribute in attributes)
						selector_to_property[((ExportAttribute)attribute).Selector ?? prop.Name] = prop;
				}

				foreach (var ra in udra.Elements("userDefinedRuntimeAttribute"))
				{
					PropertyInfo prop = null;
					var keyPath = ra.AttributeOrDefault("keyPath");
					var native = result as UIView;
					// An attribute is skipped when its key path is empty, or when the path has no
					// matching property and is not the corner radius of a UIView.
					if (string.IsNullOrEmpty(keyPath) || ((keyPath != "layer.cornerRadius" || native == null) && !selector_to_property.TryGetValue(keyPath, out prop)))
						continue;
					
					try
					{
						object value = null;
						switch (ra.AttributeOrDefault("type"))
						{
							case "boolean":
								value = TypeParser.ParseBool(ra.Attribute("value"));
								break;
							case "image":
								var key = ra.AttributeOrDefault("value");
								if (!string.IsNullOrEmpty(key))
									value = ((Server.SessionController)context.Controller).ImageResources.GetImage(key);
								break;
							default:
								value = ra.AttributeOrDefault("value");
								if (value == null)
								{
									var valueElement = ra.ElementByKey("value");
									// An attribute with neither a value attribute nor a value
									// element is skipped entirely.
									if (valueElement == null)
										continue;
									value = ParseCore(new ParseContext(context, valueElement));
								}
								break;
						}

						if (keyPath == "layer.cornerRadius" && native != null)
						{
							native.Layer.CornerRadius = (nfloat)ChangeType(value, typeof(nfloat));
							continue;
						}

						if (prop == null)
							continue;

						LoggingService.LogInfo("Setting custom property `{0}' to `{1}'", keyPath, value);

						if (prop.PropertyType.IsEnum)
						{
							// Enum.ToObject accepts only integral values, so a string value throws
							// here and is reported by the catch below.
							value = Enum.ToObject(prop.PropertyType, value);
							prop.SetValue(result, value, null);
						}
						else
						{
							// A value that is not assignable goes through ChangeType, so strings
							// become nfloat, nint and the like; null is assigned as is.
							if (value != null && !prop.PropertyType.IsAssignableFrom(value.GetType()))
								value = ChangeType(value, prop.PropertyType);
							prop.SetValue(result, value, null);
						}
					}
					catch (Exception ex)
					{
						LoggingService.LogError("Exception setting custom property:", ex);
						context.ModelObject.SetError(ex);
					}
				}
			}
		}

		/// <summary>
		/// Appends a "fragment" element to the attributed string. Its attributes come from the
		/// parsed children of "attributes", keyed by each child's key attribute. The text comes
		/// from the content attribute or a child keyed "content", and missing text becomes an empty
		/// string.
		/// </summary>
		protected virtual bool ParseElement(NSMutableAttributedString value, ParseContext context)
		{
			if (context.LocalName == "fragment")
			{
				var element = context.AsXElement;
				var dict = new NSMutableDictionary();
				if (element.Element("attributes") != null)
					foreach (var attr in element.Element("attributes").Elements())
						dict[attr.Attribute("key").Value] = NSObject.FromObject(ParseCore(new ParseContext(context, attr)));
				var content = element.AttributeOrDefault("content");
				if (string.IsNullOrEmpty(content))
				{
					var contentElement = element.ElementByKey("content");
					if (contentElement != null)
						content = contentElement.Value;
				}
				value.Append(new NSAttributedString(content ?? "", dict));
			}
			else
				return false;
			return true;
		}

		/// <summary>
		/// Handles tab stops, each parsed as an NSTextTab, and the lineBreakMode attribute through
		/// XmlEnumMapper; anything else is left to the caller.
		/// </summary>
		protected virtual bool ParseElement(NSMutableParagraphStyle value, ParseContext context)
		{
			if (context.LocalName == "tabStops")
			{
				var tabStops = new List<NSTextTab>();
				foreach (var tab in context.AsXElement.Elements())
				{
					var tabContext = new ParseContext(context, tab);
					tabStops.Add((NSTextTab)ParseCore(tabContext));
				}
				value.TabStops = tabStops.ToArray();
			}
			else if (context.AttributeName == "lineBreakMode")
			{
				value.LineBreakMode = XmlEnumMapper.LineBreakEnumFromParagraphStyle(context.AsXAttribute.Value);
			}
			else
				return false;
			return true;
		}

		/// <summary>
		/// Starts animation when "animating" is true; the attribute counts as handled whether it is
		/// true or false.
		/// </summary>
		protected virtual bool ParseElement(UIActivityIndicatorView view, ParseContext context)
		{
			if (context.LocalName == "animating")
			{
				if (TypeParser.ParseBool(context.AsXAttribute))
					view.StartAnimating();
				return true;
			}
			else return false;
		}

		/// <summary>
		/// Reports every element as handled, and so ignored, except connections, constraints and
		/// frame or frameInset, which fall through to the general handling.
		/// </summary>
		protected virtual bool ParseElement(PlaceholderView view, ParseContext context)
		{
			// Do not attempt to assign constraints and connections to a MonoTouch.UIKit.UIView
			if (context.LocalName == "connections" || context.LocalName == "constraints" || context.ElementKey == "frame" || context.ElementKey == "frameInset")
				return false;

			return true;
		}

		/// <summary>
		/// The reference-date interval is consumed without effect, and the time zone and locale
		/// overloads below likewise drop their content.
		/// </summary>
		protected virtual bool ParseElement(NSDate date, ParseContext context)
		{
			if (context.LocalName == "timeIntervalSinceReferenceDate")
			{
			}
			else
				return false;
			return true;
		}

		protected virtual bool ParseElement(NSTimeZone timezone, ParseContext context)
		{
			return true;
		}

		protected virtual bool ParseElement(NSLocale locale, ParseContext context)
		{
			if (context.LocalName == "localeIdentifier")
			{
			}
			else
				return false;
			return true;
		}

		/// <summary>
		/// Registers named images from "resources" with their declared sizes, so image lookups can
		/// resolve or size them. The storyboard-level tintColor becomes GlobalTintColor, which
		/// Parse applies to the window.
		/// </summary>
		protected override bool ParseElement(Storyboard sb, ParseContext context)
		{
			var result = base.ParseElement(sb, context);
			if (context.LocalName == "resources")
			{
				foreach (var image in context.AsXElement.Elements("image"))
				{
					if (image.Attribute("name") != null)
					{
						float width = image.AttributeOrDefault("width", null).ToDesignerFloat();
						float height = image.AttributeOrDefault("height", null).ToDesignerFloat();
						((Server.SessionController)context.Controller).ImageResources.RegisterResource(image.Attribute("name").Value, new SizeF(width, height));
					}
				}
			}
			else if (context.LocalName == "color" && context.ElementKey == "tintColor")
			{
				sb.GlobalTintColor = TypeParser.ParseColor(context);
			}
			else
				return result;

			return true;
		}


		/// <summary>
		/// After the base parse, pushes the parsed left items, right items or title view into the
		/// native navigation item.
		/// </summary>
		protected override bool ParseElement(ProxiedNavigationItem model, ParseContext context)
		{
			if (base.ParseElement(model, context))
			{
				var item = (UINavigationItem)model.ProxiedObject;
				if (context.ElementKey == "leftBarButtonItem" || (context.AsXElement != null && context.LocalName == "leftBarButtonItems"))
					item.SetLeftBarButtonItems(model.LeftBarButtonItems.Select(t => (UIBarButtonItem)t.ProxiedObject).ToArray(), false);
				else if (context.ElementKey == "rightBarButtonItem" || (context.AsXElement != null && context.LocalName == "rightBarButtonItems"))
					item.SetRightBarButtonItems(model.RightBarButtonItems.Select(t => (UIBarButtonItem)t.ProxiedObject).ToArray(), false);
				else if (context.ElementKey == "titleView")
					item.TitleView = (UIView)model.TitleView.ProxiedObject;
				return true;
			}
			else return false;
		}

		/// <summary>
		/// Pushes the parsed items into the native bar. A titleTextAttributes subcontext is parsed
		/// as UIStringAttributes and applied only when it is not null.
		/// </summary>
		protected override bool ParseElement(ProxiedNavigationBar model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = (UINavigationBar)model.ProxiedObject;
			if (context.LocalName == "items")
				native.SetItems(model.Subviews.Select(s => (UINavigationItem)s.ProxiedObject).ToArray(), false);
			else if (context.ElementKey == "titleTextAttributes")
			{
				var subcontext = context.CreateSubcontext();
				var dict = (UIStringAttributes)ParseCore(subcontext);
				if (dict != null)
					native.TitleTextAttributes = dict;
			}
			else
				return result;
			return true;
		}

		/// <summary>
		/// Items are copied to the native tab bar, but the base result is returned either way.
		/// </summary>
		protected override bool ParseElement(ProxiedTabBar model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = (UITabBar)model.ProxiedObject;
			if (context.LocalName == "items")
				native.SetItems(model.Subviews.Select(s => (UITabBarItem)s.ProxiedObject).ToArray(), false);
			return result;
		}

		/// <summary>
		/// Parses the navigation bar and toolbar into the controller's existing native bars rather
		/// than new objects, and keeps their models for RefreshFrames. The navigationBarHidden flag
		/// is stored on both the model and the native controller.
		/// </summary>
		protected override bool ParseElement(ProxiedNavigationController model, ParseContext context)
		{
			var native = (UINavigationController)model.ProxiedObject;
			if (context.ElementKey == "navigationBar")
			{
				var subcontext = context.CreateSubcontext();
				ParseCore(subcontext, native.NavigationBar);
				model.NavigationBar = (ProxiedNavigationBar)subcontext.ModelObject;
				return true;
			}

			if (context.ElementKey == "toolbar")
			{
				var subcontext = context.CreateSubcontext();
				ParseCore(subcontext, native.Toolbar);
				model.Toolbar = (ProxiedToolbar)subcontext.ModelObject;
				return true;
			}
			if (context.AttributeName == "navigationBarHidden")
			{
				bool hidden = TypeParser.ParseBool(context);
				model.NavigationBarHidden = hidden;
				native.NavigationBarHidden = hidden;
				return true;
			}

			if (context.AttributeName == "toolbarHidden")
			{
				native.ToolbarHidden = TypeParser.ParseBool(context);
				return true;
			}

			return base.ParseElement(model, context);
		}

		/// <summary>
		/// Copies each child element's text as a scope button title, in document order.
		/// </summary>
		protected override bool ParseElement(ProxiedSearchBar model, ParseContext context)
		{
			var native = (UISearchBar)model.ProxiedObject;
			if (context.LocalName == "scopeButtonTitles")
			{
				var titles = new List<string>();
				foreach (var title in context.AsXElement.Elements())
					titles.Add(title.Value);
				native.ScopeButtonTitles = titles.ToArray();
				return true;
			}

			return base.ParseElement(model, context);
		}

		/// <summary>
		/// The font description is parsed in a subcontext through the base parser and applied
		/// directly.
		/// </summary>
		protected override bool ParseElement(ProxiedTextView model, ParseContext context)
		{
			var native = (UITextView)model.ProxiedObject;
			if (context.ElementKey == "fontDescription")
			{
				native.Font = (UIFont)base.ParseCore(context.CreateSubcontext());
				return true;
			}
			return base.ParseElement(model, context);
		}

		/// <summary>
		/// Wires the parsed table into a DesignTableViewSource. dataMode installs a new source.
		/// Prototypes become one section titled with five spaces, and static sections keep their
		/// header and footer titles. A RowHeight of -1 means the default height; any other value is
		/// stored per cell, and data is reloaded after each change.
		/// </summary>
		protected override bool ParseElement(ProxiedTableView model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = (UITableView)model.ProxiedObject;
			var source = (DesignTableViewSource)native.Source;
			if (context.ElementKey == "tableHeaderView")
			{
				native.TableHeaderView = (UIView)model.TableHeaderView.ProxiedObject;
			}
			else if (context.ElementKey == "tableFooterView")
			{
				native.TableFooterView = (UIView)model.TableFooterView.ProxiedObject;
			}
			else if (context.LocalName == "dataMode")
			{
				native.Source = new DesignTableViewSource();
			}
			else if (context.LocalName == "prototypes")
			{
				source.SectionNames.Add(Tuple.Create<string, string>("     ", null));
				var rows = new List<UITableViewCell>();
				foreach (ProxiedTableViewCell cell in model.Subviews.OfType<ProxiedTableViewCell>())
				{
					var c = (UITableViewCell)cell.ProxiedObject;
					rows.Add(c);
					if (cell.RowHeight != -1)
						source.CustomRowHeight[c] = cell.RowHeight;
				}
				source.Sections.Add(rows);
				native.ReloadData();
			}
			else if (context.LocalName == "sections")
			{
				foreach (var section in model.Subviews.OfType<ProxiedTableViewSection>())
				{
					source.SectionNames.Add(Tuple.Create(section.HeaderTitle, section.FooterTitle));
					var rows = new List<UITableViewCell>();
					foreach (var cell in section.Subviews.Cast<ProxiedTableViewCell>())
					{
						var c = (UITableViewCell)cell.ProxiedObject;
						rows.Add(c);
						if (cell.RowHeight != -1)
							source.CustomRowHeight[c] = cell.RowHeight;
					}
					source.Sections.Add(rows);
				}
				native.ReloadData();
			}
			else return result;
			return true;
		}

		/// <summary>
		/// Parses contentView into the cell's existing content view. The textLabel, detailTextLabel
		/// and imageView attributes register the cell's built-in subviews in context.Cache under
		/// the given ids, so outlets and constraints can reach them. "style" is consumed without
		/// effect.
		/// </summary>
		protected override bool ParseElement(ProxiedTableViewCell model, ParseContext context)
		{
			var native = (UITableViewCell)model.ProxiedObject;
			if (context.ElementKey == "contentView")
			{
				var subcontext = context.CreateSubcontext();
				ParseCore(subcontext, native.ContentView);
				model.SetSubviews((ProxiedView)subcontext.ModelObject);
				return true;
			}
			var result = base.ParseElement(model, context);

			if (context.LocalName == "hidesAccessoryWhenEditing")
			{
				native.SetHidesAccessoryWhenEditing(TypeParser.ParseBool(context.AsXAttribute));
			}
			else if (context.AttributeName == "textLabel")
			{
				context.Cache[context.AsXAttribute.Value] = native.TextLabel;
			}
			else if (context.AttributeName == "detailTextLabel")
			{
				context.Cache[context.AsXAttribute.Value] = native.DetailTextLabel;
			}
			else if (context.AttributeName == "imageView")
			{
				context.Cache[context.AsXAttribute.Value] = native.ImageView;
			}
			else if (context.LocalName == "style")
			{
			}
			else
				return result;
			return true;
		}

		/// <summary>
		/// Parses the tab bar into the controller's existing native tab bar and stores its model on
		/// the controller model.
		/// </summary>
		protected override bool ParseElement(ProxiedTabBarController model, ParseContext context)
		{
			var controller = ((UITabBarController)model.ProxiedObject);
			if (context.LocalName == "tabBar")
			{
				var subcontext = context.CreateSubcontext();
				ParseCore(subcontext, controller.TabBar);
				((ProxiedTabBarController)context.ModelObject).TabBar = (ProxiedView)subcontext.ModelObject;
				return true;
			}

			return base.ParseElement(model, context);
		}

		/// <summary>
		/// Registers cell, header and footer classes for reuse. Each class is taken from an object
		/// instantiated for the element. A blank reuseIdentifier falls back to a default identifier
		/// per kind.
		/// </summary>
		protected override bool ParseElement(ProxiedCollectionView model, ParseContext context)
		{
			Xamarin.Designer.ProxiedException e;
			var result = base.ParseElement(model, context);
			var native = (UICollectionView)model.ProxiedObject;
			if (context.LocalName == "cells")
			{
				foreach (var cell in context.AsXElement.Elements())
				{
					var subcontext = new ParseContext(context, cell);
					var type = InstantiateNativeObject(subcontext, out e).GetType();
					var reuseIdentifier = cell.AttributeOrDefault("reuseIdentifier");
					native.RegisterClassForCell(type, new NSString(!string.IsNullOrWhiteSpace(reuseIdentifier) ? reuseIdentifier : "__defaultCell"));
				}
			}
			else if (context.ElementKey == "backgroundView")
			{
				native.BackgroundView = (UIView)model.BackgroundView.ProxiedObject;
			}
			else if (context.ElementKey == "sectionHeaderView")
			{
				var type = InstantiateNativeObject(context, out e).GetType();
				var reuseIdentifier = context.AsXElement.AttributeOrDefault("reuseIdentifier");
				native.RegisterClassForSupplementaryView(type, UICollectionElementKindSection.Header, new NSString(!string.IsNullOrWhiteSpace(reuseIdentifier) ? reuseIdentifier : "__defaultHeader"));
			}
			else if (context.ElementKey == "sectionFooterView")
			{
				var type = InstantiateNativeObject(context, out e).GetType();
				var reuseIdentifier = context.AsXElement.AttributeOrDefault("reuseIdentifier");
				native.RegisterClassForSupplementaryView(type, UICollectionElementKindSection.Footer, new NSString(!string.IsNullOrWhiteSpace(reuseIdentifier) ? reuseIdentifier : "__defaultFooter"));
			}
			else
				return result;
			return true;
		}

		/// <summary>
		/// Adds the native views of the parsed subviews to the cell's content view.
		/// </summary>
		protected override bool ParseElement(ProxiedCollectionViewCell model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = (UICollectionViewCell)model.ProxiedObject;
			if (context.ElementKey == "contentView")
			{
				var view = native.ContentView;
				view.AddSubviews(model.Subviews.Select(s => (UIView)s.ProxiedObject).ToArray());
			}
			else
				return result;
			return true;
		}

		protected override bool ParseElement(ProxiedToolbar model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = (UIToolbar)model.ProxiedObject;
			if (context.LocalName == "items")
				native.SetItems(model.Subviews.Select(s => (UIBarButtonItem)s.ProxiedObject).ToArray(), false);
			else
				return result;
			return true;
		}

		/// <summary>
		/// Parses navigationItem into the controller's own navigation item. A "view" element
		/// records the parsed view in SwizzledViews so loadView installs it.
		/// contentSizeForViewInPopover accepts only a size value and otherwise logs an error and
		/// returns false.
		/// </summary>
		protected override bool ParseElement(ProxiedViewController model, ParseContext context)
		{
			var c = ((UIViewController)model.ProxiedObject);
			if (context.LocalName == "navigationItem")
			{
				var subcontext = context.CreateSubcontext();
				ParseCore(subcontext, c.NavigationItem);
				model.NavigationItem = (ProxiedNavigationItem)subcontext.ModelObject;
				return true;
			}

			var result = base.ParseElement(model, context);

			if (context.ElementKey == "tabBarItem")
			{
				c.TabBarItem = (UITabBarItem)model.TabBarItem.ProxiedObject;
			}
			else if (context.LocalName == "toolbarItems")
			{
			}
			else if (context.ElementKey == "view")
			{
				UIKitParser.SwizzledViews[c] = (UIView)model.View.ProxiedObject;
			}
			else if (context.ElementKey == "contentSizeForViewInPopover")
			{
				if (context.LocalName == "value" && context.AsXElement.AttributeOrDefault("type") == "size")
					c.ContentSizeForViewInPopover = new SizeF(context.AsXElement.AttributeOrDefault<float>("width", 0f), context.AsXElement.AttributeOrDefault<float>("height", 0f));
				else
				{
					LoggingService.LogError(string.Format("Could not parse property 'contentSizeForViewInPopover' with value '{0}'", context.AsXElement.ToString()));
					return false;
				}
			}
			else
				return result;

			return true;
		}

		/// <summary>
		/// Page controller transition style, orientation and spine location are consumed without
		/// effect.
		/// </summary>
		protected override bool ParseElement(ProxiedPageViewController model, ParseContext context)
		{
			switch (context.AttributeName)
			{
				case "transitionStyle":
				case "navigationOrientation":
				case "spineLocation":
					return true;
			}
			return base.ParseElement(model, context);
		}

		/// <summary>
		/// Inserts segments in order, using the title or the named image, with a 40×40 drawn
		/// placeholder when the image is missing. It applies each parseable width and content
		/// offset (missing parts default to 0). selectedSegmentIndex is read from the control's own
		/// element; a non-integer value makes int.Parse throw.
		/// </summary>
		protected override bool ParseElement(ProxiedSegmentedControl model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = (UISegmentedControl)model.ProxiedObject;
			var imageResources = ((Server.SessionController)context.Controller).ImageResources;
			if (context.LocalName == "segments")
			{
				for (int i = 0; i < model.Subviews.Length; i++)
				{
					var childModel = (Segment)model.Subviews[i];
					if (string.IsNullOrEmpty(childModel.Image))
						native.InsertSegment(childModel.Title, i, false);
					else
					{
						var image = imageResources.GetImage(childModel.Image) ?? Server.ImageResourceManager.DrawPlaceholder(new SizeF(40, 40));
						native.InsertSegment(image, i, false);
					}

					var raw_width = childModel.Element.AttributeOrDefault("width");
					float width;
					if (!string.IsNullOrEmpty(raw_width) && raw_width.ToDesignerFloatIfPossible(out width))
						native.SetWidth(width, i);

					var offset = childModel.Element.ElementByKey("contentOffset");
					if (offset != null)
					{
						native.SetContentOffset(new CGSize(
							offset.AttributeOrDefault("width", "0").ToDesignerFloat(),
							offset.AttributeOrDefault("height", "0").ToDesignerFloat()
						), i);
					}
				}

				var raw_index = context.XObject.Parent.AttributeOrDefault("selectedSegmentIndex");
				if (raw_index != null)
					native.SelectedSegment = int.Parse(raw_index);
			}
			else
				return result;
			return true;
		}

		protected override bool ParseElement(ProxiedActivityIndicatorView model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			if (context.AttributeName == "hidesWhenStopped")
			{
				return true;
			}

			return result;
		}

		/// <summary>
		/// Each "state" element is parsed into a State, given the control state named by its key
		/// attribute, and applied to the native button. buttonType is consumed here because
		/// creation already used it.
		/// </summary>
		protected override bool ParseElement(ProxiedButton model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = (UIButton)model.ProxiedObject;
			if (context.LocalName == "state")
			{
				var state = base.ParseCore(context) as State;
				state.ControlState = ServerTypeSystem.XmlToEnum<UIControlState>(context.AsXElement.AttributeOrDefault("key"));
				state.ApplyTo(native);
			}
			else if (context.LocalName == "buttonType")
			{
			}
			else
				return result;
			return true;
		}

		/// <summary>
		/// Adds the native subviews normally for ordinary views. A stack view model uses arranged
		/// subviews when its native view is a UIStackView, and otherwise adds nothing.
		/// </summary>
		void AddSubview(UIView view, ProxiedView model)
		{
			if (!(model is ProxiedStackView))
			{
				view.AddSubviews(model.Subviews.Select(s => (UIView)s.ProxiedObject).ToArray());
			}
			else if (view is UIStackView)
			{
				// Using addArrangedSubview: when adding subviews to stackviews is safer.
				// This API was introduced in iOS8, but even if we are targeting iOS6 or iOS7,
				// Xamarin.iOS will find this selector during runtime and call it.
				foreach (var subview in model.Subviews.Select(s => (UIView)s.ProxiedObject))
					((UIStackView)view).AddArrangedSubview(subview);
			}
		}

		protected override bool ParseElement(VisualObject model, ParseContext context)
		{
			return base.ParseElement(model, context);
		}

		/// <summary>
		/// Applies view-level attributes to the native UIView.
		/// TranslatesAutoresizingMaskIntoConstraints is set only when allowed, and a failure there
		/// is only logged. Hugging and compression priorities are parsed with int.Parse.
		/// Placeholder intrinsic sizes treat "infinite" as -1. insetFor6xAndEarlier is consumed
		/// here because UpdateNativeFrameFromModel reads it from the XML.
		/// </summary>
		protected override bool ParseElement(ProxiedView model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var view = (model as ProxiedUiKitObject)?.ProxiedObject as UIView;
			if (view == null) return result;
			if (context.LocalName == "subviews")
				AddSubview(view, model);
			else if (context.LocalName == "translatesAutoresizingMaskIntoConstraints")
			{
				var value = TypeParser.ParseBool(context);
				try
				{
					var allowed = ProxiedView.CanSetTranslatesAutoresizingMaskIntoConstraints(context.ParentModel, model);
					if (allowed)
						view.TranslatesAutoresizingMaskIntoConstraints = value;
				}
				catch (Exception ex)
				{
					LoggingService.LogWarning("Failed to set TranslatesAutoresizingMaskIntoConstraints to '{0}': {1}", value, ex);
				}
			}
			else if (context.ElementKey == "insetFor6xAndEarlier")
			{
			}
			else if (context.AttributeName == "horizontalHuggingPriority")
			{
				view.SetContentHuggingPriority(int.Parse(context.AsXAttribute.Value), UILayoutConstraintAxis.Horizontal);
			}
			else if (context.AttributeName == "verticalHuggingPriority")
			{
				view.SetContentHuggingPriority(int.Parse(context.AsXAttribute.Value), UILayoutConstraintAxis.Vertical);
			}
			else if (context.AttributeName == "horizontalCompressionResistancePriority")
			{
				view.SetContentCompressionResistancePriority(int.Parse(context.AsXAttribute.Value), UILayoutConstraintAxis.Horizontal);
			}
			else if (context.AttributeName == "verticalCompressionResistancePriority")
			{
				view.SetContentCompressionResistancePriority(int.Parse(context.AsXAttribute.Value), UILayoutConstraintAxis.Vertical);
			}
			else if (context.AttributeName == "placeholderIntrinsicWidth")
			{
				var s = model.PlaceholderIntrinsicSize;
				s.Width = StringComparer.Ordinal.Equals(context.AsXAttribute.Value, "infinite") ? -1 : context.AsXAttribute.Value.ToDesignerFloat();
				model.PlaceholderIntrinsicSize = s;
			}
			else if (context.AttributeName == "placeholderIntrinsicHeight")
			{
				var s = model.PlaceholderIntrinsicSize;
				s.Height = StringComparer.Ordinal.Equals(context.AsXAttribute.Value, "infinite") ? -1 : context.AsXAttribute.Value.ToDesignerFloat();
				model.PlaceholderIntrinsicSize = s;
			}
			else
				return result;
			return true;
		}

		/// <summary>
		/// On iOS 7 or later, unless the model has DontUseCurrentDate, the date element is consumed
		/// and the picker keeps the current date. Otherwise the date is left to the caller, except
		/// in count-down mode. The flag is set from useCurrentDate, so it affects the date only if
		/// that attribute was handled first.
		/// </summary>
		protected override bool ParseElement(ProxiedDatePicker model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = model.ProxiedObject as UIDatePicker;
			if (context.ElementKey == "date")
			{
				if (AtLeastiOS7 && !model.DontUseCurrentDate)
					return true;
				if (native != null && native.Mode != UIDatePickerMode.CountDownTimer)
					return false;
			}
			else if (context.AttributeName == "useCurrentDate")
			{
				model.DontUseCurrentDate = context.AsXAttribute.Value == "NO";
				return true;
			}
			else
				return result;
			return true;
		}

		/// <summary>
		/// A customView is taken from the first subview, and the width from the model frame.
		/// </summary>
		protected override bool ParseElement(ProxiedBarButtonItem model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = (UIBarButtonItem)model.ProxiedObject;
			if (context.ElementKey == "customView")
			{
				native.CustomView = (UIView)((ProxiedView)model.Subviews[0]).ProxiedObject;
			}
			else if (context.AttributeName == "width")
			{
				native.Width = model.Frame.Width;
			}
			else
				return result;
			return true;
		}

		protected override bool ParseElement(ProxiedTapGestureRecognizer model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = (UITapGestureRecognizer)model.ProxiedObject;
			// allowedPressTypes is consumed without effect on both tap and long-press recognizers.
			if (context.ElementKey == "allowedPressTypes") {
			} else return result;
			return true;
		}

		protected override bool ParseElement(ProxiedLongPressGestureRecognizer model, ParseContext context)
		{
			var result = base.ParseElement(model, context);
			var native = (UILongPressGestureRecognizer)model.ProxiedObject;
			if (context.ElementKey == "allowedPressTypes") {
			} else return result;
			return true;
		}

		/// <summary>
		/// A controller-owned bar ignores its autoresizingMask; every other element returns false,
		/// without calling a base overload.
		/// </summary>
		protected virtual bool ParseElement(ProxiedBar model, ParseContext context)
		{
			if (context.ElementKey == "autoresizingMask")
			{
				// Ignore the autoresizingMask on the toolbars since it will screw with
				// our precious frames.
				if (model.IsOwnedByController)
					return true;
			}
			return false;
		}


		/// <summary>
		/// UIEdgeInsets values are always skipped; everything else defers to the base decision.
		/// </summary>
		protected override bool ShouldSkip(object model, ParseContext context)
		{
			if (model is UIEdgeInsets)
				return true;
			return base.ShouldSkip(model, context);
		}
	}
}
