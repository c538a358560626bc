/*
 * Runs a borderless, fixed-size menu that edits a saved profile, builds the game from a chosen
 * disc image with a Python script, checks for and installs releases, and closes with the chosen
 * action in Tag. The constructor reads the profile into Row objects grouped on Page objects.
 * Keyboard keys, polled controller buttons and mouse clicks all go through Press, Accept and the
 * cursor helpers, which change menu, row and inPage and then repaint. OnPaint draws everything
 * from that state and records the tab and badge rectangles that the mouse handlers hit-test.
 * Settings() turns the rows back into the profile, which is saved before a build and on closing;
 * builds report back through a timer poll and update checks through BeginInvoke.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

internal class LauncherForm : Form
{
    // The Dead or Alive 2 Ultimate menu.
    private static readonly int[] Heights = { 480, 720, 1080, 1440, 2160 };

    // Main menu pages.
    private const int BuildPage = 4, PlayPage = 5, UpdatePage = 6;

    /// <summary>
    /// Parallel to the MSAA row's names, so index 0 (a count of 1) is "Off" and index 5 is "32x";
    /// Settings() saves the count, not the index.
    /// </summary>
    private static readonly int[] Samples = { 1, 2, 4, 8, 16, 32 };

    /// <summary>
    /// Index 3 (21:9) is special. A saved shape the menu doesn't name shows as this entry, and
    /// Settings() saves that shape for it, or else the game's own ultrawide shape.
    /// </summary>
    private static readonly string[] Screens = { "4:3", "16:9", "16:10", "21:9", "32:9" };

    /// <summary>
    /// Opened by OpenDiscord, and quoted in the notice when no browser can be started.
    /// </summary>
    private const string DiscordUrl = "https://discord.gg/EXAMPLE";

    // Discord's mark as one outline of Bezier points.
    private static readonly float[] DiscordOutline =
    {
        20.32f, 4.37f,
        18.8f, 3.66f,
        17.15f, 3.14f,
        15.43f, 2.85f,
        15.2f, 3.2f,
        14.97f, 3.7f,
        14.74f, 4.14f,
        12.9f, 3.86f,
        11.06f, 3.86f,
        9.25f, 4.14f,
        9.08f, 3.75f,
        8.84f, 3.27f,
        8.63f, 2.89f,
        6.9f, 3.18f,
        5.26f, 3.7f,
        3.67f, 4.4f,
        0.53f, 9.05f,
        -0.32f, 13.58f,
        0.1f, 18.06f,
        2.18f, 19.62f,
        4.17f, 20.53f,
        6.12f, 21.14f,
        6.6f, 20.5f,
        7.05f, 19.83f,
        7.43f, 19.12f,
        6.78f, 18.87f,
        6.15f, 18.57f,
        5.55f, 18.23f,
        5.68f, 18.1f,
        5.82f, 17.9f,
        5.95f, 17.7f,
        9.88f, 19.5f,
        14.13f, 19.5f,
        18.01f, 17.7f,
        18.13f, 17.9f,
        18.26f, 18.1f,
        18.45f, 18.23f,
        17.85f, 18.57f,
        17.22f, 18.87f,
        16.58f, 19.12f,
        16.94f, 19.82f,
        17.35f, 20.48f,
        17.8f, 21.12f,
        19.76f, 20.51f,
        21.75f, 19.6f,
        23.8f, 18.09f,
        24.3f, 12.9f, 22.96f,
        8.4f, 20.32f, 4.37f,
    };

    /// <summary>
    /// The client size and the background bitmap's size; every layout constant below assumes this
    /// 960 by 540 surface.
    /// </summary>
    private const int W = 960, H = 540;
    private const int TopH = 44;      // header strip; the window's drag handle
    private const int Side = 30;      // page content's left and right margin
    private const int FadeY = 334;    // top of the background's fade
    /// <summary>
    /// The bands below the fade from top to bottom: the info line at 380, column labels at 414,
    /// values from 434 to 464, and the page tabs from 494 to 520.
    /// </summary>
    private const int InfoY = 380, LabelY = 414, ValueY = 434, ValueH = 30;
    private const int TabY = 494, TabH = 26;

    /// <summary>
    /// Each setting's state is its Row.Index; Settings() reads these fields directly, so they
    /// outlive the Page arrays that display them.
    /// </summary>
    private readonly Row resolution, msaa, smaa, screen, renderer, vrr, surround, intro,
        unlock, cpuCostumes, freeCamera, dedication, chooseGame, updateRow, checkAtStart;
    private readonly Page[] pages;
    /// <summary>
    /// menu is the selected page's index; row is the selected column, which only matters while
    /// inPage is true.
    /// </summary>
    private int menu, row;
    private bool inPage;
    /// <summary>
    /// A status line that replaces the info text until the next key or click clears it; while a
    /// build runs it is kept, and BuildTick rewrites it.
    /// </summary>
    private string notice;
    private string gameSource;
    /// <summary>
    /// Profile values with no row on any page; they are read in the constructor and written back
    /// unchanged by Settings().
    /// </summary>
    private string lifeBarColour, lifeBarCustom, hitVoiceVolume, koReplay;
    private bool hitVoices;
    private bool built = File.Exists(Game.Runner);
    private readonly string savedShape;  // the profile's own value, when not one the menu names
    /// <summary>
    /// Filled by the build's output callback, which runs off the UI thread, so every read and write
    /// takes a lock on the list.
    /// </summary>
    private readonly List<string> buildLines = new List<string>();
    private readonly string buildLog = Game.Private("build.log");
    /// <summary>
    /// Null when no build is running; while it is set, choosing a disc, starting the game and
    /// starting another build are refused, and closing asks first.
    /// </summary>
    private Process build;
    private string pending;                          // a release to install
    /// <summary>
    /// updating blocks a second check or install; installing also blocks builds, menu actions and
    /// closing until FinishUpdate clears it.
    /// </summary>
    private bool updating, installing;
    private DateTime buildStart;

    // XInput's D-pad, A, Start, B and Back, as the keys they press.
    private static readonly int[] PadBits = { 0x1, 0x2, 0x4, 0x8, 0x1000, 0x0010, 0x2000, 0x0020 };
    /// <summary>
    /// Paired by index with PadBits, so both Start and A give Return and both B and Back give
    /// Escape.
    /// </summary>
    private static readonly Keys[] PadKeys = { Keys.Up, Keys.Down, Keys.Left, Keys.Right,
        Keys.Return, Keys.Return, Keys.Escape, Keys.Escape };

    /// <summary>
    /// Polls the running build every 500 ms; started by StartBuild and stopped once the process has
    /// exited or the window closes.
    /// </summary>
    private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };

    private readonly System.Windows.Forms.Timer padTimer = new System.Windows.Forms.Timer { Interval = 50 };
    /// <summary>
    /// When a held direction may repeat next; MaxValue means no fresh press has set it yet, so
    /// nothing repeats.
    /// </summary>
    private DateTime padRepeat = DateTime.MaxValue;
    /// <summary>
    /// Painted once by DrawBackground and copied whole at the start of every paint.
    /// </summary>
    private readonly Bitmap background = new Bitmap(W, H);
    private readonly Font itemFont = new Font("Arial", 15f, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Pixel);
    private readonly Font menuFont = new Font("Arial", 19f, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Pixel);
    private readonly Font tabFont = new Font("Arial", 14f, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Pixel);
    private readonly Font infoFont = new Font("Arial", 14f, FontStyle.Italic, GraphicsUnit.Pixel);
    private readonly Font smallFont = new Font("Arial", 12f, FontStyle.Bold, GraphicsUnit.Pixel);
    private readonly Font titleFont = new Font("Arial", 25f, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Pixel);
    private readonly Font logoFont = new Font("Arial Black", 30f, FontStyle.Italic, GraphicsUnit.Pixel);
    private readonly Font bigFont = new Font("Arial Black", 54f, FontStyle.Italic, GraphicsUnit.Pixel);
    private readonly Font ultimateFont = new Font("Arial", 21f, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Pixel);
    private readonly Font badgeFont = new Font("Verdana", 11f, FontStyle.Bold, GraphicsUnit.Pixel);
    /// <summary>
    /// GenericTypographic drops the padding MeasureString otherwise adds, and MeasureTrailingSpaces
    /// gives a lone space character a width; the badge measures its label one character at a time
    /// and needs both.
    /// </summary>
    private readonly StringFormat typographic = new StringFormat(StringFormat.GenericTypographic)
        { FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip };
    private readonly StringFormat far = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
    private readonly StringFormat near = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
    private readonly StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
    private const string DefaultGame = null;

    /// <summary>
    /// Loads the profile into rows, falling back to defaults for missing keys, then builds the
    /// pages and sets up the window; a non-null disc starts a build at once.
    /// </summary>
    public LauncherForm(string disc)
    {
        var saved = Game.LoadSettings();

        // The primary display's height is both the resolution row's default and its value when the
        // profile has no height; for a 1200-pixel display Nearest gives index 2, 1080p.
        int desktop = Screen.PrimaryScreen.Bounds.Height;
        resolution = new Row
        {
            Label = "Resolution", Info = "Sets the render resolution. 480p opens in a window",
            Names = Heights.Select(h => h + "p").ToArray(),
            Index = Nearest(Game.Int(saved, "height", desktop)), Default = Nearest(desktop),
        };
        // A saved count that Samples lacks, such as 3, gives -1 and falls back to 32x, the same as
        // a missing key.
        int samples = Array.IndexOf(Samples, Game.Int(saved, "msaa", 32));
        msaa = new Row { Label = "MSAA",
            Info = "Smooths polygon edges; a count the GPU lacks falls back to its highest",
            Names = new[] { "Off", "2x", "4x", "8x", "16x", "32x" },
            Index = samples < 0 ? Samples.Length - 1 : samples, Default = Samples.Length - 1 };
        smaa = Choice("SMAA", "Smooths edges with SMAA Ultra after MSAA", new[] { "Off", "On" },
            Game.Bool(saved, "smaa", true), 1);
        int shape = Array.IndexOf(Screens, Game.ScreenShape(saved));
        screen = new Row { Label = "Screen",
            Info = "Widescreen widens the game's own camera; its 16:9 menus keep their shape",
            Names = Screens, Index = shape >= 0 ? shape : 3, Default = 1 };
        // A profile shape outside Screens is kept here so that Settings() can write it back
        // unchanged when the row is still on 21:9.
        savedShape = shape >= 0 ? null : Game.ScreenShape(saved);
        renderer = Choice("Renderer", "Vulkan can run smoother on some GPUs, such as AMD handhelds",
            new[] { "D3D 11", "Vulkan" }, Game.Bool(saved, "vulkan", false), 0);
        vrr = Choice("VRR", "For G-SYNC and FreeSync displays with Direct3D 11; a fixed-refresh display tears",
            new[] { "Off", "On" }, Game.Bool(saved, "vrr", false), 0);
        surround = Choice("Output", "5.1 plays the game's own surround mix", new[] { "Stereo", "5.1" },
            Game.Bool(saved, "surround", false), 0);
        intro = Choice("Intro Movies", "Skip goes straight to the title screen at boot",
            new[] { "Play", "Skip" }, Game.Bool(saved, "skipIntro", false), 0);
        // Inverted: index 0 is "Everything", so a profile with unlockAll true opens on index 0,
        // and Settings() writes unlockAll as Index == 0.
        unlock = Choice("Unlocks", "Earn offers only what the profile has earned; Everything is never saved to it",
            new[] { "Everything", "Earn" }, !Game.Bool(saved, "unlockAll", true), 0);
        freeCamera = Choice("Free Camera", "In game, F1 or a right-stick click flies the camera",
            new[] { "Off", "On" }, Game.Bool(saved, "freeCamera", false), 0);
        cpuCostumes = Choice("CPU Costumes", "Random dresses CPU opponents in any unlocked costume; offline only",
            new[] { "Default", "Random" }, Game.Bool(saved, "randomCpuCostumes", false), 0);
        // Inverted like the unlock row: "Show" is index 0 and is saved as dedicationCard true.
        dedication = Choice("Dedication", "Shows a memorial card before the staff roll",
            new[] { "Show", "Hide" }, !Game.Bool(saved, "dedicationCard", true), 0);
        gameSource = Game.Str(saved, "game_source", DefaultGame);   // carried, not rolled
        lifeBarColour = Game.Str(saved, "lifeBarColour", "default");
        lifeBarCustom = Game.Str(saved, "lifeBarCustom", "FFFFFF");
        hitVoices = Game.Bool(saved, "hitVoices", true);
        hitVoiceVolume = Game.Str(saved, "hitVoiceVolume", "normal");
        koReplay = Game.Str(saved, "koReplay", "dynamic");
        // Rows without Names are drawn as a verb from Verb() instead of a value, and Up and Down
        // leave them alone.
        chooseGame = new Row { Label = "Disc 2 ISO", Info = SourceName(), Action = "game" };
        updateRow = new Row { Label = "Update", Info = UpdateStatus(), Action = "update" };
        checkAtStart = Choice("Check At Start", "Looks for a newer release when the launcher opens",
            new[] { "Off", "On" }, Game.Bool(saved, "checkUpdates", true), 1);
        var buildGame = new Row { Label = "Build",
            Info = "Lifts and compiles the game from your ISO; takes about 10 minutes", Action = "build" };

        // Pages with no rows act from the menu through their Action; the others are entered and
        // their columns edited.
        pages = new[]
        {
            new Page { Name = "VIDEO SETTINGS", Info = "Sets resolution, anti-aliasing, screen shape, renderer and VRR",
                Rows = PageRows(resolution, msaa, smaa, screen, renderer, vrr) },
            new Page { Name = "AUDIO SETTINGS", Info = "Chooses stereo or 5.1 surround",
                Rows = PageRows(surround) },
            new Page { Name = "MOVIES", Info = "Plays or skips the logo and opening movies at boot",
                Rows = PageRows(intro) },
            new Page { Name = "GAMEPLAY", Info = "Chooses the unlocks, CPU costumes, free camera and dedication card",
                Rows = PageRows(unlock, cpuCostumes, freeCamera, dedication) },
            new Page { Name = "BUILD GAME", Info = BuildStatus(),
                Rows = new[] { chooseGame, buildGame,
                    new Row { Label = "Exit", Info = "Returns to the menu", Action = "back" } } },
            new Page { Name = "START GAME", Info = "Saves these settings and starts the game",
                Rows = new Row[0], Action = "play" },
            new Page { Name = "UPDATE", Info = UpdateStatus(),
                Rows = PageRows(updateRow, checkAtStart) },
            new Page { Name = "EXIT", Info = "Closes the launcher", Rows = new Row[0], Action = "exit" },
        };
        menu = built ? PlayPage : BuildPage;     // fresh installs start at the build

        Text = Game.Title;
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        FormBorderStyle = FormBorderStyle.None;  // a chromeless window provides its own drag handle
        StartPosition = FormStartPosition.CenterScreen;
        KeyPreview = true;
        BackColor = Color.Black;                 // the background's art covers it
        ClientSize = new Size(W, H);
        DoubleBuffered = true;
        AllowDrop = true;                        // an ISO dropped on the window chooses the game
        DrawBackground();
        // A Windows Forms timer ticks on the UI thread, so BuildTick and PadTick may touch form
        // state and repaint directly.
        timer.Tick += (object sender, EventArgs e) => BuildTick();
        padTimer.Tick += (object sender, EventArgs e) => PadTick();
        // Reading the buttons first means any button already held at launch does not count as a
        // fresh press; if the controller library cannot be loaded, the pad timer never starts and
        // only the keyboard and mouse work.
        try { padHeld = Pad.Buttons(); padTimer.Start(); }
        catch (DllNotFoundException) { }
        // Runs last because UseDisc updates chooseGame's info and starts the build, both of which
        // need the rows and pages above.
        if (disc != null) UseDisc(disc);
    }

    // Rows the settings pages end with: reset the page, then leave it.
    private static Row[] PageRows(params Row[] rows)
    {
        // For the audio page's one row this gives three columns: Output, Defaults and Exit.
        return rows.Concat(new[] {
            new Row { Label = "Defaults", Info = "Restores the defaults on this page", Action = "default" },
            new Row { Label = "Exit", Info = "Returns to the menu", Action = "back" } }).ToArray();
    }
    private static Row Choice(string label, string info, string[] names, bool second, int fallback)
    {
        // second picks index 1 over 0; fallback is the index that the page's Defaults column
        // restores.
        return new Row { Label = label, Info = info, Names = names, Index = second ? 1 : 0, Default = fallback };
    }

    private string SourceName()
    {
        return Game.IsIso(gameSource)
            ? "Disc: " + Path.GetFileName(gameSource)
            : "Choose or drop your Dead or Alive Ultimate Disc 2 ISO";
    }

    private string BuildStatus()
    {
        return built ? "Built. Build again after an update"
            : "Not built yet: choose or drop your Disc 2 ISO";
    }

    private string UpdateStatus()
    {
        if (!Updater.Available)
            return "Updates are for the release ZIP; this is a source checkout";
        // pending holds the version found by the last successful check, so the same row reads
        // CHECK before it and INSTALL after it.
        return pending == null ? "Choose Check to look for a newer release"
            : "Version " + pending + " is available. Choose Install";
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // A quiet check at startup shows no notice and no error; only the update row and the
        // header change if a release is found.
        if (Updater.Available && checkAtStart.Index == 1) Update(true);
    }

    private void Update(bool quiet)
    {
        // A second request is dropped while one runs; a non-quiet request is also refused during a
        // build, and a quiet one is not.
        if (updating) return;
        if (build != null && !quiet) { notice = "Wait for the build to finish"; return; }
        if (!Updater.Available) { notice = UpdateStatus(); return; }
        // With a pending version the request installs it, otherwise it only checks; installing is
        // set here so that closing, building and menu actions wait.
        bool install = pending != null;
        if (!quiet) notice = install ? "Downloading " + pending : "Checking for updates";
        updating = true;
        installing = install;
        // Updater.Run blocks, so it runs on a background thread that cannot keep the process
        // alive; the result is marshalled back with BeginInvoke, which needs a created window
        // handle.
        new Thread(delegate()
        {
            string version = null;
            string error = null;
            try { version = Updater.Run(install ? "install" : "check"); }
            catch (Exception ex) { error = ex.Message; }
            if (IsHandleCreated)
                BeginInvoke((Action)(() => FinishUpdate(install, version, quiet ? null : error, quiet)));
        }) { IsBackground = true }.Start();
    }

    private void FinishUpdate(bool installed, string version, string error, bool quiet)
    {
        // Clearing installing first matters: the Close() below would otherwise be cancelled by
        // OnFormClosing.
        updating = installing = false;
        // A successful check stores the found version, or null when none is newer; a successful
        // install clears it; an error keeps the previous value.
        if (error == null) pending = installed ? null : version;
        updateRow.Info = pages[UpdatePage].Info = UpdateStatus();
        if (error == null && installed && version != null)
        {
            MessageBox.Show("Updated to " + version + ". The launcher restarts; choose Build again to apply it to the game.",
                Game.Title);
            // After a successful install a new launcher is started and this one closes, saving
            // settings through OnFormClosing.
            Process.Start(Path.Combine(Game.Root, "Launcher.exe"));
            Close();
            return;
        }
        if (error != null) notice = error;
        else if (!quiet) notice = pending != null ? UpdateStatus() : "You have the latest version";
        Invalidate();
    }

    public Dictionary<string, object> Settings()
    {
        // The reverse of the constructor's reads: each row's Index becomes the profile value, and
        // the carried strings and flags pass through unchanged.
        return new Dictionary<string, object> {
            { "height", Heights[resolution.Index] },
            { "msaa", Samples[msaa.Index] },
            { "smaa", smaa.Index == 1 },
            { "widescreen", screen.Index != 0 },
            // 21:9 is the profile's own shape or the game's ultrawide ratio; any other is literal.
            { "screen", screen.Index == 3 ? savedShape ?? Game.UltrawideShape() : Screens[screen.Index] },
            { "vulkan", renderer.Index == 1 },
            { "vrr", vrr.Index == 1 },
            { "skipIntro", intro.Index == 1 },
            { "surround", surround.Index == 1 },
            { "unlockAll", unlock.Index == 0 },
            { "freeCamera", freeCamera.Index == 1 },
            { "randomCpuCostumes", cpuCostumes.Index == 1 },
            { "dedicationCard", dedication.Index == 0 },
            { "checkUpdates", checkAtStart.Index == 1 },
            { "game_source", gameSource },
            { "lifeBarColour", lifeBarColour },
            { "lifeBarCustom", lifeBarCustom },
            { "hitVoices", hitVoices },
            { "hitVoiceVolume", hitVoiceVolume },
            { "koReplay", koReplay }
        };
    }

    // Helpers

    // Opaque unless an alpha is given.
    private static Color Rgb(int r, int g, int b, int a = 255)
    {
        return Color.FromArgb(a, r, g, b);
    }

    /// <summary>
    /// For example, the video page's 8 rows give columns 112 px wide. The Max keeps the empty
    /// action pages from dividing by zero.
    /// </summary>
    private int ColW { get { return (W - 2 * Side) / Math.Max(Rows.Length, 1); } }

    // The index of the nearest height at or below h.
    private static int Nearest(int h)
    {
        // For 1000 the heights at or below it are 480 and 720, giving index 1; a height below 480
        // counts none and the Max keeps index 0.
        return Math.Max(0, Heights.Count(x => x <= h) - 1);
    }

    private string Verb(string action)
    {
        if (action == "build") return "BUILD";
        if (action == "default") return "RESET";
        if (action == "back") return "BACK";
        // Any other action, including choosing the disc, reads CHOOSE.
        return action != "update" ? "CHOOSE" : pending != null ? "INSTALL" : "CHECK";
    }

    private void DrawBackground()
    {
        using (var g = Graphics.FromImage(background))
        {
            // A private PNG wins over a private JPG, and either wins over the image embedded in
            // the assembly.
            string path = new[] { "launcher-background.png", "launcher-background.jpg" }
                .Select(Game.Private).FirstOrDefault(File.Exists);
            // GetManifestResourceStream returns null for a missing resource, and a using block
            // accepts null, so a missing image falls through to the flat colour below.
            using (var stream = path != null ? File.OpenRead(path)
                : GetType().Assembly.GetManifestResourceStream("launcher-background.jpg"))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                if (stream != null)
                {
                    using (var art = Image.FromStream(stream))
                        g.DrawImage(art, 0, 0, W, H);
                }
                else g.Clear(Rgb(74, 60, 51));
                // Behind the title: an opaque strip.
                g.FillRectangle(new SolidBrush(Rgb(13, 10, 9)), 0, 0, W, TopH);
                // The brush's rectangle starts a pixel above the filled area and ends a pixel
                // below it so the tiled gradient's wrapped edge rows stay outside the fill.
                using (var fade = new LinearGradientBrush(new Rectangle(0, FadeY - 1, W, H - FadeY + 2),
                    Color.Black, Color.Black, 90f))
                {
                    // Transparent at the fade's top, 230 alpha about 54 px down (0.26 of the
                    // 208-pixel brush, near y 387), and fully opaque at the bottom edge.
                    fade.InterpolationColors = new ColorBlend
                    {
                        Colors = new[] { Rgb(13, 10, 9, 0), Rgb(13, 10, 9, 230), Rgb(13, 10, 9, 255) },
                        Positions = new[] { 0f, 0.26f, 1f }
                    };
                    g.FillRectangle(fade, 0, FadeY, W, H - FadeY);
                }
            }
        }
    }

    // A steel gradient for the title's chrome lettering.
    private static Brush Chrome(float y, float h)
    {
        const float w = 10f;
        // The gradient runs top to bottom, so the brush's 10-pixel width only sets the tile size;
        // with Chrome(60, 72) the darkest band sits near y 97, just over half way down.
        return new LinearGradientBrush(new RectangleF(0f, y, w, h), Color.White, Color.Gray, 90f)
        {
            InterpolationColors = new ColorBlend
            {
                Colors = new[] { Rgb(251, 251, 249), Rgb(212, 215, 216), Rgb(138, 143, 146),
                                 Rgb(201, 204, 204), Rgb(240, 240, 238) },
                Positions = new[] { 0f, 0.38f, 0.52f, 0.7f, 1f }
            }
        };
    }

    // A warm dark shadow under the text, offset by d.
    private static void Shadowed(Graphics g, string text, Font font, Brush brush, RectangleF rect,
        StringFormat format, int d)
    {
        // The shadow is drawn first and offset by d down and right, so the text covers all of it
        // but a d-pixel edge.
        g.DrawString(text, font, new SolidBrush(Rgb(30, 22, 18, 220)),
            new RectangleF(rect.X + d, rect.Y + d, rect.Width, rect.Height), format);
        g.DrawString(text, font, brush, rect, format);
    }

    private static void Arrow(Graphics g, float x, float y, int dx, int dy, Color color)
    {
        // A triangle whose tip is 7 px from (x, y) along (dx, dy) and whose base is 10 px wide
        // across it; (1, 0) points right and (0, -1) points up.
        g.FillPolygon(new SolidBrush(color), new[] {
            new PointF(x + 7 * dx, y + 7 * dy),
            new PointF(x - 5 * dy, y - 5 * dx),
            new PointF(x + 5 * dy, y + 5 * dx) });
    }

    private static GraphicsPath Pill(float x, float y, float w, float h)
    {
        var path = new GraphicsPath();
        // Two half circles of diameter h make the ends, and CloseFigure joins them with straight
        // top and bottom edges; when w equals h, as in the 20 by 20 hints, the result is a circle.
        path.AddArc(x, y, h, h, 90f, 180f);
        path.AddArc(x + w - h, y, h, h, 270f, 180f);
        path.CloseFigure();
        return path;
    }

    // Discord's mark as a fill path; eyes cut out with the alternate rule.
    private static GraphicsPath DiscordLogo(float x, float y, float size)
    {
        // The flat array is read as x, y pairs in a 24-unit box and passed to AddBeziers as one
        // curve.
        var points = new PointF[DiscordOutline.Length / 2];
        for (int i = 0; i < points.Length; i++)
            points[i] = new PointF(DiscordOutline[2 * i], DiscordOutline[2 * i + 1]);
        var body = new GraphicsPath(FillMode.Alternate);
        body.AddBeziers(points);
        body.CloseFigure();
        // Under the Alternate fill mode these two ellipses, lying inside the outline, become
        // holes.
        body.AddEllipse(5.86f, 10.49f, 4.32f, 4.84f);
        body.AddEllipse(13.83f, 10.49f, 4.32f, 4.84f);
        // Scales the 24-unit drawing to size pixels and moves it to (x, y); a size of 16 scales by
        // two thirds.
        body.Transform(new Matrix(size / 24f, 0f, 0f, size / 24f, x, y));
        return body;
    }

    // The header's invitation; its bounds are the click target.
    private RectangleF discord;

    private RectangleF DrawDiscordBadge(Graphics g, float right, float cy)
    {
        const string label = "JOIN THE DISCORD";
        const float pad = 10, logo = 16;
        // Each character is measured alone and given 1.2 px of extra tracking, so the label can be
        // drawn letter by letter with wider spacing than DrawString gives a whole string.
        float[] advance = label.Select(c => g.MeasureString(c.ToString(), badgeFont,
            PointF.Empty, typographic).Width + 1.2f).ToArray();
        // Padding on both sides, the logo, a 7 px gap and the letters, less the tracking after the
        // last letter.
        float width = pad * 2 + logo + 7 + advance.Sum() - 1.2f;
        // A 28-pixel-tall box centred on cy whose right edge lands exactly on right; the returned
        // rectangle becomes the click target.
        var rect = new RectangleF(right - width, cy - 14, 0f, 28f);
        rect.Width = right - rect.X;
        g.FillRectangle(new SolidBrush(Rgb(88, 101, 242)), rect);       // Discord blurple
        g.FillPath(Brushes.White, DiscordLogo(rect.X + pad, cy - logo / 2f, logo));
        float x = rect.X + pad + logo + 7, y = cy - badgeFont.GetHeight(g) / 2f;
        for (int i = 0; i < label.Length; i++)
        {
            g.DrawString(label[i].ToString(), badgeFont, Brushes.White, x, y, typographic);
            x += advance[i];
        }
        return rect;
    }

    private void OpenDiscord()
    {
        // When no browser can be launched, the address is shown in the notice instead of an error.
        try { Process.Start(DiscordUrl); } catch (System.ComponentModel.Win32Exception)
        { notice = "No browser opened; visit " + DiscordUrl; }
    }

    /// <summary>
    /// Draws the header, title, info line, the current page's columns and the tab strip, all from
    /// menu, row and inPage; it also records the badge and tab rectangles that the mouse handlers
    /// test.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = TextRenderingHint.AntiAlias;
        g.DrawImage(background, 0, 0);
        var gold = Rgb(241, 197, 143);
        var ink = Rgb(42, 29, 21);
        var muted = Rgb(191, 178, 165);

        // One quiet line; the ISO row answers where the disc stands.
        g.DrawString("DEAD OR ALIVE 2 ULTIMATE  ·  " + (built ? "READY TO PLAY" : "NOT BUILT YET")
            + (pending != null ? "  ·  UPDATE AVAILABLE" : ""), smallFont,
            new SolidBrush(muted), new RectangleF(Side, 0f, 500f, TopH), near);
        // Right to left: the badge, then the button hints.
        discord = DrawDiscordBadge(g, W - Side, TopH / 2f);
        // The hints are laid out leftward from 22 px left of the badge, so their positions follow
        // the badge's measured width.
        float x = discord.X - 22;

        // Placed right to left, so CHANGE sits nearest the badge and SELECT furthest; an empty key
        // label means the up and down arrow pill.
        foreach (var hint in new[] { new[] { "", "CHANGE" }, new[] { "B", "BACK" }, new[] { "A", "SELECT" } })
        {
            float w = g.MeasureString(hint[1], smallFont).Width;
            x -= w;
            g.DrawString(hint[1], smallFont, new SolidBrush(muted), new RectangleF(x, 0, w + 4, TopH), near);
            // The arrow pill is 26 px wide to hold two arrows; a letter pill is a 20 px circle.
            float pillW = hint[0] == "" ? TabH : 20;
            x -= pillW + 6;
            g.FillPath(new SolidBrush(Rgb(242, 227, 207)), Pill(x, (TopH - 20) / 2f, pillW, 20));
            if (hint[0] == "") { Arrow(g, x + 9, 24, 0, -1, ink); Arrow(g, x + 17, 20, 0, 1, ink); }
            else g.DrawString(hint[0], smallFont, new SolidBrush(ink), new RectangleF(x, (TopH - 20) / 2f, pillW, 20), center);
            x -= 22;
        }

        // The three title lines are right-aligned: the big digit ends at 916, the first line ends
        // where the digit begins (plus 4 px of overlap), and the last line ends 4 px short of 916.
        float right = 916f, two = g.MeasureString("2", bigFont).Width;
        Shadowed(g, "2", bigFont, Chrome(60, 72), new RectangleF(0, 60, right, 74), far, 3);
        Shadowed(g, "DEAD OR ALIVE", logoFont, Chrome(78, 44),
            new RectangleF(0, 78, right - two + 4, 46), far, 3);
        Shadowed(g, "ULTIMATE", ultimateFont, Chrome(124, 30), new RectangleF(0, 124, right - 4, 30), far, 2);

        Page page = pages[menu];
        Row[] rows = page.Rows;
        // A notice wins; otherwise the selected column's text shows inside a page and the page's
        // own text on the menu.
        string info = notice ?? (inPage ? rows[row].Info : page.Info);
        g.DrawString(info, infoFont, new SolidBrush(Rgb(216, 202, 188)),
            new RectangleF(Side, InfoY, W - 2 * Side, 22), near);
        if (page.Action == "play")
            Shadowed(g, "PRESS START BUTTON", titleFont, Chrome(426, 40),
                new RectangleF(Side, 426, W - 2 * Side, 40), near, 2);

        var divider = new Pen(Rgb(255, 255, 255, 36));
        int colW = ColW;
        for (int i = 0; i < rows.Length; i++)
        {
            Row r = rows[i];
            int left = Side + i * colW;
            bool selected = inPage && i == row;
            if (selected) g.FillRectangle(new SolidBrush(Rgb(232, 191, 138, 45)), left, LabelY - 6, colW, 56);
            if (i > 0) g.DrawLine(divider, left, LabelY - 2, left, LabelY + 50);
            g.DrawString(r.Label.ToUpperInvariant(), smallFont,
                new SolidBrush(selected ? Color.White : Rgb(198, 182, 166)),
                new RectangleF(left + 12, LabelY, colW - 16, 18), near);

            // Value cells start 26 px into the column, leaving room for the left arrow.
            var cell = new RectangleF(left + TabH, ValueY, colW - 30, ValueH);
            if (r.Names == null)
            {
                g.DrawString(Verb(r.Action), itemFont, new SolidBrush(gold),
                    new RectangleF(left + 12, ValueY, colW - 16, ValueH), near);
            }
            else
            {
                string v = r.Names[r.Index].ToUpperInvariant();
                // A value wider than the column less 40 px drops to the smaller font; in a
                // 112-pixel video column that limit is 72 px.
                Font vf = g.MeasureString(v, menuFont).Width > colW - 40 ? itemFont : menuFont;
                float baseline = ValueY + 15;
                Color arrow = selected ? gold : Rgb(241, 197, 143, 130);
                // The right arrow is placed after the value's measured width, so it hugs the text
                // rather than the column edge.
                Arrow(g, left + TabH - 7, baseline, -1, 0, arrow);
                Arrow(g, left + TabH + 4 + g.MeasureString(v, vf).Width, baseline, 1, 0, arrow);
                g.DrawString(v, vf, new SolidBrush(selected ? Color.White : Rgb(232, 222, 212)), cell, near);
            }
        }
        g.DrawLine(divider, Side, TabY - 8, W - Side, TabY - 8);

        // Rebuilt on every paint from measured tab widths with 18 px gaps; HitTab reads them, so
        // before the first paint no tab can be hit.
        tabs = new RectangleF[pages.Length];
        float tx = Side;
        for (int i = 0; i < pages.Length; i++)
        {
            float tw = g.MeasureString(pages[i].Name, tabFont).Width;
            tabs[i] = new RectangleF(tx, TabY, tw, TabH);
            g.DrawString(pages[i].Name, tabFont, new SolidBrush(i == menu ? Rgb(255, 243, 228) : Rgb(169, 156, 144)),
                tabs[i], near);
            // Only the current tab gets a 3-pixel underline with a horizontal gold gradient.
            if (i == menu)
                g.FillRectangle(new LinearGradientBrush(new RectangleF(tx - 1, 0, tw + 2, 1),
                    Rgb(247, 220, 181), Rgb(201, 138, 85), 0f), tx, TabY + TabH, tw, 3);
            tx += tw + 18;
        }
    }

    private void StartBuild()
    {
        // Only one build runs at a time, and none while an update installs; without a disc image
        // or Python it stops with a message.
        if (build != null) return;
        if (installing) { notice = "Wait for the update to finish"; return; }
        if (!Game.IsIso(gameSource))
        {
            notice = "Choose your Disc 2 ISO first";
            return;
        }
        if (Game.Python == null)
        {
            MessageBox.Show(Game.PythonMessage, Game.Title);
            return;
        }
        // The profile is written before the script starts.
        Game.SaveSettings(Settings());
        lock (buildLines) buildLines.Clear();
        buildStart = DateTime.Now;
        // The disc path is quoted so a path with spaces stays one argument; each output line
        // arrives from another thread and is appended under the lock.
        build = Game.StartPython("tools\\build_game.py", "\"" + gameSource + "\"",
            line => { lock (buildLines) buildLines.Add(line); });
        notice = "Starting the build";
        timer.Start();
    }

    private void BuildTick()
    {
        string last;
        lock (buildLines) last = buildLines.LastOrDefault();
        // Elapsed time as minutes and seconds plus the newest output line, such as "Building
        // 02:05" with that line after it.
        notice = "Building " + (DateTime.Now - buildStart).ToString("mm\\:ss")
            + (last != null ? "  ·  " + last.Trim() : "");
        // Once the process has exited the poll stops, so FinishBuild runs exactly once per build.
        if (build.HasExited)
        {
            timer.Stop();
            FinishBuild();
        }
        Invalidate();
    }

    private void FinishBuild()
    {
        // Called after HasExited is already true, to let the process finish before ExitCode is
        // read.
        build.WaitForExit();
        int code = build.ExitCode;
        build.Dispose();
        build = null;
        string[] lines;
        lock (buildLines) lines = buildLines.ToArray();
        // The log is written even for a successful build; a failed write is ignored so the result
        // still shows.
        try { File.WriteAllLines(buildLog, lines); } catch (IOException) { }
        // Built is judged by the runner file existing, not by the exit code, so a failed rebuild
        // can still leave the game playable.
        built = File.Exists(Game.Runner);
        pages[BuildPage].Info = BuildStatus();
        // A zero exit code returns to the menu on START GAME.
        if (code == 0)
        {
            notice = "Build complete. Choose START GAME to play";
            menu = PlayPage;
            inPage = false;
        }
        else
        {
            notice = "Build failed; see private\\build.log";
            // Shows the last eight output lines: with 20 lines it skips 12, and with 5 it skips
            // none.
            MessageBox.Show("The build failed:\n\n" + string.Join("\n", lines.Skip(Math.Max(0, lines.Length - 8))) +
                "\n\nFull output: " + Game.RedactPrivate(buildLog), Game.Title);
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        // Closing is refused while an update installs, even from the update's own restart unless
        // FinishUpdate has cleared the flag first.
        if (installing)
        {
            notice = "Wait for the update to finish";
            e.Cancel = true;
            Invalidate();
            return;
        }
        // A running build needs a Yes to stop; No cancels the close and leaves the build running.
        if (build != null && !build.HasExited)
        {
            if (MessageBox.Show("Stop the build?", Game.Title, MessageBoxButtons.YesNo)
                != DialogResult.Yes)
            {
                e.Cancel = true;
                return;
            }
            timer.Stop();
            // /T ends the whole process tree that the build started, not just its first process.
            // /F forces it. A build that finished while the question was open is already gone.
            if (build != null)
                using (var kill = Process.Start(new ProcessStartInfo("taskkill",
                    "/T /F /PID " + build.Id) { UseShellExecute = false, CreateNoWindow = true }))
                    kill.WaitForExit();
        }
        try { Game.SaveSettings(Settings()); }
        catch (IOException) { }         // an unwritable profile must not strand the window open
        catch (UnauthorizedAccessException) { }
    }

    // Input

    private static int Clamp(int value, int max) { return Math.Min(Math.Max(value, 0), max); }
    /// <summary>
    /// The current page's columns; this depends on menu, so the cursor helpers must clamp row to
    /// the page they move into.
    /// </summary>
    private Row[] Rows { get { return pages[menu].Rows; } }

    // Left and Right step between the page's columns, or between pages on the menu.
    private void MoveCursor(int delta)
    {
        // Both clamp rather than wrap: Right on the last column or tab stays put.
        if (inPage) row = Clamp(row + delta, Rows.Length - 1);
        else menu = Clamp(menu + delta, pages.Length - 1);
    }

    private void ChangeValue(int delta)
    {
        if (!inPage) return;
        Row r = Rows[row];
        // Up raises and Down lowers the index, stopping at the list's ends; action columns have no
        // Names and do not change.
        if (r.Names != null) r.Index = Clamp(r.Index + delta, r.Names.Length - 1);
    }

    // Confirm acts on the selected cell; on the menu an action page acts, any other is entered.
    private void Accept()
    {
        Page onPage = pages[menu];
        // On the menu the checks run in order: an install in progress blocks every action page, a
        // build blocks START GAME, an unbuilt game sends START GAME to the build page, and any
        // other action closes the form with the action in Tag.
        if (!inPage)
        {
            if (onPage.Action != null && installing) notice = "Wait for the update to finish";
            else if (onPage.Action == "play" && build != null) notice = "Wait for the build to finish";
            else if (onPage.Action == "play" && !built)
            {
                menu = BuildPage;
                notice = "Build the game first";
            }
            else if (onPage.Action != null)
            {
                Tag = onPage.Action;
                Close();
                return;
            }
            else { inPage = true; row = 0; }
            Invalidate();
            return;
        }
        Row r = onPage.Rows[row];
        // Defaults resets only this page's value columns, each to its own Default index.
        if (r.Action == "default")
            foreach (Row d in onPage.Rows) { if (d.Names != null) d.Index = d.Default; }
        else if (r.Action == "back") inPage = false;
        else if (r.Action == "game")
        {
            // Choosing a disc is refused during a build; a picked file goes through UseDisc, which
            // starts the build at once.
            if (build != null) { notice = "Wait for the build to finish"; return; }
            using (var dialog = new OpenFileDialog
            {
                Title = "Dead or Alive Ultimate Disc 2 ISO",
                Filter = "Xbox ISO|*.iso;*.xiso|All files|*.*"
            })
                if (dialog.ShowDialog() == DialogResult.OK) UseDisc(dialog.FileName);
        }
        else if (r.Action == "build") StartBuild();
        else if (r.Action == "update") Update(false);
        Invalidate();
    }

    private void Back()
    {
        // On the menu, back closes the form with Tag unset.
        if (inPage) inPage = false; else Close();
    }

    private void Press(Keys key, bool repeat = false)
    {
        // Any key clears the notice unless a build is running, whose progress line BuildTick keeps
        // refreshing.
        if (build == null) notice = null;
        if (key == Keys.Down && !repeat) downEntered = false;
        switch (key)
        {
        case Keys.Left: MoveCursor(-1); break;
        case Keys.Right: MoveCursor(1); break;
        case Keys.Up: if (inPage) ChangeValue(1); break;
        case Keys.Down:
            // On the menu Down enters the page, except on pages without columns such as START GAME
            // and EXIT, so Down never starts or quits anything.
            if (!inPage) { if (Rows.Length > 0) { Accept(); downEntered = true; } }
            else if (!downEntered) ChangeValue(-1);   // the Down that entered the page only enters
            break;
        // Keys.Return and Keys.Enter are the same value, so the controller's Return presses land
        // here.
        case Keys.Enter: Accept(); break;
        case Keys.Back: case Keys.Escape: Back(); break;
        }
        Invalidate();
    }

    protected override bool ProcessDialogKey(Keys keyData)
    {
        return false;   // every key belongs to the page, not to the form's controls
    }

    // A held key repeats; Down enters a page exactly once per physical press.
    private bool downHeld, downEntered;

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // Only Down carries a repeat flag: a held Down after it entered a page makes no change,
        // while other held keys repeat as plain presses.
        Press(e.KeyCode, e.KeyCode == Keys.Down && downHeld);
        if (e.KeyCode == Keys.Down) downHeld = true;
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        if (e.KeyCode == Keys.Down) downHeld = false;
    }

    protected override void OnDeactivate(EventArgs e)
    {
        base.OnDeactivate(e);
        downHeld = false;
    }

    // The controller's buttons last seen; they press keys while the launcher is active.
    private int padHeld;

    private void UseDisc(string path)
    {
        if (build != null) { notice = "Wait for the build to finish"; return; }
        gameSource = path;
        chooseGame.Info = SourceName();
        menu = BuildPage;
        inPage = true;
        row = 1;                               // Build, beside Disc 2 ISO
        // The build may still refuse, for example without Python, leaving the cursor on the Build
        // column.
        StartBuild();
    }

    // The first dropped file when it is an ISO, or null.
    private static string Dropped(DragEventArgs e)
    {
        var files = e.Data.GetData(DataFormats.FileDrop) as string[];
        // Only the first file is checked; a drop of several files with an ISO second is refused.
        return files != null && files.Length > 0 && Game.IsIso(files[0]) ? files[0] : null;
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
        // Leaving Effect unset refuses the drag, so OnDragDrop only sees drops that Dropped
        // accepts.
        if (Dropped(e) != null) e.Effect = DragDropEffects.Copy;
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
        string path = Dropped(e);
        if (path != null)
        {
            UseDisc(path);
            // The file came from another window, so the launcher is brought forward and the
            // controller poll resumes.
            Activate();
            Invalidate();
        }
    }

    private void PadTick()
    {
        if (ActiveForm != this) return;       // a controller must not drive the app underneath
        int now = Pad.Buttons();
        DateTime time = DateTime.Now;
        int was = padHeld;
        padHeld = now;
        // At most one button is pressed per 50 ms tick, the first held one in PadBits order.
        for (int i = 0; i < PadBits.Length; i++)
        {
            int bit = PadBits[i];
            if ((now & bit) == 0) continue;
            bool fresh = (was & bit) == 0;
            // A held button repeats only when its bit is 8 or less, so only the four D-pad entries
            // repeat and only after padRepeat passes.
            if (!fresh && (bit > 8 || time < padRepeat)) continue;
            // A fresh press waits 400 ms before the first repeat, then repeats every 120 ms; the
            // deadline is shared by all buttons.
            padRepeat = time.AddMilliseconds(fresh ? 400 : 120);
            Press(PadKeys[i], !fresh);
            break;
        }
    }

    private RectangleF[] tabs;

    // The tab under a point, or -1.
    private int HitTab(int x, int y)
    {
        if (tabs == null) return -1;
        for (int i = 0; i < tabs.Length; i++) if (tabs[i].Contains(x, y)) return i;
        return -1;
    }

    // The column under a point while in a page, or -1: any column, selectable or information-only.
    private int HitColumn(int x, int y)
    {
        // The same band as the selection highlight, 408 to 464; on the build page's 300-pixel
        // columns x = 935 gives column 3, past the last, so -1.
        if (y < LabelY - 6 || y > LabelY + 50 || x < Side) return -1;
        int i = (x - Side) / ColW;
        return i < Rows.Length ? i : -1;
    }

    // The chromeless window's own drag: the header strip, unless a click began on the
    // discord badge.
    private Point? drag;
    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (drag != null)
        {
            // e is client-relative, so shifting the window by the pointer's offset from the press
            // point keeps that point under the pointer.
            Location = new Point(Left + e.X - drag.Value.X, Top + e.Y - drag.Value.Y);
            return;
        }
        Cursor = discord.Contains(e.Location) ? Cursors.Hand : Cursors.Default;
        int t = HitTab(e.X, e.Y), c = HitColumn(e.X, e.Y);
        // Hover selects a tab on the menu or a column in a page, without acting.
        if (!inPage && t >= 0 && t != menu) { menu = t; Invalidate(); }
        if (inPage && c >= 0 && c != row) { row = c; Invalidate(); }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        // A drag begins only in the header strip and not on the badge; before the first paint the
        // badge is an empty rectangle.
        if (e.Y < TopH && !discord.Contains(e.Location)) drag = e.Location;
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        drag = null;
    }

    // A click on a tab opens its page; on a column it enters the page, then acts or changes
    // the value; the right button goes back.
    protected override void OnMouseClick(MouseEventArgs e)
    {
        // Order matters: the badge wins, then the right button goes back, then a tab is opened
        // through Accept (so clicking START GAME plays), then a column is handled.
        if (build == null) notice = null;
        int t = HitTab(e.X, e.Y), c = HitColumn(e.X, e.Y);
        if (e.Button == MouseButtons.Left && discord.Contains(e.Location))
        {
            OpenDiscord();
            Invalidate();
        }
        else if (e.Button == MouseButtons.Right) { Back(); Invalidate(); }
        else if (t >= 0) { menu = t; inPage = false; Accept(); }
        else if (c >= 0)
        {
            // A column click from the menu enters the current page first; HitColumn does not check
            // inPage.
            bool entering = !inPage;
            inPage = true;
            row = c;
            if (entering) Invalidate();
            else
            {
                // An action cell acts; anything else adjusts toward the clicked edge.
                if (Rows[c].Action != null) Accept();
                else ChangeValue(e.X < Side + c * ColW + ColW / 2 ? -1 : 1);
                // Clicks left of the column's middle lower the value and clicks right of it raise
                // it: in the first 112-pixel video column the middle is x = 86, so a click at 60
                // lowers it.
                Invalidate();
            }
        }
    }
}
