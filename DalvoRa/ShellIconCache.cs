/*
 * Maps file paths to positions in a Windows Forms ImageList whose image size follows the system
 * icon metrics. The constructor picks large or small metrics and sizes the list. The indexer asks
 * the shell for each path's system icon index, copies that icon into the list the first time it is
 * seen, and records the mapping so that later paths sharing the icon reuse the same position. When
 * thumbnails are allowed, image files instead get a scaled bitmap that is turned into an icon and
 * appended on every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using NETCFOpenFileDialog;
using NETCFOpenFileDialog.Dialogs;
namespace DalvoRa
{
    class ShellIconCache
    {

        public enum IconSize
        {
            Details,
            LargeIcon,
            List,
            SmallIcon,
        }

        private const uint SHGFI_SYSICONINDEX = 0x00004000;
        private const uint SHGFI_SMALLICON = 0x00000001;
        private const uint SHGFI_LARGEICON = 0x00000000;
        private const uint ILD_NORMAL = 0x00000000;
        private const int SM_CXICON = 11;
        private const int SM_CYICON = 12;
        private const int SM_CXSMICON = 49;
        private const int SM_CYSMICON = 50;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        [DllImport("coredll.dll")]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);
        [DllImport("coredll.dll")]
        private static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, uint flags);
        [DllImport("coredll.dll")]
        private static extern int DestroyIcon(IntPtr hIcon);
        [DllImport("coredll.dll")]
        private static extern int GetSystemMetrics(int nIndex);
        
        public ImageList ImageList;
        public bool AllowThumbnails = false;

        /// <summary>
        /// Only LargeIcon selects the large metrics; Details, List and SmallIcon all get the small
        /// icon size.
        /// </summary>
        public ShellIconCache(IconSize iconsize)
        {
            int x = 0;
            int y = 0;
            Size = iconsize;

            if (iconsize == IconSize.LargeIcon)
            {
                x = SM_CXICON;
                y = SM_CYICON;
            }
            else
            {
                x = SM_CXSMICON;
                y = SM_CYSMICON;
            }
            int cx = GetSystemMetrics(x);
            int cy = GetSystemMetrics(y);
            

            ImageList = new ImageList();

            ImageList.ImageSize = new Size(cx, cy);
        }

        /// <summary>
        /// Keys are shell system image list indexes and values are positions in ImageList;
        /// thumbnails never enter this map.
        /// </summary>
        private Dictionary<int, int> shellIndexToOurIndex = new Dictionary<int, int>();

        public int this[string path]
        {
            get
            {
                SHFILEINFO shfileinfo = new SHFILEINFO();
                IntPtr hImageList = IntPtr.Zero;
                string ext = Path.GetExtension(path);

                // The extension test is case-insensitive because each comparison lowercases the
                // extension first.
                if (AllowThumbnails && (ext.ToLower()==".jpg" || ext.ToLower()==".gif" || ext.ToLower() == ".bmp" || ext.ToLower()==".png"))
                {
                    // Each thumbnail is appended with AddIcon at its own new position.
                    using (Image picture = Image.FromFile(path))
                    using (Bitmap bmp = new Bitmap(picture, ImageList.ImageSize))
                    {
                        IntPtr icoptr = BMPtoIcon.CreateIcon(bmp);
                        AddIcon(Icon.FromHandle(icoptr));
                        DestroyIcon(icoptr);
                    }
                    // The thumbnail was just appended, so the last position is its index.
                    return ImageList.Images.Count - 1;
                }
                else
                {
                    // The shell flag follows the same size choice as the constructor, so fetched
                    // icons match the ImageList's image size.
                    if (Size == IconSize.LargeIcon)
                        hImageList = SHGetFileInfo(path, 0, ref shfileinfo, (uint)Marshal.SizeOf(shfileinfo), SHGFI_SYSICONINDEX | SHGFI_LARGEICON);
                    else
                        hImageList = SHGetFileInfo(path, 0, ref shfileinfo, (uint)Marshal.SizeOf(shfileinfo), SHGFI_SYSICONINDEX | SHGFI_SMALLICON);

                    // For example, if the first .txt path returns shell index 7 while ImageList
                    // holds 3 images, 7 maps to 3 and the icon is added; a later .txt path finds 7
                    // and returns 3 without adding anything.
                    if (!shellIndexToOurIndex.ContainsKey(shfileinfo.iIcon))
                    {
                        IntPtr icoptr = ImageList_GetIcon(hImageList, shfileinfo.iIcon, ILD_NORMAL);
                        Icon ico = Icon.FromHandle(icoptr);
                        // The count is read before Add, so it is exactly the position the new icon
                        // will occupy.
                        shellIndexToOurIndex.Add(shfileinfo.iIcon, ImageList.Images.Count);
                        ImageList.Images.Add(ico);
                        DestroyIcon(icoptr);
                    }

                    return shellIndexToOurIndex[shfileinfo.iIcon];
                }
            }
        }
        private IconSize Size;
        /// <summary>
        /// Icons added here get no map entry; their position is Images.Count minus one right after
        /// the call.
        /// </summary>
        public void AddIcon(Icon ico)
        {
            ImageList.Images.Add(ico);
        }

        public void AddIcon(Image ico)
        {
            ImageList.Images.Add(ico);
        }
    }
}
