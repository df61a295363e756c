using System.Windows;
using System.Windows.Controls;

namespace PelneTia.Controls
{
    /// <summary>
    /// ToolBar template parts are found by name; a template lacking them is left unchanged.
    /// </summary>
    class ControlHelper
    {
        /// <summary>
        /// This method removes the arrow that is displayed if 
        /// the ToolBar does not fit into the window.
        /// Should be invoked in the Loaded event of the ToolBar.
        /// 
        /// </summary>
        public static void HideToolBarOverflow(ToolBar toolBar)
        {
            if (toolBar != null)
            {
                // FindName works only once the template is applied, which is why this runs in
                // Loaded.
                var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
                if (overflowGrid != null)
                {
                    overflowGrid.Visibility = Visibility.Hidden;
                }

                var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
                if (mainPanelBorder != null)
                {
                    // Clears the margin that had left room for the overflow arrow.
                    mainPanelBorder.Margin = new Thickness();
                }
            }
        }
    }
}
