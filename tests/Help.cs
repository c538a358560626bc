using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// Reaches the programs' private members, answers their dialogs and clears what a test leaves in
// the program folder (the tests' own bin folder, where the programs and tools/ stand).
internal static class Help
{
    public static readonly string Root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static object Call(object target, string name, params object[] args)
    {
        var type = target as Type ?? target.GetType();
        var method = type.GetMethod(name, Any, null, args.Select(a => a.GetType()).ToArray(), null);
        try { return method.Invoke(target is Type ? null : target, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }

    public static T Get<T>(object target, string name)
    {
        var type = target.GetType();
        while (type.GetField(name, Any) == null) type = type.BaseType;
        return (T)type.GetField(name, Any).GetValue(target);
    }

    public static void Clean()
    {
        foreach (var name in new[] { "private", "build", "releases" })
        {
            var path = Path.Combine(Root, name);
            if (Directory.Exists(path)) Directory.Delete(path, true);
            else File.Delete(path);
        }
        File.Delete(Path.Combine(Root, "VERSION"));
    }

    // Runs action on this thread while each form that it opens (a window, a message box, a file or
    // folder dialog) goes to answer once shown; returns the texts of the message boxes.
    public static List<string> Answering(Action action, Action<Form> answer)
    {
        var texts = new List<string>();
        var seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += delegate
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && seen.Add(f)).ToArray())
            {
                if (form.GetType().Name == "MessageBoxForm") texts.Add(Get<string>(form, "msgbox_text"));
                answer(form);
            }
        };
        timer.Start();
        try { action(); }
        finally { timer.Dispose(); }
        return texts;
    }

    public static Action<Form> Reply(DialogResult result)
    {
        return form => form.DialogResult = result;
    }

    // Pumps this thread's messages until done() holds, for at most 20 seconds.
    public static void Until(Func<bool> done)
    {
        var end = DateTime.Now.AddSeconds(20);
        while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
        Xunit.Assert.True(done());
    }

    public static int[] Processes(string word)
    {
        return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(p => p.All(char.IsDigit)).Where(p =>
        {
            try { return File.ReadAllText("/proc/" + p + "/cmdline").Contains(word); }
            catch (IOException) { return false; }
        }).Select(int.Parse).Where(p => p != Process.GetCurrentProcess().Id).ToArray();
    }

    public static void Kill(string word)
    {
        foreach (var id in Processes(word)) try { Process.GetProcessById(id).Kill(); } catch (Exception) { }
    }
}
