// VoiceEditor: edits each fighter's selections folder of hit-voice clips and its voice.ini.
// Double-click a clip to hear it; right-click to move or remove it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Text;
using System.Windows.Forms;

internal class VoiceEditor : Form
{
    /// <summary>
    /// Upper limit on clips per list, checked when adding clips and when moving them, so no list is
    /// allowed to grow past 16 through this editor.
    /// </summary>
    const int MaxClips = 16;
    string root; //the doa4-voice-all folder
    /// <summary>
    /// Set while LoadFighter fills the controls, so their change events do not call SaveSettings
    /// and rewrite voice.ini halfway through a load.
    /// </summary>
    bool loading;

    static NumericUpDown Number(decimal min, decimal max, int places, decimal step)
    {
        // All numeric boxes share one width; the step and decimal places decide what a user can
        // type and scroll to.
        return new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = places, Increment = step, Width = 70 };
    }

    /// <summary>
    /// Each Tag must be one of the strings KindOf returns, since clips are sorted into lists by
    /// that match. The array order also sets grid cells: index i goes to column i % 2, row i / 2,
    /// so light and medium hits sit on top, and heavy hits and KO cries below.
    /// </summary>
    readonly Pool[] pools = new Pool[] { new Pool("Light hits", "HIT_LV1"), new Pool("Medium hits", "HIT_LV2"), new Pool("Heavy hits", "HIT_LV3"), new Pool("KO cries", "KO") };
    readonly ListBox fighters = new ListBox();
    readonly NumericUpDown mediumFrom = Number(1, 255, 0, 1);
    readonly NumericUpDown heavyFrom = Number(1, 255, 0, 1);
    readonly NumericUpDown meterLow = Number(1, 500, 0, 1);
    readonly NumericUpDown meterHigh = Number(1, 500, 0, 1);
    readonly NumericUpDown gap = Number(0.1m, 10, 1, 0.1m);
    readonly NumericUpDown volume = Number(-30, 10, 1, 0.5m);
    readonly CheckBox heavyAlways = new CheckBox();
    readonly Label status = new Label();
    readonly SoundPlayer player = new SoundPlayer();

    public VoiceEditor()
    {
        Text = "DOA2U Voice Editor";
        Font = new Font("Segoe UI", 9);
        ClientSize = new Size(980, 640);
        MinimumSize = new Size(860, 560);
        StartPosition = FormStartPosition.CenterScreen;
        // May show a folder dialog before the window appears; a cancelled dialog leaves root null,
        // and every path property then yields null.
        root = FindRoot();

        Panel left = new Panel { Dock = DockStyle.Left, Width = 170, Padding = new Padding(8) };
        Label label = new Label { Text = "Fighter", Dock = DockStyle.Top, Height = 20 };
        fighters.Dock = DockStyle.Fill;
        fighters.IntegralHeight = false;
        // Fighters are listed in the order of the static table at the end of the class.
        foreach (Fighter fighter in Fighters) fighters.Items.Add(fighter);
        fighters.SelectedIndexChanged += delegate { LoadFighter(); };
        // The Fill list is added before the Top label and the Bottom button, so it takes only the
        // height they leave.
        left.Controls.Add(fighters);
        left.Controls.Add(label);
        Button save = Button("Save mapping...", delegate { SaveMapping(); });
        save.AutoSize = false;
        save.Dock = DockStyle.Bottom;
        save.Height = 30;
        new ToolTip().SetToolTip(save, "Write every fighter's picks and settings to tools\\doa4_voice_selections.json,\nso other installs build the same selections from their own DOA4 disc.");
        left.Controls.Add(save);

        TableLayoutPanel grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2, Padding = new Padding(4) };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        grid.RowStyles.Add(new RowStyle(SizeType.Percent, 50)); grid.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
        // PoolBox must run for every pool before a fighter is selected, because LoadFighter clears
        // and fills each pool.List.
        for (int i = 0; i < pools.Length; i++) grid.Controls.Add(PoolBox(pools[i]), i % 2, i / 2);

        Control settings = SettingsBox();
        status.Dock = DockStyle.Bottom; status.Height = 22; status.Padding = new Padding(8, 3, 8, 0);

        // The grid is added first and docks last, so it fills whatever the settings box, the left
        // panel and the status bar leave.
        Controls.Add(grid);
        Controls.Add(settings);
        Controls.Add(left);
        Controls.Add(status);
        // Selecting the first fighter fires SelectedIndexChanged, which runs LoadFighter to fill
        // the lists and settings.
        if (fighters.Items.Count > 0) fighters.SelectedIndex = 0;
        // Comes after the selection so this message is not overwritten by the status text
        // LoadFighter writes.
        if (root == null) Say("No doa4-voice-all folder chosen; restart the editor to choose one.");
    }

    // The doa4-voice-all folder: in private beside the editor, or wherever the
    // user points when it is not there.
    static string FindRoot()
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        // For example, an editor in C:\app looks for C:\app\private\doa4-voice-all before asking.
        string beside = Path.Combine(Path.Combine(folder, "private"), "doa4-voice-all");
        if (Directory.Exists(beside)) return beside;
        using (FolderBrowserDialog dialog = new FolderBrowserDialog())
        {
            dialog.Description = "Choose the doa4-voice-all folder (made by tools\\import_doa4_voices.py, in private).";
            dialog.SelectedPath = folder;
            if (dialog.ShowDialog() == DialogResult.OK) return dialog.SelectedPath;
        }
        return null;
    }

    string RepoRoot
    {
        get
        {
            if (root == null) return null;
            // Goes up two levels from root: C:\repo\private\doa4-voice-all gives C:\repo. A folder
            // picked elsewhere gives whatever lies two levels above it.
            DirectoryInfo repository = Directory.GetParent(root); // private
            repository = repository == null ? null : repository.Parent; // the repository
            return repository == null ? null : repository.FullName;
        }
    }

    // Runs tools\import_doa4_voices.py with --save-selections on a background
    // thread, asking once for the DOA4 disc's snd.afs and remembering it in
    // snd-afs.txt.
    void SaveMapping()
    {
        string repo = RepoRoot;
        // With no root, RepoRoot is null, so this check also stops the save when no voice folder
        // was chosen.
        string script = repo == null ? null : Path.Combine(Path.Combine(repo, "tools"), "import_doa4_voices.py");
        if (script == null || !File.Exists(script))
        {
            MessageBox.Show(this, "tools\\import_doa4_voices.py was not found beside the private folder.", Text);
            return;
        }

        string remembered = Path.Combine(root, "snd-afs.txt");
        // The remembered path is trimmed, so a newline added to snd-afs.txt by hand still works;
        // if the file it names has gone, the user is asked again.
        string archive = File.Exists(remembered) ? File.ReadAllText(remembered).Trim() : null;
        if (archive == null || !File.Exists(archive))
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Choose snd.afs from your extracted DOA4 disc";
                dialog.Filter = "snd.afs|snd.afs|AFS archives (*.afs)|*.afs";
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                archive = dialog.FileName;
                // The new choice overwrites snd-afs.txt before the script runs, so it is
                // remembered even if the run then fails.
                File.WriteAllText(remembered, archive);
            }
        }

        Say("Saving the mapping: decoding DOA4's voice banks to match your clips (a minute or two)...");
        UseWaitCursor = true;
        // The whole form is disabled until the worker reports back, so no settings or clips change
        // while the script reads and writes root.
        Enabled = false;
        // Each path is wrapped in double quotes so paths with spaces reach the script as single
        // arguments; root is passed as the --out folder.
        string arguments = "\"" + script + "\" \"" + archive + "\" --save-selections --out \"" + root + "\"";
        new System.Threading.Thread(delegate()
        {
            // Stays -1 if RunPython throws, so an exception is reported as a failure along with
            // its message.
            int code = -1;
            string output;
            try { output = RunPython(repo, arguments, out code); }
            catch (Exception ex) { output = ex.Message; }
            // The worker thread may not touch controls, so the result is handed to the UI thread
            // through BeginInvoke before the form is enabled again.
            BeginInvoke((MethodInvoker)delegate()
            {
                Enabled = true;
                UseWaitCursor = false;
                Say(code == 0 ? "Mapping saved to tools\\doa4_voice_selections.json." : "Saving the mapping failed.");
                MessageBox.Show(this, output.Trim(), code == 0 ? "Mapping saved" : "Saving the mapping failed");
            });
        }) { IsBackground = true }.Start();
    }

    // Run a Python script, returning its output. python is tried first, then
    // the py launcher; whichever starts is the one used.
    static string RunPython(string directory, string arguments, out int code)
    {
        foreach (string front in new string[] { "python", "py" })
        {
            StringBuilder errors = new StringBuilder();
            // The py launcher gets -3 so it picks a Python 3 interpreter; plain python gets the
            // arguments unchanged.
            ProcessStartInfo info = new ProcessStartInfo(front, (front == "py" ? "-3 " : "") + arguments);
            info.WorkingDirectory = directory;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Process process;
            try { process = Process.Start(info); }
            catch (System.ComponentModel.Win32Exception) { continue; }
            // Both streams are drained while waiting: a full pipe buffer would block
            // the child, and its exit would never be reached.
            process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
            {
                // "Invalid data" and "would have to skip" warnings are left out.
                if (e.Data != null && e.Data.IndexOf("Invalid data", StringComparison.Ordinal) < 0
                    && e.Data.IndexOf("would have to skip", StringComparison.Ordinal) < 0)
                    errors.AppendLine(e.Data);
            };
            process.BeginErrorReadLine();
            // Standard output is read to its end on this thread, while standard error arrives
            // through the event handler above.
            string output = process.StandardOutput.ReadToEnd();
            // WaitForExit with no timeout also waits for the asynchronous error reads to finish,
            // so errors holds every line before it is appended.
            process.WaitForExit();
            code = process.ExitCode;
            // Dispose closes only the streams read through events, so standard output is closed here.
            process.StandardOutput.Dispose();
            process.Dispose();
            // Standard output comes first, then the filtered error lines, all shown in one message
            // box.
            return output + errors;
        }
        code = -1;
        return "Python was not found. Install Python 3 and make sure it is on PATH.";
    }


    Fighter Current { get { return fighters.SelectedItem as Fighter; } }
    /// <summary>
    /// The clips and voice.ini live in root\Prefix\selections; this is null until a root and a
    /// fighter exist, and every editing method checks it or relies on that check.
    /// </summary>
    string Selections { get { return root == null || Current == null ? null : Path.Combine(Path.Combine(root, Current.Prefix), "selections"); } }

    Control PoolBox(Pool pool)
    {
        GroupBox box = new GroupBox { Text = pool.Title, Dock = DockStyle.Fill, Padding = new Padding(6) };
        // MultiExtended lets Remove and Move act on several clips at once through Chosen.
        pool.List = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, SelectionMode = SelectionMode.MultiExtended };
        pool.List.DoubleClick += delegate { Play(pool); };
        ContextMenuStrip menu = new ContextMenuStrip();
        menu.Items.Add("Play", null, delegate { Play(pool); });
        // Offers a Move entry for each of the other pools, three in all, but not the pool the list
        // belongs to.
        foreach (Pool target in pools) if (target != pool)
        {
            menu.Items.Add("Move to " + target.Title, null, delegate { MoveClips(pool, target); });
        }
        menu.Items.Add("Remove", null, delegate { Remove(pool); });
        pool.List.ContextMenuStrip = menu;

        FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.LeftToRight };
        buttons.Controls.Add(Button("Add...", delegate { Add(pool); }));
        buttons.Controls.Add(Button("Play", delegate { Play(pool); }));
        buttons.Controls.Add(Button("Remove", delegate { Remove(pool); }));
        box.Controls.Add(pool.List);
        box.Controls.Add(buttons);
        return box;
    }

    static Button Button(string text, EventHandler click)
    {
        Button button = new Button { Text = text, AutoSize = true };
        button.Click += click;
        return button;
    }

    Control SettingsBox()
    {
        GroupBox box = new GroupBox { Text = "How this fighter's voice plays", Dock = DockStyle.Bottom, Height = 150, Padding = new Padding(8) };
        TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 4, AutoSize = false };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 230));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 230));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        ToolTip tips = new ToolTip { AutoPopDelay = 20000 };

        Row(layout, 0, 0, "Medium hit from base damage", mediumFrom, tips, "A move whose damage before combo scaling is at least this uses a medium grunt.");
        Row(layout, 1, 0, "Heavy hit from base damage", heavyFrom, tips, "A move whose damage before combo scaling is at least this uses a heavy grunt.");
        heavyAlways.Text = "Heavy hits always grunt";
        heavyAlways.AutoSize = true;
        tips.SetToolTip(heavyAlways, "When on, a heavy hit grunts whenever the gap below allows, whatever the meter says.");
        layout.Controls.Add(heavyAlways, 0, 2); layout.SetColumnSpan(heavyAlways, 2);

        FlowLayoutPanel reach = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0) };
        reach.Controls.Add(meterLow);
        reach.Controls.Add(new Label { Text = "to", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
        reach.Controls.Add(meterHigh);
        Row(layout, 0, 2, "Damage taken between grunts", reach, tips, "Each hit adds its base damage to a meter; at a random point in this range the fighter grunts and the meter empties. Lower numbers: more grunts.");
        Row(layout, 1, 2, "Least time between grunts (seconds)", gap, tips, "No two grunts from this fighter come closer together than this.");
        Row(layout, 2, 2, "Volume (dB, on top of PC Settings)", volume, tips, "Makes this fighter's clips louder or quieter than the Hit Voices row's level.");

        Label note = new Label { Text = "Changes save at once; a running game picks them up within a second. Right-click a clip to move it between lists.", AutoSize = true, ForeColor = SystemColors.GrayText, Padding = new Padding(0, 6, 0, 0) };
        layout.Controls.Add(note, 0, 3); layout.SetColumnSpan(note, 4);
        box.Controls.Add(layout);

        // One handler serves every control: any user change saves at once, but changes made by
        // LoadSettings are skipped through the loading flag.
        EventHandler changed = delegate { if (!loading) SaveSettings(); };
        foreach (NumericUpDown number in new NumericUpDown[] { mediumFrom, heavyFrom, meterLow, meterHigh, gap, volume }) number.ValueChanged += changed;
        heavyAlways.CheckedChanged += changed;
        return box;
    }

    static void Row(TableLayoutPanel table, int row, int column, string text, Control control, ToolTip tips, string tip)
    {
        Label label = new Label { Text = text, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        tips.SetToolTip(label, tip);
        tips.SetToolTip(control, tip);
        table.Controls.Add(label, column, row);
        // The label goes in the given column and its control in the next, so the two halves of the
        // settings box use columns 0-1 and 2-3.
        table.Controls.Add(control, column + 1, row);
    }

    void Say(string text) { status.Text = text; }

    // The list a clip belongs in, from its file name: HIT_LV1-3 or KO, else none.
    static string KindOf(string name)
    {
        string upper = name.ToUpperInvariant();
        // Only names ending in .WAV (any case) are sorted; anything else returns null and matches
        // no pool.
        if (!upper.EndsWith(".WAV")) return null;
        int level = upper.IndexOf("HIT_LV");
        // The character after HIT_LV must be 1 to 3: AYA_HIT_LV2_01.WAV gives HIT_LV2, while
        // HIT_LV4 or a name ending in HIT_LV gives null. A HIT_LV match returns at once, and KO is
        // then never tested.
        if (level >= 0) return level + 6 < upper.Length && upper[level + 6] >= '1' && upper[level + 6] <= '3' ? "HIT_LV" + upper[level + 6] : null;
        // KO counts only where it stands as a word of its own in the name.
        for (int ko = upper.IndexOf("KO"); ko >= 0; ko = upper.IndexOf("KO", ko + 1))
        {
            bool boundedBefore = ko == 0 || "_- ".IndexOf(upper[ko - 1]) >= 0;
            // BAS_KO_03.WAV matches at the KO after the underscore; KOKORO.WAV fails because the
            // first KO is followed by K and the second has K before it.
            bool boundedAfter = ko + 2 < upper.Length && "_-. ".IndexOf(upper[ko + 2]) >= 0;
            if (boundedBefore && boundedAfter) return "KO";
        }
        return null;
    }

    void LoadFighter()
    {
        loading = true;
        try
        {
            foreach (Pool pool in pools) pool.List.Items.Clear();
            string folder = Selections;
            if (folder != null && Directory.Exists(folder))
            {
                // Sorting without regard to case keeps each list in a stable file name order, so
                // _01 comes before _02.
                string[] clips = Directory.GetFiles(folder, "*.wav");
                Array.Sort(clips, StringComparer.OrdinalIgnoreCase);
                foreach (string clip in clips)
                {
                    string tag = KindOf(Path.GetFileName(clip));
                    // A clip whose kind is null, or matches no Tag, is left out of every list and
                    // is not counted below.
                    foreach (Pool pool in pools) if (pool.Tag == tag) pool.List.Items.Add(Path.GetFileName(clip));
                }
            }
            // Runs inside the loading guard, so setting the controls does not write voice.ini
            // back.
            LoadSettings();
            int total = 0;
            foreach (Pool pool in pools) total += pool.List.Items.Count;
            Say(Current == null ? "" : Current.Name + ": " + total + " clips" + (total == 0 ? " (silent in game until you add some)" : "") + (folder == null ? "" : "  -  " + folder));
        }
        finally { loading = false; }
    }

    void Add(Pool pool)
    {
        if (Selections == null) return;
        using (OpenFileDialog dialog = new OpenFileDialog())
        {
            dialog.Title = "Add " + pool.Title.ToLowerInvariant() + " for " + Current.Name;
            dialog.Filter = "WAV files (*.wav)|*.wav";
            dialog.Multiselect = true;
            // Start in the fighter's own folder of source clips when there is one.
            string source = Path.Combine(root, Current.Prefix);
            if (Directory.Exists(source)) dialog.InitialDirectory = source;
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            Directory.CreateDirectory(Selections);
            int added = 0;
            List<string> skipped = new List<string>();
            foreach (string file in dialog.FileNames)
            {
                // Counts the clips already in the list plus those added in this run; for example,
                // with 15 present and 3 picked, the first is added and the other two are skipped.
                if (pool.List.Items.Count + added >= MaxClips)
                {
                    skipped.Add(Path.GetFileName(file) + ": the game plays at most " + MaxClips + " clips per list");
                    continue;
                }
                try
                {
                    // Each file goes through Wave, and a file that fails is reported with its
                    // error while the rest are still added.
                    short[] samples = Wave.ReadMono48k(file);
                    Wave.Write(NextName(pool), samples);
                    added++;
                }
                catch (Exception ex) { skipped.Add(Path.GetFileName(file) + ": " + ex.Message); }
            }
            // Reloads the lists from the folder instead of adding names by hand, so they show
            // exactly what is on disk.
            LoadFighter();
            if (skipped.Count > 0) MessageBox.Show(this, "Not added:\n" + string.Join("\n", skipped.ToArray()), Text);
            Say("Added " + added + " clip" + (added == 1 ? "" : "s") + " to " + Current.Name + "'s " + pool.Title.ToLowerInvariant() + ".");
        }
    }

    string NextName(Pool pool)
    {
        for (int n = 1; ; n++)
        {
            // Picks the lowest free number, two digits wide: with _01 and _03 present, _02 is
            // used. The pool's Tag in the name is what KindOf reads back to list the clip.
            string candidate = Path.Combine(Selections, Current.Stem + "_" + pool.Tag + "_" + n.ToString("00") + ".wav");
            if (!File.Exists(candidate)) return candidate;
        }
    }

    List<string> Chosen(Pool pool)
    {
        List<string> paths = new List<string>();
        // Items hold bare file names; the full path is rebuilt against the current fighter's
        // folder.
        foreach (object item in pool.List.SelectedItems) paths.Add(Path.Combine(Selections, (string)item));
        return paths;
    }

    void Play(Pool pool)
    {
        List<string> paths = Chosen(pool);
        // With nothing selected, the first clip in the list is played; with several selected, only
        // the first is played.
        if (paths.Count == 0 && pool.List.Items.Count > 0) paths.Add(Path.Combine(Selections, (string)pool.List.Items[0]));
        if (paths.Count == 0) return;
        try { player.SoundLocation = paths[0]; player.Load(); player.Play(); }
        catch (Exception ex) { Say("Can't play " + Path.GetFileName(paths[0]) + ": " + ex.Message); }
    }

    // Move removed clips into removed\ beside them rather than deleting them.
    void Remove(Pool pool)
    {
        List<string> paths = Chosen(pool);
        if (paths.Count == 0) return;
        // Playback is stopped before any clip is moved.
        player.Stop();
        string folder = Path.Combine(Selections, "removed");
        Directory.CreateDirectory(folder);
        foreach (string path in paths)
        {
            string held = Path.Combine(folder, Path.GetFileName(path));
            // A name already in removed gets a number: clip.wav, then clip (2).wav, then clip
            // (3).wav.
            for (int i = 2; File.Exists(held); i++) held = Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + " (" + i + ").wav");
            File.Move(path, held);
        }
        LoadFighter();
        Say("Moved " + paths.Count + " clip" + (paths.Count == 1 ? "" : "s") + " to " + folder + ".");
    }

    // The game plays at most MaxClips clips per list, and moving past that
    // would appear to work - the file lands in the other list - while the
    // game would never play the clip. Refuse instead.
    void MoveClips(Pool from, Pool to)
    {
        List<string> paths = Chosen(from);
        // Room can go below zero when a folder already holds more than MaxClips clips of one kind;
        // Math.Max keeps the message from showing a negative number. For example, a target with 15
        // clips has room for 1, so moving 2 is refused.
        int room = MaxClips - to.List.Items.Count;
        if (paths.Count > room)
        {
            MessageBox.Show(this, "The game plays at most " + MaxClips + " clips per list; " + to.Title.ToLowerInvariant() + " has room for " + Math.Max(room, 0) + ".", Text);
            return;
        }
        // The room check comes first, so a full target refuses even an empty selection.
        if (paths.Count == 0) return;
        player.Stop();
        // Each clip is renamed with the target's Tag through NextName, and that new name is what
        // moves it to the other list on reload.
        foreach (string path in paths) File.Move(path, NextName(to));
        LoadFighter();
        Say("Moved " + paths.Count + " clip" + (paths.Count == 1 ? "" : "s") + " to " + to.Title.ToLowerInvariant() + ".");
    }

    string IniPath { get { return Selections == null ? null : Path.Combine(Selections, "voice.ini"); } }

    void LoadSettings()
    {
        Dictionary<string, decimal> values = new Dictionary<string, decimal>();
        string path = IniPath;
        if (path != null && File.Exists(path))
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();
                int equals = trimmed.IndexOf('=');
                // Lines that are comments, have no '=', or start with '=' are skipped; values that
                // do not parse as invariant numbers are dropped, leaving the default.
                if (trimmed.StartsWith("#") || equals <= 0) continue;
                decimal value;
                // Keys are trimmed and made lower case, and a later line with the same key
                // replaces an earlier one.
                if (decimal.TryParse(trimmed.Substring(equals + 1).Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                    values[trimmed.Substring(0, equals).Trim().ToLowerInvariant()] = value;
            }
        }
        Set(mediumFrom, values, "medium_from", 22, 1);
        Set(heavyFrom, values, "heavy_from", 35, 1);
        Set(meterLow, values, "meter_low", 28, 1);
        Set(meterHigh, values, "meter_high", 46, 1);
        // The file stores milliseconds and the control shows seconds: a missing gap_ms gives 700 /
        // 1000 = 0.7 seconds.
        Set(gap, values, "gap_ms", 700, 1000);
        Set(volume, values, "volume_db", 0, 1);
        decimal always;
        // Missing heavy_always counts as on; any value other than zero, 0.5 included, also turns
        // it on.
        heavyAlways.Checked = !values.TryGetValue("heavy_always", out always) || always != 0;
    }

    static void Set(NumericUpDown box, Dictionary<string, decimal> values, string key, decimal fallback, decimal scale)
    {
        decimal raw;
        decimal value = values.TryGetValue(key, out raw) ? raw : fallback;
        value = value / scale;
        // Clamp into range: hand-edited settings can never leave a control holding a
        // value it can display but never change back from.
        box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, value));
    }

    void SaveSettings()
    {
        if (Selections == null) return;
        // Keeps the range ordered by raising the upper value. Raising it fires ValueChanged and a
        // nested save, and this outer call still writes the file afterwards with the raised value.
        if (meterHigh.Value < meterLow.Value) meterHigh.Value = meterLow.Value;
        // Heavy hits likewise start no lower than medium hits, so heavyFrom is raised to
        // mediumFrom when it falls below.
        if (heavyFrom.Value < mediumFrom.Value) heavyFrom.Value = mediumFrom.Value;
        Directory.CreateDirectory(Selections);
        // Writing with the invariant culture matches the invariant parse in LoadSettings, so a
        // decimal comma never appears in voice.ini.
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
        StringBuilder text = new StringBuilder();
        text.AppendLine("# " + Current.Name + "'s hit voices; written by VoiceEditor, read by the game.");
        text.AppendLine("medium_from=" + mediumFrom.Value.ToString("0", culture));
        text.AppendLine("heavy_from=" + heavyFrom.Value.ToString("0", culture));
        text.AppendLine("heavy_always=" + (heavyAlways.Checked ? "1" : "0"));
        text.AppendLine("meter_low=" + meterLow.Value.ToString("0", culture));
        text.AppendLine("meter_high=" + meterHigh.Value.ToString("0", culture));
        // Seconds go back to milliseconds: 0.7 is written as gap_ms=700, the same unit
        // LoadSettings divides by 1000.
        text.AppendLine("gap_ms=" + (gap.Value * 1000).ToString("0", culture));
        text.AppendLine("volume_db=" + volume.Value.ToString("0.0", culture));
        File.WriteAllText(IniPath, text.ToString());
        Say("Saved " + Current.Name + "'s settings.");
    }

    /// <summary>
    /// Each entry gives the Prefix used for the fighter's folder under root, the Name shown in the
    /// list and messages, and the Stem at the start of new clip names.
    /// </summary>
    static readonly Fighter[] Fighters = new Fighter[]
    {
        new Fighter("aya", "Ayane", "ayane"), new Fighter("bas", "Bass", "bass"),
        new Fighter("bay", "Bayman", "bayman"), new Fighter("ein", "Ein", "ein"),
        new Fighter("gen", "Gen Fu", "genfu"), new Fighter("hel", "Helena", "helena"),
        new Fighter("kor", "Hitomi", "hitomi"), new Fighter("jan", "Jann Lee", "jannlee"),
        new Fighter("kas", "Kasumi", "kasumi"), new Fighter("lei", "Leifang", "leifang"),
        new Fighter("leo", "Leon", "leon"), new Fighter("ryu", "Ryu Hayabusa", "hayabusa"),
        new Fighter("tng", "Tengu", "tengu"), new Fighter("tin", "Tina", "tina"),
        new Fighter("zac", "Zack", "zack"),
    };
}
