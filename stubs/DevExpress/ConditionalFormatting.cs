// Stand-in for DevExpress's conditional formatting (DevExpress.Xpf.Core.ConditionalFormatting):
// only what SelraNex's main window uses.
using System.Windows.Media;

namespace DevExpress.Xpf.Core.ConditionalFormatting
{
    public enum ConditionRule
    {
        Equal,
        LessOrEqual
    }

    public class Format
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
    }
}
