// Stand-in for the iOS platform: the GLKit types the program recognises (no OpenGL here).
using Foundation;
using UIKit;

namespace GLKit
{
	[Register ("GLKView")]
	public class GLKView : UIView
	{
	}

	[Register ("GLKViewController")]
	public class GLKViewController : UIViewController
	{
	}

	public enum GLKViewDrawableDepthFormat
	{
		FormatNone, Format16, Format24,
	}

	public enum GLKViewDrawableMultisample
	{
		None, Sample4x,
	}

	public enum GLKViewDrawableStencilFormat
	{
		FormatNone, Format8,
	}
}
