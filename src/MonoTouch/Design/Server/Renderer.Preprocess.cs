using UIKit;

namespace MonoTouch.Design.Server
{
	public partial class Renderer
	{
		// Sizes the window and the model to the simulated screen, and makes the object the window's
		// root: a view inside a plain controller, a controller inside the navigation and tab bar
		// controllers its simulated bars ask for.
		static void Preprocess (ProxiedUiKitObject model, SimulatedMetricsContainer metrics, UIWindow window)
		{
			var controller = model.ProxiedObject as UIViewController;
			var view = model.ProxiedObject as UIView;
			if (controller == null && view == null)
				return;

			var viewSize = SetDesiredFrame (model, metrics, window);
			if (controller == null) {
				controller = new RootPlaceholderViewController ();
				controller.View.Frame = viewSize;
				controller.View.AddSubview (view);
			}

			UINavigationController navigationController = null;
			if (metrics.TopBar is SimulatedNavigationBarMetrics && !(controller is UINavigationController) && !(controller is UITabBarController)) {
				navigationController = new UINavigationController ();
				navigationController.ToolbarHidden = !(metrics.BottomBar is SimulatedToolbarMetrics);
			}

			UITabBarController tabBarController = null;
			if (metrics.BottomBar is SimulatedTabBarMetrics && !(controller is UITabBarController))
				tabBarController = new UITabBarController ();

			EmbedViewController (model, viewSize, controller, tabBarController, navigationController, window);
		}
	}
}
