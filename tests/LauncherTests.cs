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
    private static readonly string Disc = Path.Combine(Root, "private", "disc2.iso");

    public LauncherTests() { Clean(); }
    public void Dispose() { Clean(); }

    private static LauncherForm Open(string disc = null)
    {
        var form = new LauncherForm(disc);
        form.Show();
        Call(form, "OnPaint", new PaintEventArgs(Graphics.FromImage(new Bitmap(960, 540)), new Rectangle(0, 0, 960, 540)));
        return form;
    }

    private static void Key(LauncherForm form, params Keys[] keys)
    {
        foreach (var key in keys)
        {
            Call(form, "OnKeyDown", new KeyEventArgs(key));
            Call(form, "OnKeyUp", new KeyEventArgs(key));
        }
    }

    private static void Click(LauncherForm form, MouseButtons button, PointF at)
    {
        Call(form, "OnMouseClick", new MouseEventArgs(button, 1, (int)at.X, (int)at.Y, 0));
    }

    private static string Made(bool xbox)
    {
        var image = new byte[0x20000];
        if (xbox) System.Text.Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA").CopyTo(image, 0x10000);
        Directory.CreateDirectory(Path.GetDirectoryName(Disc));
        File.WriteAllBytes(Disc, image);
        return Disc;
    }

    private static Dictionary<string, object> Saved() { return Game.LoadSettings(); }

    private static void Built()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Game.Runner));
        File.WriteAllText(Game.Runner, "image=" + Made(true) + "\n");
    }

    // J1: the opening page follows the runner file; the rows show the saved values.
    [Fact]
    public void OpensOnBuildOrStartWithSavedValues()
    {
        Assert.Equal(4, Get<int>(Open(), "menu"));
        Built();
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
        Key(form, Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Left);
        Assert.Equal(0, Get<int>(form, "menu"));
        Key(form, Keys.Down);
        Assert.True(Get<bool>(form, "inPage"));
        Key(form, Keys.Right, Keys.Down);
        Assert.Equal(1, Get<int>(form, "row"));
        Assert.Equal(4, Get<Row>(form, "msaa").Index);
        Key(form, Keys.Up);
        Assert.Equal(5, Get<Row>(form, "msaa").Index);
        Key(form, Keys.Escape);
        Assert.False(Get<bool>(form, "inPage"));
        var tabs = Get<RectangleF[]>(form, "tabs");
        Call(form, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, (int)tabs[1].X + 5, (int)tabs[1].Y + 5, 0));
        Assert.Equal(1, Get<int>(form, "menu"));
        Click(form, MouseButtons.Left, new PointF(200, 420));
        Click(form, MouseButtons.Left, new PointF(200, 420));
        Assert.Equal(1, Get<Row>(form, "surround").Index);
        Click(form, MouseButtons.Right, PointF.Empty);
        Assert.False(Get<bool>(form, "inPage"));
        var start = form.Location;
        Call(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 10, 0));
        Call(form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 130, 30, 0));
        Assert.Equal(new Point(start.X + 30, start.Y + 20), form.Location);
    }

    // J3: a change, Defaults, and the settings written on close; a shape the menu doesn't name is kept.
    [Fact]
    public void SettingsChangeResetAndSaveOnClose()
    {
        var form = Open();
        Key(form, Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Down, Keys.Right, Keys.Right, Keys.Down);
        Assert.Equal(0, Get<Row>(form, "smaa").Index);
        Key(form, Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Enter);
        Assert.Equal(1, Get<Row>(form, "smaa").Index);
        Key(form, Keys.Left, Keys.Left, Keys.Left, Keys.Down);
        Assert.Equal(0, Get<Row>(form, "screen").Index);
        form.Close();
        Assert.Equal("4:3", Saved()["screen"]);
        Game.SaveSettings(new Dictionary<string, object> { { "screen", "12:5" } });
        Open().Close();
        Assert.Equal("12:5", Saved()["screen"]);
        form = Open();
        Key(form, Keys.Left, Keys.Left, Keys.Left, Keys.Left, Keys.Down, Keys.Right, Keys.Right, Keys.Right, Keys.Up);
        form.Close();
        Assert.Equal("32:9", Saved()["screen"]);
        Clean();
        File.WriteAllText(Path.Combine(Root, "private"), "");
        form = Open();
        form.Close();
        Assert.True(form.IsDisposed);
    }

    // J4 and J5: an image from the argument, a drop, or none; a build that succeeds and one that fails.
    [Fact]
    public void ChoosingAnImageBuildsTheGame()
    {
        var form = Open();
        Key(form, Keys.Down, Keys.Right, Keys.Enter);
        Assert.Equal("Choose your Disc 2 ISO first", Get<string>(form, "notice"));
        Call(form, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { Made(true) }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None));
        Assert.Equal("Disc: disc2.iso", Get<Row>(form, "chooseGame").Info);
        Until(() => Get<Process>(form, "build") == null);
        Assert.Equal(5, Get<int>(form, "menu"));
        Assert.True(Get<bool>(form, "built"));
        Assert.True(File.Exists(Game.Runner));
        Assert.Contains("Built build", File.ReadAllText(Game.Private("build.log")));
        form.Close();

        Clean();
        var texts = Answering(() =>
        {
            form = Open(Made(false));
            Until(() => Get<Process>(form, "build") == null);
        }, Reply(DialogResult.OK));
        Assert.Contains("Not an Xbox disc image", Assert.Single(texts));
        Assert.Equal(4, Get<int>(form, "menu"));
        Assert.False(File.Exists(Game.Runner));
        form.Close();
    }

    // J6: closing during a build asks; No keeps both, Yes ends the build's whole tree and saves.
    [Fact]
    public void ClosingDuringABuildStopsItOnYes()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Disc));
        Process.Start("mkfifo", Disc).WaitForExit();   // the build waits on it until it is stopped
        var form = Open(Disc);
        var build = Get<Process>(form, "build");
        Until(() => Processes("build_game.py").Length == 2);
        var tree = Processes("build_game.py");
        Assert.Single(Answering(form.Close, Reply(DialogResult.No)));
        Assert.False(form.IsDisposed);
        Assert.False(build.HasExited);
        Assert.Single(Answering(form.Close, Reply(DialogResult.Yes)));
        Assert.True(form.IsDisposed);
        Until(() => tree.All(id => !Directory.Exists("/proc/" + id)));
        Assert.Equal(Disc, Saved()["game_source"]);
    }

    // J7: START GAME before a build, then a game that runs and one that fails, as Launcher.exe joins them.
    [Fact]
    public void StartGameSavesAndPlays()
    {
        var form = Open();
        Key(form, Keys.Right, Keys.Enter);
        Assert.Equal("Build the game first", Get<string>(form, "notice"));
        Assert.Equal(4, Get<int>(form, "menu"));
        form.Close();

        Built();
        var main = typeof(LauncherForm).Assembly.GetType("Program");
        Action play = () => Call(main, "Main", new object[] { new string[0] });
        Action<Form> answer = f => { if (f is LauncherForm) Key((LauncherForm)f, Keys.Enter); else f.DialogResult = DialogResult.OK; };
        Assert.Empty(Answering(play, answer));
        Assert.True(Saved().ContainsKey("height"));
        var log = Directory.GetFiles(Game.Private("play-logs")).Single();
        Assert.Contains("Starting the game built from disc2.iso", File.ReadAllText(log));

        File.Delete(Disc);
        System.Threading.Thread.Sleep(1000);
        var texts = Answering(play, answer);
        log = Directory.GetFiles(Game.Private("play-logs")).Max();
        var text = Assert.Single(texts);
        Assert.StartsWith("The game stopped with exit code 1.", text);
        Assert.Contains("disc image the game was built from is gone", text);
        Assert.EndsWith("Full log: " + Game.RedactPrivate(log), text);
    }
}
