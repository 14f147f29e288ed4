// Stand-in for JCS' ToggleSwitch, which no package registry serves here. Own code written from
// the designer's calls: a Control that keeps the fonts and the style set on it.
using System.Drawing;
using System.Windows.Forms;

namespace JCS
{
    public class ToggleSwitch : Control
    {
        public enum ToggleSwitchStyle
        {
            IOS5
        }

        public Font OnFont { get; set; }
        public Font OffFont { get; set; }
        public ToggleSwitchStyle Style { get; set; }
    }
}
