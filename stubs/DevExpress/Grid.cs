// Stand-in for DevExpress's WPF grid (DevExpress.Xpf.Grid): only what SelraNex's main window uses,
// built on WPF's DataGrid. A row handle is the row's index among the view's items.
using ClosedXML.Excel;
using DevExpress.Xpf.Core.ConditionalFormatting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Bars;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]

namespace DevExpress.Xpf.Grid
{
    /// <summary>Shows and edits the rows of ItemsSource through its View.</summary>
    public class GridControl : ContentControl
    {
        private IEnumerable itemsSource;

        public GridControl()
        {
            View = new TableView();
        }

        public TableView View
        {
            get { return (TableView)Content; }
            set { Content = value; value.ItemsSource = itemsSource; }
        }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; View.ItemsSource = value; }
        }

        /// <summary>Reads the rows again from ItemsSource.</summary>
        public void RefreshData()
        {
            View.Items.Refresh();
        }

        public void SetCellValue(int rowHandle, string fieldName, object value)
        {
            object row = View.Items[rowHandle];
            row.GetType().GetProperty(fieldName).SetValue(row, value, null);
        }
    }

    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);

    public class InitNewRowEventArgs : EventArgs
    {
        internal InitNewRowEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; }
    }

    /// <summary>The grid's table: rows are deleted only through DeleteRow, and the row menu shows the RowCellMenuCustomizations.</summary>
    public class TableView : DataGrid
    {
        private readonly ContextMenu rowMenu = new ContextMenu();

        public TableView()
        {
            CanUserDeleteRows = false;
            rowMenu.ItemsSource = RowCellMenuCustomizations;
        }

        public ObservableCollection<BarButtonItem> RowCellMenuCustomizations { get; } = new ObservableCollection<BarButtonItem>();

        /// <summary>Each row that meets a condition takes its colours; the stand-in colours the whole row.</summary>
        public List<FormatCondition> FormatConditions { get; } = new List<FormatCondition>();

        /// <summary>
        /// This is -1 in this stub while no row is selected, whereas DevExpress gives
        /// GridControl.InvalidRowHandle when no row is focused.
        /// </summary>
        public int FocusedRowHandle => SelectedIndex;

        /// <summary>True while a cell's editor is open.</summary>
        public bool IsEditing { get; private set; }

        public event InitNewRowEventHandler InitNewRow;

        /// <summary>Removes the row from the source list; a handle that is no data row is passed over.</summary>
        public void DeleteRow(int rowHandle)
        {
            if (rowHandle >= 0 && Items[rowHandle] != CollectionView.NewItemPlaceholder)
            {
                CommitEdit(DataGridEditingUnit.Row, true);
                ((IEditableCollectionView)Items).RemoveAt(rowHandle);
            }
        }

        /// <summary>
        /// This stub writes only the headers and the raw property values, with no colours, while
        /// DevExpress's export carries the grid's formatting.
        /// </summary>
        public void ExportToXlsx(string path)
        {
            using (XLWorkbook book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.AddWorksheet("Sheet1");
                for (int column = 0; column < Columns.Count; column++)
                {
                    sheet.Cell(1, column + 1).Value = Columns[column].Header.ToString();
                    int line = 2;
                    foreach (object row in Items)
                    {
                        PropertyInfo field = row.GetType().GetProperty(Columns[column].SortMemberPath);
                        if (field != null) sheet.Cell(line++, column + 1).Value = XLCellValue.FromObject(field.GetValue(row, null));
                    }
                }
                book.SaveAs(path);
            }
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            IsEditing = !e.Cancel;
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            IsEditing = e.Cancel;
        }

        protected override void OnInitializingNewItem(InitializingNewItemEventArgs e)
        {
            base.OnInitializingNewItem(e);
            InitNewRow?.Invoke(this, new InitNewRowEventArgs(Items.IndexOf(e.NewItem)));
        }

        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            base.OnLoadingRow(e);
            e.Row.ContextMenu = rowMenu;
            e.Row.ClearValue(BackgroundProperty);
            e.Row.ClearValue(ForegroundProperty);
            foreach (FormatCondition condition in FormatConditions.Where(x => x.Matches(e.Row.Item)))
            {
                Format format = condition.Format ?? FormatCondition.Predefined[condition.PredefinedFormatName];
                e.Row.Background = format.Background;
                e.Row.Foreground = format.Foreground;
            }
        }
    }

    /// <summary>Compares the row's FieldName property with Value1 by ValueRule.</summary>
    public class FormatCondition
    {
        /// <summary>
        /// This stub knows only one predefined name, so any other PredefinedFormatName throws
        /// KeyNotFoundException in OnLoadingRow; DevExpress offers a wider set of predefined
        /// formats.
        /// </summary>
        internal static readonly Dictionary<string, Format> Predefined = new Dictionary<string, Format>
        {
            { "LightRedFillWithDarkRedText", new Format() { Background = new SolidColorBrush(Color.FromRgb(0xFF, 0xC7, 0xCE)), Foreground = new SolidColorBrush(Color.FromRgb(0x9C, 0x00, 0x06)) } }
        };

        public string FieldName { get; set; }
        public ConditionRule ValueRule { get; set; }
        public object Value1 { get; set; }
        public Format Format { get; set; }
        public string PredefinedFormatName { get; set; }
        /// <summary>
        /// This stub ignores it and colours the whole row, while in DevExpress a false value keeps
        /// the format to the FieldName column's cell.
        /// </summary>
        public bool ApplyToRow { get; set; }

        internal bool Matches(object row)
        {
            object value = row.GetType().GetProperty(FieldName)?.GetValue(row, null);
            if (value == null) return false;
            return ValueRule == ConditionRule.Equal ? value.Equals(Value1) : Comparer.Default.Compare(value, Value1) <= 0;
        }
    }
}
