using System;
using System.Windows.Forms;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        try
        {
            // The game runs directly only when the file at Game.Runner exists; otherwise
            // Launcher.exe under Game.Root is started.
            if (System.IO.File.Exists(Game.Runner))
            {
                string failure = Game.Play();
                // A null result means the play succeeded, so only a failure text is shown.
                if (failure != null) MessageBox.Show(failure, Game.Title);
            }
            else
            {
                System.Diagnostics.Process.Start(System.IO.Path.Combine(Game.Root, "Launcher.exe"));
            }
        }
        catch (Exception error)
        {
            // Any exception from either branch ends here as a message box.
            MessageBox.Show(error.Message, Game.Title);
        }
    }
}
