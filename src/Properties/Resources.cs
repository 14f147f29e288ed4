/*
 * Every image property builds a new 1×1 bitmap on each read, so no two reads share an instance,
 * and each form that asks gets its own blank image.
 */
using System.Drawing;

namespace zalvoRio.Properties
{
    /// <summary>
    /// The images that the designer names. The art is missing: each is a blank placeholder.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Blank()
        {
            // Nothing here keeps or disposes the result; the receiving control owns it.
            return new Bitmap(1, 1);
        }

        internal static Bitmap _49dc4206ca22a6f50fd4ccca3e1c751f { get { return Blank(); } }
        internal static Bitmap btnReadOnly_0 { get { return Blank(); } }
        internal static Bitmap btnReadOnly_1 { get { return Blank(); } }
        internal static Bitmap btnReadOnly_dis { get { return Blank(); } }
        internal static Bitmap btnTrustCircle_0 { get { return Blank(); } }
        internal static Bitmap btnTrustCircle_1 { get { return Blank(); } }
        internal static Bitmap btnTrustCircle_dis { get { return Blank(); } }
        internal static Bitmap eldemex_background { get { return Blank(); } }
        internal static Bitmap ICON_LS_72_02 { get { return Blank(); } }
        internal static Bitmap iXCharger_logo { get { return Blank(); } }
        internal static Bitmap iXCharger_logo_01 { get { return Blank(); } }
        internal static Bitmap iXCube_logo { get { return Blank(); } }
        internal static Bitmap iXCube_logo_only_01 { get { return Blank(); } }
        internal static Bitmap iXflash_logo { get { return Blank(); } }
        internal static Bitmap iXflash_logo_black_01 { get { return Blank(); } }
    }
}
