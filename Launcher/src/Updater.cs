using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

internal static class Updater
{
    /// <summary>
    /// Updates are offered only when a VERSION file sits in the launcher folder.
    /// </summary>
    public static readonly bool Available = File.Exists(Path.Combine(Game.Root, "VERSION"));

    public static string Run(string command)
    {
        if (Game.Python == null) throw new IOException(Game.PythonMessage);
        var lines = new List<string>();
        using (var process = Game.StartPython(@"tools\update.py", command, delegate(string line) { lock (lines) lines.Add(line); }))
        {
            process.WaitForExit();
            lock (lines)
            {
                // The last line is used as the error text, or a fixed message when there was no
                // output.
                if (process.ExitCode != 0) throw new IOException(lines.LastOrDefault() ?? "update.py failed");
                return lines.FirstOrDefault();
            }
        }
    }

}
