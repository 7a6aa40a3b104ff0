/*
 * Extension methods send a visual object's frame reads and writes either to its constrained frame
 * or to its plain frame. The constrained frame is used only when a constraint update phase is
 * starting, the object is a proxied view, and some constraint affects it.
 */
using System.Drawing;
using ObjCRuntime;

namespace MonoTouch.Design
{
	public static class ServerProxiedViewExtensions
	{
		public static void SetFrame (this VisualObject view, RectangleF frame, bool startConstraintUpdatePhase)
		{
			if (startConstraintUpdatePhase) {
				if (view is ProxiedView && Constraint.HasConstraintsAffecting ((ProxiedView)view))
					view.ConstrainedFrame = frame;
			} else {
				view.SetFrame (frame);
			}
		}

		public static RectangleF GetFrame (this VisualObject view, bool startConstraintUpdatePhase)
		{
			if (startConstraintUpdatePhase && view is ProxiedView && Constraint.HasConstraintsAffecting ((ProxiedView)view))
				return view.ConstrainedFrame;
			else
				return view.Frame;
		}
	}
}
