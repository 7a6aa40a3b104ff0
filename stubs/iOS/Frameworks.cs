// Stand-in for the iOS platform: the media, map, ad, Metal and SceneKit types the program only
// recognises and puts placeholders for.
using Foundation;
using UIKit;

namespace AVFoundation
{
	public enum AVLayerVideoGravity
	{
		ResizeAspect, ResizeAspectFill, Resize,
	}
}

namespace AVKit
{
	[Register ("AVPlayerViewController")]
	public class AVPlayerViewController : UIViewController
	{
	}
}

namespace iAd
{
	[Register ("ADBannerView")]
	public class ADBannerView : UIView
	{
	}
}

namespace MapKit
{
	[Register ("MKMapView")]
	public class MKMapView : UIView
	{
	}
}

namespace MetalKit
{
	[Register ("MTKView")]
	public class MTKView : UIView
	{
	}
}

namespace SceneKit
{
	[Register ("SCNView")]
	public class SCNView : UIView
	{
	}
}
