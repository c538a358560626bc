/*
 * Drives the launcher form and the Game helpers end to end, calling the form's protected handlers
 * and reading its private fields through Help instead of through real input. Each test calls
 * Help.Clean before and after it runs, so the private folder, build, releases and VERSION in the
 * shared program folder don't carry over from one test to the next. Tests also run one at a time,
 * so no two of them use that folder at once. Open paints once before any input, Key sends each key
 * down and then up, and Made writes a disc image to the one fixed path that several tests
 * overwrite. Builds, plays and updates run as real processes, which the tests wait on with Until
 * and find by command line through Processes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Help;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LauncherTests : IDisposable
{
    /// <summary>
    /// Every image the tests make or name lives here, inside the private folder that Clean deletes.
    /// </summary>
    private static readonly string Disc = Path.Combine(Root, "private", "disc2.iso");

    public LauncherTests() { Clean(); }
    public void Dispose() { Clean(); }

    /// <summary>
    /// Runs one paint pass onto an offscreen 960 by 540 bitmap before any input, ahead of tests
    /// that read drawn areas such as the tabs and badge rectangles.
    /// </summary>
    private static LauncherForm Open(string disc = null)
    {
        var form = new LauncherForm(disc);
        form.Show();
        Call(form, "OnPaint", new PaintEventArgs(Graphics.FromImage(new Bitmap(960, 540)), new Rectangle(0, 0, 960, 540)));
        return form;
    }

    /// <summary>
    /// Each key goes down and then up, in the order given, so a list such as Left, Left, Down acts
    /// as three separate presses.
    /// </summary>
    private static void Key(LauncherForm form, params Keys[] keys)
    {
        foreach (var key in keys)
        {
            Call(form, "OnKeyDown", new KeyEventArgs(key));
            Call(form, "OnKeyUp", new KeyEventArgs(key));
        }
    }

    /// <summary>
    /// Sends one click with a click count of 1 and no wheel delta at the truncated integer
    /// position.
    /// </summary>
    private static void Click(LauncherForm form, MouseButtons button, PointF at)
    {
        Call(form, "OnMouseClick", new MouseEventArgs(button, 1, (int)at.X, (int)at.Y, 0));
    }

    /// <summary>
    /// Writes 0x20000 (131072) zero bytes; only when xbox is true does the marker text go in at
    /// offset 0x10000 (65536). The same Disc path is returned either way, so a later call replaces
    /// the earlier image.
    /// </summary>
    private static string Made(bool xbox)
    {
        var image = new byte[0x20000];
        if (xbox) System.Text.Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA").CopyTo(image, 0x10000);
        Directory.CreateDirectory(Path.GetDirectoryName(Disc));
        File.WriteAllBytes(Disc, image);
        return Disc;
    }

    /// <summary>
    /// Reads launcher.json back through the same loader the form uses, so the assertions see what
    /// the form saved.
    /// </summary>
    private static Dictionary<string, object> Saved() { return Game.LoadSettings(); }

    /// <summary>
    /// Fakes a finished build: the runner file gets one image= line that points at a freshly made
    /// image with the marker.
    /// </summary>
    private static void Built()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Game.Runner));
        File.WriteAllText(Game.Runner, "image=" + Made(true) + "\n");
    }

    // J1: the opening page follows the runner file; the rows show the saved values.
    [Fact]
    public void OpensOnBuildOrStartWithSavedValues()
    {
        // With no runner file the form opens on page 4, where the game is chosen and built. Once
        // the runner exists, it opens on page 5.
        Assert.Equal(4, Get<int>(Open(), "menu"));
        Built();
        // The saved values map to row indexes: height 1080 gives resolution index 2, msaa 4 gives
        // index 2 and vulkan true gives renderer index 1. The screen shape comes back unchanged
        // from Settings().
        Game.SaveSettings(new Dictionary<string, object> { { "height", 1080 }, { "msaa", 4 }, { "vulkan", true }, { "screen", "16:10" } });
        var form = Open();
        Assert.Equal(5, Get<int>(form, "menu"));
        Assert.Equal(2, Get<Row>(form, "resolution").Index);
        Assert.Equal(2, Get<Row>(form, "msaa").Index);
        Assert.Equal(1, Get<Row>(form, "renderer").Index);
        Assert.Equal("16:10", form.Settings()["screen"]);
    }

    // J2: keys move between pages and columns, enter, change and go back; the mouse hovers and clicks.
    [Fact]
    public void KeysAndMouseMoveThroughTheMenu()
    {
        var form = Open();
        // Five Lefts from page 4 reach page 0, which shows that Left stops at the first page. Down
        // then enters that page.
        Key(form, Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Left);
        Assert.Equal(0, Get<int>(form, "menu"));
        Key(form, Keys.Down);
        Assert.True(Get<bool>(form, "inPage"));
        // Right and then Down leave the cursor on row 1 with msaa at index 4, and Up afterwards
        // moves msaa to index 5.
        Key(form, Keys.Right, Keys.Down);
        Assert.Equal(1, Get<int>(form, "row"));
        Assert.Equal(4, Get<Row>(form, "msaa").Index);
        Key(form, Keys.Up);
        Assert.Equal(5, Get<Row>(form, "msaa").Index);
        Key(form, Keys.Escape);
        Assert.False(Get<bool>(form, "inPage"));
        var tabs = Get<RectangleF[]>(form, "tabs");
        // Hovering 5 pixels inside the second tab's rectangle selects page 1 without any click.
        Call(form, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, (int)tabs[1].X + 5, (int)tabs[1].Y + 5, 0));
        Assert.Equal(1, Get<int>(form, "menu"));
        // Two left clicks at the same point are expected to leave surround at index 1. A right
        // click anywhere then leaves the page.
        Click(form, MouseButtons.Left, new PointF(200, 420));
        Click(form, MouseButtons.Left, new PointF(200, 420));
        Assert.Equal(1, Get<Row>(form, "surround").Index);
        Click(form, MouseButtons.Right, PointF.Empty);
        Assert.False(Get<bool>(form, "inPage"));
        var start = form.Location;
        // Pressing at (100, 10) and moving with the left button held to (130, 30) drags the window
        // by (30, 20).
        Call(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 10, 0));
        Call(form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 130, 30, 0));
        Assert.Equal(new Point(start.X + 30, start.Y + 20), form.Location);
    }

    // J3: a change, Defaults, and the settings written on close; a shape the menu doesn't name is kept.
    [Fact]
    public void SettingsChangeResetAndSaveOnClose()
    {
        var form = Open();
        // This path reaches the smaa row at index 0. Four Rights and Enter set it to 1, and three
        // Lefts and Down set screen to index 0, which is saved on close as 4:3.
        Key(form, Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Down, Keys.Right, Keys.Right, Keys.Down);
        Assert.Equal(0, Get<Row>(form, "smaa").Index);
        Key(form, Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Enter);
        Assert.Equal(1, Get<Row>(form, "smaa").Index);
        Key(form, Keys.Left, Keys.Left, Keys.Left, Keys.Down);
        Assert.Equal(0, Get<Row>(form, "screen").Index);
        form.Close();
        Assert.Equal("4:3", Saved()["screen"]);
        // 12:5 has no row in the menu. Opening and closing without a change must write it back as
        // it was, not replace it with a shape the menu knows.
        Game.SaveSettings(new Dictionary<string, object> { { "screen", "12:5" } });
        Open().Close();
        Assert.Equal("12:5", Saved()["screen"]);
        form = Open();
        // Starting from the unnamed 12:5, these keys end with Up on the screen row, which saves
        // 32:9.
        Key(form, Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Down, Keys.Right, Keys.Right, Keys.Right, Keys.Up);
        form.Close();
        Assert.Equal("32:9", Saved()["screen"]);
        // A plain file named private stands where the settings folder would go, so saving on close
        // can't create the folder. The form must still close and be disposed.
        Clean();
        File.WriteAllText(Path.Combine(Root, "private"), "");
        form = Open();
        form.Close();
        Assert.True(form.IsDisposed);
    }

    // J4 and J5: an image from the argument, a drop, or none; a build that succeeds and one that fails;
    // the build keeps a profile's shape that the menu doesn't name.
    [Fact]
    public void ChoosingAnImageBuildsTheGame()
    {
        Game.SaveSettings(new Dictionary<string, object> { { "screen", "12:5" } });
        var form = Open();
        // Down, Right and Enter on page 4 try to build with no image chosen, and that only sets
        // the notice.
        Key(form, Keys.Down, Keys.Right, Keys.Enter);
        Assert.Equal("Choose your Disc 2 ISO first", Get<string>(form, "notice"));
        // Dropping a file list that holds one marked image chooses it and starts the build. The
        // row's info shows only the file name, and the test waits until the build process field is
        // cleared.
        Call(form, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { Made(true) }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None));
        Assert.Equal("Disc: disc2.iso", Get<Row>(form, "chooseGame").Info);
        Until(() => Get<Process>(form, "build") == null);
        Assert.Equal(5, Get<int>(form, "menu"));
        Assert.True(Get<bool>(form, "built"));
        Assert.True(File.Exists(Game.Runner));
        Assert.Contains("Built build", File.ReadAllText(Game.Private("build.log")));
        // The build keeps the profile's unnamed 12:5 shape in the saved settings.
        Assert.Equal("12:5", Saved()["screen"]);
        form.Close();

        Clean();
        var texts = Answering(() =>
        {
            // An image without the marker, passed to the constructor, starts a build that fails.
            // Its one message box is OK'd, the form stays on page 4 and no runner is written.
            form = Open(Made(false));
            Until(() => Get<Process>(form, "build") == null);
        }, Reply(DialogResult.OK));
        Assert.Contains("Not an Xbox disc image", Assert.Single(texts));
        Assert.Equal(4, Get<int>(form, "menu"));
        Assert.False(File.Exists(Game.Runner));
        form.Close();
    }

    // J6: closing during a build asks; No keeps both, Yes ends the build's whole tree and saves;
    // Yes after the build ended under the question closes without an error.
    [Fact]
    public void ClosingDuringABuildStopsItOnYes()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Disc));
        // A named pipe at the image path has no writer, so the build's read of it blocks until
        // something opens it for writing or the process is stopped.
        Process.Start("mkfifo", Disc).WaitForExit();   // the build waits on it until it is stopped
        var form = Open(Disc);
        var build = Get<Process>(form, "build");
        // Two or more processes with build_game.py in their command line are waited for, so the
        // ids taken next include the build's child as well as the build.
        Until(() => Processes("build_game.py").Length >= 2);
        var tree = Processes("build_game.py");
        // Each close during a build shows exactly one question. No leaves the form open and the
        // build running, and Yes disposes the form and stops every id in the tree.
        Assert.Single(Answering(form.Close, Reply(DialogResult.No)));
        Assert.False(form.IsDisposed);
        Assert.False(build.HasExited);
        Assert.Single(Answering(form.Close, Reply(DialogResult.Yes)));
        Assert.True(form.IsDisposed);
        Until(() => tree.All(id => !Directory.Exists("/proc/" + id)));
        // Closing with Yes still saves the chosen image as game_source.
        Assert.Equal(Disc, Saved()["game_source"]);

        form = Open(Disc);
        Form question = null;
        Exception thrown = null;
        System.Threading.ThreadExceptionEventHandler caught = (s, e) => thrown = e.Exception;
        Application.ThreadException += caught;
        // The first form shown is the question. While it is open, an empty write to the pipe lets
        // the blocked build read an end and fail. The failure message that follows is OK'd, and
        // only then is the question answered Yes.
        var texts = Answering(form.Close, f =>
        {
            if (question == null) { question = f; File.WriteAllText(Disc, ""); }   // the build fails on it
            else { f.DialogResult = DialogResult.OK; question.DialogResult = DialogResult.Yes; }
        });
        Application.ThreadException -= caught;
        // texts[0] is the question and texts[1] the failure. Answering Yes after the build has
        // already ended must raise no thread exception.
        Assert.StartsWith("The build failed", texts[1]);
        Assert.Null(thrown);
    }

    // J1's argument and J7: Launcher.exe builds the image it is given, then START GAME saves and plays;
    // START GAME before a build, and a game that fails.
    [Fact]
    public void StartGameSavesAndPlays()
    {
        var form = Open();
        // Right and Enter from page 4 select START GAME before any build, which only sets the
        // notice.
        Key(form, Keys.Right, Keys.Enter);
        Assert.Equal("Build the game first", Get<string>(form, "notice"));
        Assert.Equal(4, Get<int>(form, "menu"));
        form.Close();

        // Main is invoked by reflection with the image as its argument, like starting Launcher.exe
        // with a file. In the answer, every non-launcher form is OK'd, and the launcher waits for
        // its build and then presses Enter on the built game's page.
        var main = typeof(LauncherForm).Assembly.GetType("Program");
        Action<Form> answer = f =>
        {
            var launcher = f as LauncherForm;
            if (launcher == null) { f.DialogResult = DialogResult.OK; return; }
            Until(() => Get<Process>(launcher, "build") == null);
            Key(launcher, Keys.Enter);
        };
        // An empty list means no message box appeared. The single play log names the image the
        // game was built from, and height is among the saved settings.
        Assert.Empty(Answering(() => Call(main, "Main", new object[] { new[] { Made(true) } }), answer));
        Assert.True(File.Exists(Game.Runner));
        Assert.True(Saved().ContainsKey("height"));
        var log = Directory.GetFiles(Game.Private("play-logs")).Single();
        Assert.Contains("Starting the game built from disc2.iso", File.ReadAllText(log));

        // Deleting the image makes the next play fail with exit code 1, and the message ends with
        // the log path with the home folder and user name hidden.
        File.Delete(Disc);
        System.Threading.Thread.Sleep(1000);   // the next log is named by the second
        var text = Assert.Single(Answering(() => Call(main, "Main", new object[] { new string[0] }), answer));
        // Of the logs, the greatest name is taken as the newest.
        log = Directory.GetFiles(Game.Private("play-logs")).Max();
        Assert.StartsWith("The game stopped with exit code 1.", text);
        Assert.Contains("disc image the game was built from is gone", text);
        Assert.EndsWith("Full log: " + Game.RedactPrivate(log), text);
    }

    // J8: with VERSION, a quiet check at start, a check, an install that restarts, and errors as the notice.
    [Fact]
    public void UpdateChecksAndInstallsARelease()
    {
        var form = Open();
        // Without a VERSION file, a manual update check only reports a source checkout.
        Call(form, "Update", false);
        Assert.Equal("Updates are for the release ZIP; this is a source checkout", Get<string>(form, "notice"));
        form.Close();
        File.WriteAllText(Path.Combine(Root, "VERSION"), "0.9.1\n");
        // Updater reads VERSION once, so the release install runs in a domain of its own.
        var domain = AppDomain.CreateDomain("release", null, AppDomain.CurrentDomain.SetupInformation);
        try { domain.DoCallBack(UpdateRelease); }
        finally { AppDomain.Unload(domain); Kill("Launcher.exe"); }
    }

    private static void UpdateRelease()
    {
        // 0.10.0 is newer than the installed 0.9.1 by number even though it sorts lower as text,
        // so it is the one expected as pending. 0.9.0 is older and is ignored.
        Directory.CreateDirectory(Path.Combine(Root, "releases", "0.9.0"));
        Directory.CreateDirectory(Path.Combine(Root, "releases", "0.10.0"));
        File.WriteAllText(Path.Combine(Root, "releases", "0.10.0", "NEWS.txt"), "new");
        var form = Open();
        // The quiet check at start sets pending but leaves the notice empty.
        Until(() => Get<string>(form, "pending") == "0.10.0");
        Assert.Null(Get<string>(form, "notice"));
        // With releases renamed away, the check reports the server unreachable. The folder is then
        // moved back for the install.
        Directory.Move(Path.Combine(Root, "releases"), Path.Combine(Root, "build"));
        Call(form, "Update", false);
        Until(() => !Get<bool>(form, "updating"));
        Assert.Equal("Can't reach the release server", Get<string>(form, "notice"));
        Directory.Move(Path.Combine(Root, "build"), Path.Combine(Root, "releases"));
        var texts = Answering(() =>
        {
            Call(form, "Update", false);
            Until(() => form.IsDisposed);
        }, Reply(DialogResult.OK));
        // The install shows one message, rewrites VERSION, copies the release's NEWS.txt into the
        // program folder, closes this form and starts a new Launcher.exe.
        Assert.StartsWith("Updated to 0.10.0.", Assert.Single(texts));
        Assert.Equal("0.10.0", File.ReadAllText(Path.Combine(Root, "VERSION")).Trim());
        Assert.True(File.Exists(Path.Combine(Root, "NEWS.txt")));
        Until(() => Processes("Launcher.exe").Length > 0);
        File.Delete(Path.Combine(Root, "NEWS.txt"));
        // A fresh form runs its own start check first. The manual check after it finds 0.10.0
        // installed and reports the latest version.
        form = Open();
        Until(() => !Get<bool>(form, "updating"));
        Call(form, "Update", false);
        Until(() => !Get<bool>(form, "updating"));
        Assert.Equal("You have the latest version", Get<string>(form, "notice"));
    }

    [System.Runtime.InteropServices.DllImport("libX11")]
    private static extern int XChangeProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr type, int format, int mode, ref IntPtr data, int count);

    // J9: a controller's A enters, the D-pad moves and repeats after 400 ms, the stick moves, B goes back.
    [Fact]
    public void ControllerDrivesTheMenu()
    {
        // XINPUT_STATE points the pad reader at a text file the test writes. Stopping padTimer
        // leaves PadTick to run only when the test calls it.
        var state = Path.Combine(Root, "private", "pad.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(state));
        Environment.SetEnvironmentVariable("XINPUT_STATE", state);
        var form = Open();
        Get<Timer>(form, "padTimer").Stop();
        // Xvfb has no window manager to mark the window active, so the test does, as one would.
        var x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
        // Reads the Mono X11 backend's private static handles that are needed to set the root
        // window's active-window property.
        Func<string, IntPtr> x = name => (IntPtr)x11.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        var window = form.Handle;
        XChangeProperty(x("DisplayHandle"), x("RootWindow"), x("_NET_ACTIVE_WINDOW"), (IntPtr)33, 32, 0, ref window, 1);
        Assert.Equal(form, Form.ActiveForm);
        // Each tick writes the state file, with an empty first line and then the state line, and
        // calls PadTick once.
        Action<string> tick = line => { File.WriteAllText(state, "\n" + line); Call(form, "PadTick"); };
        // Two ticks with the same state enter the page on row 0. Any form that opens meanwhile is
        // cancelled.
        Answering(() =>
        {
            tick("0x1000 0 0");
            tick("0x1000 0 0");
        }, Reply(DialogResult.Cancel));
        Assert.True(Get<bool>(form, "inPage"));
        Assert.Equal(0, Get<int>(form, "row"));
        // Holding the same D-pad state for two ticks moves one row, because the second tick comes
        // before the 400 ms repeat.
        tick("0x8 0 0");
        tick("0x8 0 0");
        Assert.Equal(1, Get<int>(form, "row"));
        // After 450 ms the still-held state repeats, moving to row 2.
        System.Threading.Thread.Sleep(450);
        tick("0x8 0 0");
        Assert.Equal(2, Get<int>(form, "row"));
        tick("0x2000 0 0");
        Assert.False(Get<bool>(form, "inPage"));
        // A stick value of -20000 moves from page 4 to page 3.
        tick("0 -20000 0");
        Assert.Equal(3, Get<int>(form, "menu"));
        // With the variable cleared, the pad state isn't read, so the next tick leaves page 3
        // unchanged.
        Environment.SetEnvironmentVariable("XINPUT_STATE", null);
        tick("0x4 0 0");
        Assert.Equal(3, Get<int>(form, "menu"));
        form.Close();
    }

    // J10 and J11: the badge opens its address or says where to go; EXIT closes and starts nothing.
    [Fact]
    public void BadgeAndExit()
    {
        var form = Open();
        var badge = Get<RectangleF>(form, "discord");
        // Clicking the middle of the badge with no browser available puts the address in the
        // notice instead.
        Click(form, MouseButtons.Left, new PointF(badge.X + badge.Width / 2, badge.Y + badge.Height / 2));
        Assert.Equal("No browser opened; visit https://discord.gg/EXAMPLE", Get<string>(form, "notice"));
        // Three Rights and Enter from page 4 select EXIT. The form closes with its Tag set to exit
        // and starts no game, so no play-logs folder appears.
        Key(form, Keys.Right, Keys.Right, Keys.Right, Keys.Enter);
        Assert.Equal("exit", form.Tag);
        Assert.True(form.IsDisposed);
        Assert.False(Directory.Exists(Game.Private("play-logs")));
    }

    // J12: Play.exe plays a built game, and starts Launcher.exe when there is none.
    [Fact]
    public void PlayStartsTheGameOrTheLauncher()
    {
        Built();
        Game.SaveSettings(new Dictionary<string, object> { { "height", 720 } });
        // With a runner and height 720 saved, Play.exe must exit with code 0 within 30 seconds.
        // Its single log records that height.
        var play = Process.Start(new ProcessStartInfo(Path.Combine(Root, "Play.exe")) { UseShellExecute = false });
        Assert.True(play.WaitForExit(30000));
        Assert.Equal(0, play.ExitCode);
        Assert.Contains("height = 720", File.ReadAllText(Directory.GetFiles(Game.Private("play-logs")).Single()));
        Clean();
        try
        {
            // After Clean there is no runner, so Play.exe starts Launcher.exe instead. The finally
            // block kills it.
            Process.Start(new ProcessStartInfo(Path.Combine(Root, "Play.exe")) { UseShellExecute = false }).WaitForExit();
            Until(() => Processes("Launcher.exe").Length > 0);
        }
        finally { Kill("Launcher.exe"); }
    }

    // The rules the jobs rest on: hiding the user's folders, the settings' fallbacks, disc images.
    [Fact]
    public void RedactsTheHomeFolderAndUserName()
    {
        // Both slash styles and any letter case of the home path become ~. The user name is
        // replaced only as a whole path segment, so anna.txt and a bare ann stay.
        var pattern = (System.Text.RegularExpressions.Regex)Call(typeof(Game), "PrivatePattern", @"C:\Users\ann", "ann");
        Assert.Equal(@"~\log.txt and ~/log.txt", pattern.Replace(@"C:\Users\ann\log.txt and c:/users/ann/log.txt", "~"));
        Assert.Equal("/home/~/x and /data/anna.txt and ann", pattern.Replace("/home/ann/x and /data/anna.txt and ann", "~"));
        // A home of just C: is left as it is, while the user name segment after it is still
        // replaced. With both values empty there is no pattern at all.
        Assert.Equal(@"C:\~\x", ((System.Text.RegularExpressions.Regex)Call(typeof(Game), "PrivatePattern", "C:", "bob")).Replace(@"C:\bob\x", "~"));
        Assert.Null(Call(typeof(Game), "PrivatePattern", "", ""));
    }

    [Fact]
    public void SettingsFallBackWhenMissingOrWrong()
    {
        // Int accepts the decimal 2.0 as 2, but the string x and a missing key fall back to 9. Str
        // refuses the int 3 and falls back to d.
        var s = new Dictionary<string, object> { { "n", 2.0m }, { "bad", "x" }, { "flag", "yes" }, { "name", 3 }, { "widescreen", false } };
        Assert.Equal(2, Game.Int(s, "n", 9));
        Assert.Equal(9, Game.Int(s, "bad", 9));
        Assert.Equal(9, Game.Int(s, "none", 9));
        Assert.True(Game.Bool(s, "flag", true));
        Assert.Equal("d", Game.Str(s, "name", "d"));
        // With no screen key, widescreen false gives 4:3 and an empty set gives 16:9. A screen key
        // is returned as it is.
        Assert.Equal("4:3", Game.ScreenShape(s));
        Assert.Equal("16:9", Game.ScreenShape(new Dictionary<string, object>()));
        s["screen"] = "21:9";
        Assert.Equal("21:9", Game.ScreenShape(s));
        // Both a missing launcher.json and one that doesn't parse load as an empty set.
        Assert.Empty(Game.LoadSettings());
        Directory.CreateDirectory(Game.Private(""));
        File.WriteAllText(Game.Private("launcher.json"), "{ broken");
        Assert.Empty(Game.LoadSettings());
    }

    [Fact]
    public void IsIsoTakesExistingIsoAndXisoFiles()
    {
        Made(true);
        File.Copy(Disc, Game.Private("DISC.XISO"));
        File.Copy(Disc, Game.Private("disc.bin"));
        // The extension is matched without regard to case: .iso and .XISO pass, while .bin, a
        // missing file and null fail.
        Assert.True(Game.IsIso(Disc));
        Assert.True(Game.IsIso(Game.Private("DISC.XISO")));
        Assert.False(Game.IsIso(Game.Private("disc.bin")));
        Assert.False(Game.IsIso(Game.Private("gone.iso")));
        Assert.False(Game.IsIso(null));
    }
}
