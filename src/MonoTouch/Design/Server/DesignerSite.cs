/*
 * Site that reports design mode while supplying no services, component or container, so a sited
 * component can tell it runs in the designer.
 */
using System;
using System.ComponentModel;

namespace MonoTouch.Design.Server
{
	public class DesignerSite : ISite
	{
		//
		// ISite
		//
		public object GetService (Type serviceType)
		{
			return null;
		}

		public IComponent Component {
			get {
				return null;
			}
		}

		public IContainer Container {
			get {
				return null;
			}
		}

		public bool DesignMode {
			get {
				return true;
			}
		}

		public string Name { get; set; }
	}
}
