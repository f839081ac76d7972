// Stand-in for DevExpress's WPF editors (DevExpress.Xpf.Editors): DateEdit and SpinEdit as SelraNex's
// main window reads them.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Editors
{
    /// <summary>A date picker; DateTime is DateTime.MinValue while no date is picked.</summary>
    public class DateEdit : DatePicker
    {
        public DateTime DateTime => SelectedDate ?? DateTime.MinValue;
    }

    /// <summary>A number box; Value is its text read as a number, 0 while it holds none.</summary>
    public class SpinEdit : TextBox
    {
        public decimal Value
        {
            get
            {
                decimal value;
                return decimal.TryParse(Text, out value) ? value : 0;
            }
        }
    }
}
