using System;
using NETCFOpenFileDialog;

// Opens the dialog on the folder given as the argument and prints what came back.
class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        OpenFileDialog dialog = new OpenFileDialog();
        dialog.Title = "Open";
        dialog.Filter = "Text files|*.txt|All files|*.*";
        dialog.DefaultPath = args[0];
        Console.WriteLine(dialog.OpenDialog());
        Console.WriteLine(dialog.Filename);
    }
}
