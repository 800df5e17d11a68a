/*
 * Drives the real dialogs and checks the helpers. Each DialogTests case builds a temporary folder
 * containing sub, a.txt, c.log, sub/b.txt and a 20×20 red picture. It queues actions on a timer
 * that fire once the modal form is visible, then checks what was listed and what OpenDialog and
 * Filename return. RuleTests call FileHelper, Helper, ShellIconCache and BMPtoIcon directly. Tests
 * run one at a time, since they share Helper's static fields and find forms through
 * Application.OpenForms.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalvoRa;
using Microsoft.Win32;
using NETCFFolderDialog;
using NETCFOpenFileDialog;
using NETCFOpenFileDialog.Dialogs;
using Xunit;
using OpenFileDialog = NETCFOpenFileDialog.OpenFileDialog;
using Timer = System.Windows.Forms.Timer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DialogTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh random folder, and
    /// Dispose removes it.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public DialogTests()
    {
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
        File.WriteAllText(Path.Combine(dir, "c.log"), "c");
        File.WriteAllText(Path.Combine(dir, "sub", "b.txt"), "b");
        using (Bitmap red = new Bitmap(20, 20))
        {
            using (Graphics g = Graphics.FromImage(red))
                g.Clear(Color.Red);
            red.Save(Path.Combine(dir, "p.png"));
        }
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    // Runs act on the shown form of type T from a timer, inside the modal loop that shows it.
    static void When<T>(Action<T> act) where T : Form
    {
        // A WinForms timer ticks through the UI message loop, so its ticks are still handled while
        // ShowDialog's modal loop runs.
        Timer timer = new Timer();
        timer.Tick += delegate
        {
            // Until a visible form of type T exists, the tick returns and polling continues.
            T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
            if (form == null)
                return;
            // The timer is disposed before act runs, so act runs once even if it opens another
            // modal loop that keeps pumping ticks.
            timer.Dispose();
            act(form);
        };
        timer.Start();
    }

    DialogResult Open(Action<MainWindow> act)
    {
        // The timer is queued first, because OpenDialog blocks until the window closes.
        When(act);
        OpenFileDialog dialog = new OpenFileDialog();
        // Entry 0 combines two patterns and entry 1 matches everything, so p.png appears only
        // under entry 1.
        dialog.Filter = "Text and logs|*.txt;*.log|All files|*.*";
        dialog.DefaultPath = dir;
        return dialog.OpenDialog();
    }

    static string[] Names(MainWindow w)
    {
        // An item's Text is its first column, the file or folder name.
        return w.list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    }

    static ListViewItem Select(MainWindow w, string name)
    {
        ListViewItem item = w.list.Items.Cast<ListViewItem>().First(i => i.Text == name);
        item.Selected = true;
        return item;
    }

    static void Activate(MainWindow w, string name)
    {
        Select(w, name);
        // Calling the protected OnItemActivate by reflection raises ItemActivate without a
        // double-click, which reaches OpenSelected.
        typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w.list, new object[] { EventArgs.Empty });
    }

    [Fact]
    public void ChoosingAFileReturnsOkAndItsFullPath()
    {
        // Filename is read from a new instance, so this test expects the chosen path to outlive
        // the dialog object that showed it.
        Assert.Equal(DialogResult.OK, Open(w => { Select(w, "a.txt"); w.ok.PerformClick(); }));
        Assert.Equal(Path.Combine(dir, "a.txt"), new OpenFileDialog().Filename);
    }

    [Fact]
    public void FilterEntriesListTheirMatchingFilesAfterTheFolders()
    {
        string[] first = null, second = null;
        // Changing SelectedIndex re-lists synchronously, so the second Names call already sees
        // entry 1's files.
        Open(w => { first = Names(w); w.types.SelectedIndex = 1; second = Names(w); w.Close(); });
        // The folder comes first, then the files sorted by name.
        Assert.Equal(new[] { "sub", "a.txt", "c.log" }, first);
        Assert.Equal(new[] { "sub", "a.txt", "c.log", "p.png" }, second);
    }

    [Fact]
    public void EntersASubfolderAndGoesBackUpWithTheFolderDropDown()
    {
        string[] inside = null, back = null;
        object shown = null;
        Assert.Equal(DialogResult.OK, Open(w =>
        {
            Activate(w, "sub");
            inside = Names(w);
            shown = w.folders.SelectedItem;
            // The last drop-down entry is sub itself, so Count - 2 is its parent, the temporary
            // folder.
            w.folders.SelectedIndex = w.folders.Items.Count - 2;
            back = Names(w);
            Activate(w, "sub");
            // Activating a file closes the window with OK, which is why the call returns OK.
            Activate(w, "b.txt");
        }));
        Assert.Equal(new[] { "b.txt" }, inside);
        Assert.EndsWith("sub", (string)shown);
        Assert.Equal(new[] { "sub", "a.txt", "c.log" }, back);
        Assert.Equal(Path.Combine(dir, "sub", "b.txt"), new OpenFileDialog().Filename);
    }

    [Fact]
    public void OkWithNoFileSelectedStaysOpenAndCancelReportsCancel()
    {
        bool open = false;
        // OK with nothing selected leaves the window open, and Visible is read before cancel
        // closes it.
        Assert.Equal(DialogResult.Cancel, Open(w => { w.ok.PerformClick(); open = w.Visible; w.cancel.PerformClick(); }));
        Assert.True(open);
    }

    [Fact]
    public void NewFolderCreatesTheTypedNameUnlessCancelled()
    {
        string[] names = null;
        Open(w =>
        {
            // The handler is registered before the click, because the click shows FolderDialog
            // modally and does not return until it closes.
            When<FolderDialog>(f => { f.name.Text = "kept"; f.cancel.PerformClick(); });
            w.newFolder.PerformClick();
            When<FolderDialog>(f => { f.name.Text = "made"; f.ok.PerformClick(); });
            w.newFolder.PerformClick();
            names = Names(w);
            w.Close();
        });
        Assert.False(Directory.Exists(Path.Combine(dir, "kept")));
        Assert.True(Directory.Exists(Path.Combine(dir, "made")));
        // "made" sorts before "sub", and "kept" was never created.
        Assert.Equal(new[] { "made", "sub", "a.txt", "c.log" }, names);
    }

    [Fact]
    public void ThumbnailsShowThePictureScaledToTheIconSize()
    {
        Image thumbnail = null;
        Open(w =>
        {
            // Entry 1 lists p.png, and the thumbnails click turns thumbnails on and re-lists.
            w.types.SelectedIndex = 1;
            w.thumbnails.PerformClick();
            thumbnail = w.list.SmallImageList.Images[Select(w, "p.png").ImageIndex];
            w.Close();
        });
        Assert.Equal(new Size(16, 16), thumbnail.Size);
        // A red centre pixel shows the picture itself was scaled into the icon, not a generic type
        // icon.
        Assert.Equal(Color.Red.ToArgb(), ((Bitmap)thumbnail).GetPixel(8, 8).ToArgb());
    }
}

public class RuleTests
{
    [Fact]
    public void ToByteStringTakesTheUnitAboveEachStrictThreshold()
    {
        // 1024 itself stays in bytes, while 1536 shows as 2 KB. Each unit applies only above its
        // power of 1024.
        Assert.Equal("1024 Bytes", FileHelper.ToByteString(1024));
        Assert.Equal("2 KB", FileHelper.ToByteString(1536));
        Assert.Equal("1024 KB", FileHelper.ToByteString(1L << 20));
        Assert.Equal("1 MB", FileHelper.ToByteString((1L << 20) + 1));
        Assert.Equal("1 GB", FileHelper.ToByteString((1L << 30) + 1));
        Assert.Equal("1 TB", FileHelper.ToByteString((1L << 40) + 1));
    }

    [Fact]
    public void GetMimeTypeReadsTheRegisteredContentTypeElseUnknown()
    {
        using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(".ofdtest"))
            key.SetValue("Content Type", "text/x-ofdtest");
        // The uppercase path still finds the lowercase registered extension.
        Assert.Equal("text/x-ofdtest", Helper.getMimeType("/x/A.OFDTEST"));
        Assert.Equal("application/unknown", Helper.getMimeType("/x/a.nosuchtype"));
        Registry.ClassesRoot.DeleteSubKey(".ofdtest");
    }

    [Fact]
    public void ShellIconCacheSharesAPositionPerTypeAtTheAskedSize()
    {
        ShellIconCache cache = new ShellIconCache(ShellIconCache.IconSize.LargeIcon);
        // Paths with the same extension in different case share one position, and a new extension
        // adds one, giving two images.
        int a = cache["/x/a.txt"];
        Assert.Equal(a, cache["/x/B.TXT"]);
        Assert.NotEqual(a, cache["/x/c.log"]);
        Assert.Equal(2, cache.ImageList.Images.Count);
        Assert.Equal(new Size(32, 32), cache.ImageList.Images[a].Size);
        // LargeIcon produces 32×32 images and Details 16×16.
        Assert.Equal(new Size(16, 16), new ShellIconCache(ShellIconCache.IconSize.Details).ImageList.ImageSize);
    }

    [Fact]
    public void BmpToIconMakesAnIconOfTheBitmapsSize()
    {
        using (Bitmap bmp = new Bitmap(20, 10))
            Assert.Equal(new Size(20, 10), Icon.FromHandle(BMPtoIcon.CreateIcon(bmp)).Size);
    }
}
