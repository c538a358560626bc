/*
 * Runs the launcher form, passing the first argument when Game.IsIso accepts it. If the form asks
 * to play, it saves the form's settings and starts the game, showing any error in a message box.
 */
using System;
using System.Windows.Forms;
using System.Web.Script.Serialization;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        try
        {
            var lf = new LauncherForm(args.Length > 0 && Game.IsIso(args[0]) ? args[0] : null);
            Application.Run(lf);
            // Any Tag other than "play", null included, exits without saving settings or starting
            // the game.
            if (lf.Tag as string != "play") return;
            Game.SaveSettings(lf.Settings());
            string err = Game.Play();
            if (err != null) MessageBox.Show(err, Game.Title);
        }
        catch (Exception ex) { MessageBox.Show(ex.Message, Game.Title); }
    }
}
