// Stand-in for DevExpress's docking controls (DockLayoutManager, LayoutGroup, LayoutPanel), made
// only so the project's KitchenDashboard page compiles and its code paths can be followed (WPF
// cannot run on this Linux machine). Plain WPF bases; no docking, floating or closing behaviour.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Docking
{
    /// <summary>Root container; its single content is the top LayoutGroup.</summary>
    public class DockLayoutManager : ContentControl
    {
    }

    /// <summary>Stacks its child panels and groups (the Children collection is the XAML content)
    /// along Orientation, which StackPanel supplies.</summary>
    public class LayoutGroup : StackPanel
    {
    }

    /// <summary>One pane with a single content. The flags are only stored.</summary>
    public class LayoutPanel : ContentControl
    {
        public bool ShowCaption { get; set; } = true;
        public bool AllowClose { get; set; } = true;
        public bool AllowFloat { get; set; } = true;
        public GridLength ItemHeight { get; set; } = new GridLength(1, GridUnitType.Star);
    }
}
