// Stand-in for DevExpress's GridControl, GridColumn, CardView and TableView, made only so the
// project's KitchenDashboard page compiles and its code paths can be followed (WPF cannot run on
// this Linux machine). The grid draws nothing; it keeps its rows and filters them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Holds the rows of ItemsSource and the ones passing FilterString. A row handle is
    /// the row's index in ItemsSource. Rows are re-read when ItemsSource or FilterString is set.</summary>
    public class GridControl : Control
    {
        public const int InvalidRowHandle = int.MinValue;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).Refresh()));

        private static readonly DependencyPropertyKey ColumnsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Columns), typeof(FreezableCollection<GridColumn>), typeof(GridControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ColumnsProperty = ColumnsPropertyKey.DependencyProperty;

        private List<object> rows = new List<object>();
        private List<int> visibleHandles = new List<int>();
        private string filterString;

        public GridControl()
        {
            // Held in a dependency property so the columns (and their EditSettings) inherit the
            // grid's DataContext.
            SetValue(ColumnsPropertyKey, new FreezableCollection<GridColumn>());
        }

        public FreezableCollection<GridColumn> Columns => (FreezableCollection<GridColumn>)GetValue(ColumnsProperty);

        /// <summary>The layout: a CardView or a TableView. Only stored.</summary>
        public DataViewBase View { get; set; }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>Only stored; nothing selects rows since nothing is drawn.</summary>
        public object SelectedItem { get; set; }

        /// <summary>"Field=value", e.g. "loc_Id=12"; null or empty shows every row.</summary>
        public string FilterString
        {
            get => filterString;
            set { filterString = value; Refresh(); }
        }

        public int VisibleRowCount => visibleHandles.Count;

        public int GetRowHandleByVisibleIndex(int visibleIndex) =>
            visibleIndex >= 0 && visibleIndex < visibleHandles.Count ? visibleHandles[visibleIndex] : InvalidRowHandle;

        public object GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < rows.Count ? rows[rowHandle] : null;

        private void Refresh()
        {
            rows = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            visibleHandles = RowFilter.VisibleHandles(rows, filterString);
        }
    }

    /// <summary>The grid's filtering, apart from WPF types so it can be checked without WPF.</summary>
    internal static class RowFilter
    {
        /// <summary>Indexes of the rows whose public property Field has the string form value
        /// (invariant culture; null reads as ""). Rows without that property do not pass.</summary>
        public static List<int> VisibleHandles(IList<object> rows, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return Enumerable.Range(0, rows.Count).ToList();
            int eq = filter.IndexOf('=');
            if (eq <= 0)
                throw new ArgumentException("Expected a filter of the form Field=value: " + filter);
            string field = filter.Substring(0, eq).Trim();
            string value = filter.Substring(eq + 1).Trim();
            return Enumerable.Range(0, rows.Count).Where(i =>
            {
                var property = rows[i]?.GetType().GetProperty(field);
                return property != null
                    && Convert.ToString(property.GetValue(rows[i]), CultureInfo.InvariantCulture) == value;
            }).ToList();
        }
    }

    /// <summary>One column's settings; only stored. A Freezable so EditSettings bindings resolve
    /// against the grid's DataContext.</summary>
    public class GridColumn : Freezable
    {
        public static readonly DependencyProperty EditSettingsProperty = DependencyProperty.Register(
            nameof(EditSettings), typeof(BaseEditSettings), typeof(GridColumn));

        public string FieldName { get; set; }
        public object Header { get; set; }
        public bool Visible { get; set; } = true;
        public bool ReadOnly { get; set; }

        public BaseEditSettings EditSettings
        {
            get => (BaseEditSettings)GetValue(EditSettingsProperty);
            set => SetValue(EditSettingsProperty, value);
        }

        protected override Freezable CreateInstanceCore() => new GridColumn();
    }

    /// <summary>Common base of the grid's views.</summary>
    public abstract class DataViewBase
    {
        public bool ShowGroupPanel { get; set; } = true;
        public bool AllowEditing { get; set; } = true;

        public event CellValueChangedEventHandler CellValueChanged;

        /// <summary>Raises CellValueChanged for row, as an edit in a cell would.</summary>
        public void RaiseCellValueChanged(object row) => CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(row));
    }

    /// <summary>Rows and columns layout; no members of its own.</summary>
    public class TableView : DataViewBase
    {
    }

    public enum CardLayout { Rows, Columns }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(object row) { Row = row; }

        /// <summary>The row object whose cell was edited.</summary>
        public object Row { get; }
    }

    /// <summary>One card per row, drawn with CardTemplate; only stored.</summary>
    public class CardView : DataViewBase
    {
        public CardLayout CardLayout { get; set; }
        public DataTemplate CardTemplate { get; set; }
    }
}
