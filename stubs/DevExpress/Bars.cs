// Stand-in for DevExpress's WPF bars (DevExpress.Xpf.Bars): the button of a grid's row menu.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]

namespace DevExpress.Xpf.Bars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    /// <summary>
    /// This is empty in this stub, while DevExpress's ItemClickEventArgs gives the clicked Item and
    /// Link.
    /// </summary>
    public class ItemClickEventArgs : EventArgs
    {
    }

    public class BarButtonItem : MenuItem
    {
        public object Content
        {
            get { return Header; }
            set { Header = value; }
        }

        public event ItemClickEventHandler ItemClick;

        protected override void OnClick()
        {
            base.OnClick();
            ItemClick?.Invoke(this, new ItemClickEventArgs());
        }
    }
}
