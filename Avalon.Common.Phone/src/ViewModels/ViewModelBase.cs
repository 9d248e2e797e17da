/*
 * Base view model that adds cached design-time detection and a helper which recovers a property
 * name from the call stack.
 */
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
namespace Avalon.Common.ViewModels
{
    public class ViewModelBase : NotificationObject
    {
        private static bool? _isInDesignMode;
        public static Dispatcher CurrentDispatcher { get { return Deployment.Current.Dispatcher; } }

        public static bool IsInDesignModeStatic
        {
            get
            {
                // Read once, then cached for all instances.
                if (_isInDesignMode == null)
                {
                    _isInDesignMode = DesignerProperties.IsInDesignTool;
                }

                return _isInDesignMode.Value;
            }
        }

        public bool IsInDesignMode { get { return IsInDesignModeStatic; } }

        public string GetPropertyName()
        {
            // Frame 2 skips this method and its caller. Dropping four characters turns an accessor
            // name such as set_Title into Title; a name shorter than four characters throws.
            var frame = new StackFrame(2);
            return frame.GetMethod().Name.Substring(4);
        }
    }
}
