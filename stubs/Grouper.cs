// Stand-in for CodeVendor's Grouper control, which is no package. Own code written from the
// designer's calls: a container that paints a rounded border and keeps the properties set on it.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CodeVendor.Controls
{
    public class Grouper : Panel
    {
        public enum GroupBoxGradientMode
        {
            None
        }

        private Color borderColor = Color.Black;
        private float borderThickness = 1F;
        private int roundCorners;

        public Grouper()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; Invalidate(); }
        }

        public float BorderThickness
        {
            get { return borderThickness; }
            set { borderThickness = value; Invalidate(); }
        }

        public int RoundCorners
        {
            get { return roundCorners; }
            set { roundCorners = value; Invalidate(); }
        }

        /// <summary>
        /// These are only stored. OnPaint here draws just the border, so no title, image, shadow or
        /// gradient fill appears, unlike CodeVendor's Grouper, which paints them.
        /// </summary>
        public Color BackgroundColor { get; set; }
        public Color BackgroundGradientColor { get; set; }
        public GroupBoxGradientMode BackgroundGradientMode { get; set; }
        public Color CustomGroupBoxColor { get; set; }
        public Image GroupImage { get; set; }
        public string GroupTitle { get; set; }
        public bool PaintGroupBox { get; set; }
        public Color ShadowColor { get; set; }
        public bool ShadowControl { get; set; }
        public int ShadowThickness { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            float inset = borderThickness / 2;
            float diameter = roundCorners * 2;
            RectangleF box = new RectangleF(inset, inset, Width - 1 - borderThickness, Height - 1 - borderThickness);
            using (GraphicsPath path = new GraphicsPath())
            using (Pen pen = new Pen(borderColor, borderThickness))
            {
                if (diameter > 0)
                {
                    path.AddArc(box.Left, box.Top, diameter, diameter, 180, 90);
                    path.AddArc(box.Right - diameter, box.Top, diameter, diameter, 270, 90);
                    path.AddArc(box.Right - diameter, box.Bottom - diameter, diameter, diameter, 0, 90);
                    path.AddArc(box.Left, box.Bottom - diameter, diameter, diameter, 90, 90);
                    path.CloseFigure();
                }
                else
                {
                    path.AddRectangle(box);
                }
                e.Graphics.DrawPath(pen, path);
            }
        }
    }
}
