/*
 * Wraps a MainWindow form as a file-open dialog. OpenDialog copies title, filter and default path
 * onto the form and shows it with ShowDialogEx. It then reads the outcome from static fields on
 * Helper, so that state is shared by every OpenFileDialog instance. Helper also repeats strings
 * and looks up MIME types in the registry. FileHelper formats byte counts.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using NETCFOpenFileDialog.Dialogs;
namespace NETCFOpenFileDialog
{
    #region Open File dialog class

    public class OpenFileDialog
    {
        private string _title = string.Empty;
        private string _filter = string.Empty;
        private string _defaultpath = string.Empty;
        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
            }
        }
        /// <summary>
        /// Returns the shared static value, not one held per instance.
        /// </summary>
        public string Filename
        {
            get
            {
                return Helper.selected_filename;
            }
        }
        public string Filter
        {
            get
            {
                return this._filter;
            }
            set
            {
                this._filter = value;
            }
        }
        public string DefaultPath
        {
            set
            {
                this._defaultpath = value;
            }
        }

        public DialogResult OpenDialog()
        {
            MainWindow f = new MainWindow();
            f.Text = this._title;
            f.Filter = this._filter;
            f.DefaultPath = this._defaultpath;
            f.ShowDialogEx();
            // isCancel is static and never reset here, so the result depends on what the form last
            // stored in it.
            if (Helper.isCancel == true)
            {
                return DialogResult.Cancel;
            }
            else
            {
                return DialogResult.OK;
            }
        }


    }
    #endregion
    #region stupid helper method
    class Helper
    {

        /// <summary>
        /// Appends padstring count times, so a count of zero or less returns an empty string. For
        /// example, (3, "-") gives "---".
        /// </summary>
        public static string PadLeft(int count, string padstring)
        {
            string str = string.Empty;
            for (int i = 0; i < count; i++)
            {
                str += padstring;
            }
            return str;
        }

        /// <summary>
        /// Path.GetExtension keeps the dot, e.g. ".txt", which matches HKEY_CLASSES_ROOT key names.
        /// A missing key or "Content Type" value leaves "application/unknown".
        /// </summary>
        public static string getMimeType(string fileName)
        {
            string mimeType = "application/unknown";
            string ext = Path.GetExtension(fileName).ToLower();
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(ext);
            if (regKey != null && regKey.GetValue("Content Type") != null)
                mimeType = regKey.GetValue("Content Type").ToString();
            if (regKey != null)
                regKey.Close();
            return mimeType;
        }
        //file name must be full path
        public static string selected_filename = string.Empty;
        public static Boolean isCancel = false;
        //for the new directory dialog
        public static NETCFFolderDialog.FolderDialog folderdlg = new NETCFFolderDialog.FolderDialog();
    }

    public class FileHelper
    {
        //String Representation of the File size
        private static readonly long kilobyte = 1024;
        private static readonly long megabyte = 1024 * kilobyte;
        private static readonly long gigabyte = 1024 * megabyte;
        private static readonly long terabyte = 1024 * gigabyte;

        /// <summary>
        /// The comparisons are strict, so exactly 1024 bytes prints "1024 Bytes". The "0" format
        /// rounds to a whole number, so 3000 bytes gives 2.93 and prints "3 KB".
        /// </summary>
        public static string ToByteString(long bytes)
        {
            if (bytes > terabyte)
                return ((double)bytes / terabyte).ToString("0 TB");
            else if (bytes > gigabyte)
                return ((double)bytes / gigabyte).ToString("0 GB");
            else if (bytes > megabyte)
                return ((double)bytes / megabyte).ToString("0 MB");
            else if (bytes > kilobyte)
                return ((double)bytes / kilobyte).ToString("0 KB");
            else
                return bytes + " Bytes";
        }
    }
    #endregion
}
