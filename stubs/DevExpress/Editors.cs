// Stand-in for DevExpress's ComboBoxEdit and ComboBoxEditSettings, made only so the project's
// KitchenDashboard page compiles and its code paths can be followed (WPF cannot run on this
// Linux machine).
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    /// <summary>A WPF ComboBox under DevExpress's names: DisplayMember is DisplayMemberPath,
    /// ValueMember is SelectedValuePath, and EditValue is SelectedValue, i.e. the ValueMember
    /// property's value of the selected item.</summary>
    public class ComboBoxEdit : ComboBox
    {
        public string DisplayMember { get => DisplayMemberPath; set => DisplayMemberPath = value; }
        public string ValueMember { get => SelectedValuePath; set => SelectedValuePath = value; }
        public bool IsTextEditable { get => IsEditable; set => IsEditable = value; }
        public object EditValue { get => SelectedValue; set => SelectedValue = value; }
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    /// <summary>Base of the editor settings a GridColumn can carry. A Freezable, so when held in a
    /// GridColumn's EditSettings it inherits the grid's DataContext and its bindings resolve.</summary>
    public abstract class BaseEditSettings : Freezable
    {
    }

    /// <summary>Combo box settings for a grid column; the values are only stored.</summary>
    public class ComboBoxEditSettings : BaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(ComboBoxEditSettings));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public bool IsTextEditable { get; set; } = true;

        protected override Freezable CreateInstanceCore() => new ComboBoxEditSettings();
    }
}
