/*
 * Finds the launcher folder, the built runner and a Python 3.12 or newer interpreter, and keeps
 * launcher settings as JSON in a private folder. StartPython runs a script under that interpreter
 * and passes each stdout and stderr line to a callback, with the user's home path and user name
 * replaced by "~". Play starts tools\run_game.py and writes every line to a timestamped log. It
 * returns null on exit code 0, otherwise a message with the last 20 log lines. Callers check that
 * Python is non-null before StartPython, because StartPython indexes it directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal static class Game
{
    public const string Title = "Dead or Alive 2 Ultimate";
    public const string PythonMessage = "Install Python 3.12 or newer from https://www.python.org/downloads/windows/ and tick Add python.exe to PATH.";

    private static string[] python;
    private static bool pythonFound;
    public static readonly string Root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
    public static readonly string Runner = Path.Combine(Root, @"build\recomp-program-mingw\recomp_program_runner.exe");
    private static readonly Regex PrivatePath = PrivatePattern(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Environment.UserName);
    private static readonly string BundledPython = Path.Combine(Root, @"tools\python\python.exe");

    [DllImport("user32.dll")] private static extern bool AllowSetForegroundWindow(int processId);

    public static string Private(string name)
    {
        return Path.Combine(Root, "private", name);
    }

    /// <summary>
    /// Matches the full home path with either slash style, plus the folder name and user name on
    /// their own after a slash. For home C:\Users\player it matches C:\Users\player and
    /// C:/Users/player. The lookahead stops "player" from matching inside "player2" or
    /// "player.old". A bare drive like "C:" is not added as a full path, and null is returned when
    /// nothing is left to match.
    /// </summary>
    private static Regex PrivatePattern(string home, string user)
    {
        home = (home ?? "").TrimEnd('\\', '/');
        var parts = new List<string>();
        if (home.Length > 0 && !home.EndsWith(":"))
            parts.Add(String.Join(@"[\\/]", home.Split(new[] { '\\', '/' }).Select(Regex.Escape)));
        foreach (var name in new[] { home.Split(new[] { '\\', '/' }).Last(), user })
            if (!String.IsNullOrEmpty(name)) parts.Add(@"(?<=[\\/])" + Regex.Escape(name));
        return parts.Count == 0 ? null : new Regex("(?:" + String.Join("|", parts) + ")(?![\\w.-])", RegexOptions.IgnoreCase);
    }

    public static string RedactPrivate(string text)
    {
        // With no pattern, the text passes through unchanged.
        return PrivatePath == null ? text : PrivatePath.Replace(text, "~");
    }

    public static Dictionary<string, object> LoadSettings()
    {
        // A missing file, bad JSON or a literal null all give an empty dictionary, so callers fall
        // back to each key's default.
        try
        {
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(Private("launcher.json"))) ?? new Dictionary<string, object>();
        }
        catch (Exception) { return new Dictionary<string, object>(); }
    }

    public static void SaveSettings(Dictionary<string, object> settings)
    {
        Directory.CreateDirectory(Path.Combine(Root, "private"));
        // UTF8Encoding(false) writes the file without a byte-order mark.
        File.WriteAllText(Private("launcher.json"), new JavaScriptSerializer().Serialize(settings), new UTF8Encoding(false));
    }

    public static int Int(Dictionary<string, object> s, string key, int fallback)
    {
        // Convert accepts the int, decimal or numeric string the serializer may return. A missing
        // key, null or unconvertible value returns the fallback.
        try { object v; return s.TryGetValue(key, out v) && v != null ? Convert.ToInt32(v, System.Globalization.CultureInfo.InvariantCulture) : fallback; }
        catch (Exception) { return fallback; }
    }

    public static bool Bool(Dictionary<string, object> s, string key, bool fallback)
    {
        // Only a real JSON boolean counts; a string like "true" gives the fallback.
        object v; return s.TryGetValue(key, out v) && v is bool ? (bool)v : fallback;
    }

    public static string Str(Dictionary<string, object> s, string key, string fallback)
    {
        object v; return s.TryGetValue(key, out v) && v is string ? (string)v : fallback;
    }

    public static string ScreenShape(Dictionary<string, object> s)
    {
        // A stored "screen" string wins. Otherwise the "widescreen" flag picks 16:9 (the default
        // when absent) or 4:3.
        return Str(s, "screen", Bool(s, "widescreen", true) ? "16:9" : "4:3");
    }

    public static string UltrawideShape()
    {
        var size = Screen.PrimaryScreen.Bounds;
        // The real ratio is used only when the screen is wider than 16:9 and narrower than 3:1.
        // For example, 3440x1440 gives 30960 > 23040 and 3440 < 4320, so "3440:1440". At
        // 1920x1080, 17280 > 17280 is false, so "64:27".
        return size.Width * 9 > size.Height * 16 && size.Width < size.Height * 3
            ? (size.Width + ":" + size.Height)
            : "64:27";
    }

    public static bool IsIso(string path)
    {
        return !String.IsNullOrEmpty(path) && File.Exists(path) && (path.EndsWith(".iso", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".xiso", StringComparison.OrdinalIgnoreCase));
    }

    public static string[] Python
    {
        get
        {
            // The result is cached after the first probe, including a null result, so a failed
            // search is not retried.
            if (pythonFound) return python;
            pythonFound = true;
            if (File.Exists(BundledPython)) return python = new[] { BundledPython };
            foreach (var candidate in new[] { new[] { "py", "-3" }, new[] { "python" } })
            {
                // sys.exit(False) exits with 0, so a zero exit code means the version is at least
                // 3.12. "py" keeps its "-3" argument.
                var arguments = String.Join(" ", candidate.Skip(1)) + " -c \"import sys; sys.exit(sys.version_info < (3, 12))\"";
                try
                {
                    using (var test = Process.Start(new ProcessStartInfo(candidate[0], arguments) { UseShellExecute = false, CreateNoWindow = true }))
                        if (test.WaitForExit(30000) && test.ExitCode == 0) return python = candidate;
                }
                catch (System.ComponentModel.Win32Exception) { /* Try the next spelling. */ }
            }
            return null;
        }
    }

    public static Process StartPython(string script, string arguments, Action<string> onLine)
    {
        // -u turns off Python's output buffering so lines arrive as they are printed. PYTHONUTF8
        // makes the script emit UTF-8, matching the decoding set here.
        var info = new ProcessStartInfo(Python[0], String.Join(" ", Python.Skip(1)) + " -u \"" + Path.Combine(Root, script) + "\" " + arguments) {
            UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = Root,
            RedirectStandardOutput = true, RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8
        };
        info.EnvironmentVariables["PYTHONUTF8"] = "1";
        if (Python[0] == BundledPython)
        {
            // These keep outside Python settings and user site-packages from changing what the
            // bundled interpreter loads.
            info.EnvironmentVariables.Remove("PYTHONHOME");
            info.EnvironmentVariables.Remove("PYTHONPATH");
            info.EnvironmentVariables["PYTHONNOUSERSITE"] = "1";
        }
        var process = new Process { StartInfo = info };
        // The two streams raise their events on separate threads, so onLine can run concurrently
        // and must do its own locking.
        process.OutputDataReceived += delegate (object sender, DataReceivedEventArgs e) { if (e.Data != null) onLine(RedactPrivate(e.Data)); };
        process.ErrorDataReceived += delegate (object sender, DataReceivedEventArgs e) { if (e.Data != null) onLine(RedactPrivate(e.Data)); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    public static string Play()
    {
        if (!File.Exists(Runner)) return "The game is not built yet. Build it in Launcher.exe first.";
        if (Python == null) return PythonMessage;
        var logDir = Private("play-logs");
        Directory.CreateDirectory(logDir);
        var log = Path.Combine(logDir, "launcher-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".log");
        // -1 lets any process take the foreground, so the game window can come to the front.
        try { AllowSetForegroundWindow(-1); } catch (EntryPointNotFoundException) {}
        int code;
        // The writer is disposed before the log is read back below, so the file is complete and
        // unlocked.
        using (var writer = new StreamWriter(log, false, new UTF8Encoding(false)))
        using (var process = StartPython(@"tools\run_game.py", "--play --saved", delegate(string line) { lock (writer) { writer.WriteLine(line); } }))
        { process.WaitForExit(); code = process.ExitCode; }
        if (code == 0) return null;
        var recent = File.ReadAllLines(log);
        return String.Format("The game stopped with exit code {0}.\n\n{1}\n\nFull log: {2}",
            code, String.Join("\n", recent.Skip(Math.Max(0, recent.Length - 20))), RedactPrivate(log));
    }
}
