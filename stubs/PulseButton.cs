// Stand-in for the PulseButton control, which no package registry serves here. Own code written
// from the designer's calls: a Button filled from ButtonColorTop to ButtonColorBottom, its text
// centred; the pulse properties are kept.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PulseButton
{
    public class PulseButton : Button
    {
        public enum Shape
        {
            Rectangle
        }

        public Color ButtonColorTop { get; set; }
        public Color ButtonColorBottom { get; set; }
        public Color FocusColor { get; set; }
        public int NumberOfPulses { get; set; }
        public Color PulseColor { get; set; }
        public float PulseSpeed { get; set; }
        public int PulseWidth { get; set; }
        public Shape ShapeType { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Brush fill = new LinearGradientBrush(ClientRectangle, ButtonColorTop, ButtonColorBottom, LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(fill, ClientRectangle);
            }
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoClipping);
        }
    }
}
