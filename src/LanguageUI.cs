/*
 * Centres a control horizontally on a sibling or within its parent's client area, picks a font
 * family per language, and swaps a control's font family while keeping its size, style and unit.
 */
using System.Drawing;
using System.Windows.Forms;

namespace zalvoRio
{
    /// <summary>
    /// Layout and font helpers for the translated texts.
    /// </summary>
    static class LanguageUI
    {
        public static void AlignCenterX(Control reference, Control control)
        {
            // Integer division rounds down. For example, a reference at 100 with width 200 and a
            // control 51 wide gives 174, whose centre 199 is one pixel short of 200.
            control.Left = reference.Left + (reference.Width - control.Width) / 2;
        }

        public static void AlignParentCenterX(Control parent, Control control)
        {
            control.Left = (parent.ClientSize.Width - control.Width) / 2;
        }

        public static string GetFontForLang(string language)
        {
            return language == "zh-TW" ? "Microsoft JhengHei" : "Segoe UI";
        }

        public static void ApplyFontSelective(Control control, string fontName)
        {
            control.Font = new Font(fontName, control.Font.Size, control.Font.Style, control.Font.Unit);
        }
    }
}
