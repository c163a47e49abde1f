using System.Collections.Generic;
using System.Windows;

namespace Torrozo.Core.UI.MVVM
{
    /// <summary>
    /// The logged-in user's permission per view, by the view's id in the UI layout; the view
    /// manager sets them at login (UI thread).
    /// </summary>
    public static class ViewPermissionExtension
    {
        private static readonly Dictionary<string, ViewPermission> _permissions = new Dictionary<string, ViewPermission>();

        internal static void SetPermission(string viewId, ViewPermission permission)
        {
            _permissions[viewId] = permission;
        }

        /// <summary>
        /// The permission on the view whose Name is its layout id; ReadOnly for a name the layout
        /// does not list.
        /// </summary>
        public static ViewPermission GetPermission(this FrameworkElement view)
        {
            ViewPermission permission;
            return _permissions.TryGetValue(view.Name, out permission) ? permission : ViewPermission.ReadOnly;
        }
    }
}
