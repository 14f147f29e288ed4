// Stand-in for Bunifu.UI.WinForms' BunifuToggleSwitch2, which no package registry serves here.
// Own code written from the dialog's calls: a toggle with Checked, CheckedChanged and the
// colours and styles that the designer sets.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Bunifu.UI.WinForms
{
    public class BunifuToggleSwitch2 : Control
    {
        public enum SwitchStyles
        {
            Rounded
        }

        private bool isChecked;

        public event EventHandler CheckedChanged;

        public BunifuToggleSwitch2()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                Invalidate();
                if (CheckedChanged != null)
                {
                    CheckedChanged(this, EventArgs.Empty);
                }
            }
        }

        public Color CheckedBackColor { get; set; }
        public Color CheckedSwitchColor { get; set; }
        public SwitchStyles CheckedSwitchStyle { get; set; }
        public Color UncheckedBackColor { get; set; }
        public Color UncheckedSwitchColor { get; set; }
        public SwitchStyles UncheckedSwitchStyle { get; set; }
        public int OutlineThickness { get; set; }

        protected override void OnClick(EventArgs e)
        {
            if (Enabled)
            {
                Checked = !Checked;
            }
            base.OnClick(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            int height = Height - 1;
            using (GraphicsPath track = new GraphicsPath())
            using (Brush trackBrush = new SolidBrush(isChecked ? CheckedBackColor : UncheckedBackColor))
            using (Brush knobBrush = new SolidBrush(isChecked ? CheckedSwitchColor : UncheckedSwitchColor))
            {
                track.AddArc(0, 0, height, height, 90, 180);
                track.AddArc(Width - 1 - height, 0, height, height, 270, 180);
                track.CloseFigure();
                e.Graphics.FillPath(trackBrush, track);

                int knob = height - 2 * OutlineThickness;
                int knobX = isChecked ? Width - 1 - OutlineThickness - knob : OutlineThickness;
                e.Graphics.FillEllipse(knobBrush, knobX, OutlineThickness, knob, knob);
            }
        }
    }
}
