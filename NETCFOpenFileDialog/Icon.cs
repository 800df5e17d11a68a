/*
 * Builds a native icon handle from a managed Bitmap through coredll's CreateIconIndirect.
 * CreateIcon turns the bitmap and an all-black mask of the same size into GDI bitmap handles and
 * passes them in an ICONINFO. It deletes both bitmaps once the call returns. The caller owns the
 * returned icon handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

/// <summary>
/// Sequential layout lets this class marshal as the native ICONINFO structure. fIcon = true marks
/// an icon rather than a cursor, so the hotspot fields are ignored.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public class ICONINFO
{
    public bool fIcon = true;
    public uint xHotspot = 0;
    public uint yHotspot = 0;
    public IntPtr hbmMask = IntPtr.Zero;
    public IntPtr hbmColor = IntPtr.Zero;
}

namespace NETCFOpenFileDialog
{
    class BMPtoIcon
    {
        [DllImport("coredll.dll")]
        private static extern IntPtr CreateIconIndirect(ICONINFO piconinfo);
        [DllImport("coredll.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public static IntPtr CreateIcon(Bitmap bmp)
        {
            IntPtr hBmp = bmp.GetHbitmap();

            IntPtr hbmpmask;

            using (Bitmap mask =
                new Bitmap(bmp.Width, bmp.Height))
            {
                using (Graphics graphics = Graphics.FromImage(mask))
                {
                    // In an icon's AND mask, black means opaque, so every pixel of the colour
                    // bitmap is drawn.
                    graphics.Clear(Color.Black);
                }
                hbmpmask = mask.GetHbitmap();
            }

            try
            {
                ICONINFO piconinfo = new ICONINFO();
                piconinfo.hbmColor = hBmp;
                piconinfo.hbmMask = hbmpmask;
                return CreateIconIndirect(piconinfo);
            }
            finally
            {
                // The bitmaps can be deleted here because the created icon keeps its own copies.
                DeleteObject(hBmp);
                DeleteObject(hbmpmask);
            }
        }
    }
}
