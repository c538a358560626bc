using System.Windows.Forms;

// One of the editor's four clip lists: its caption, the kind of clip it holds and its ListBox.
internal class Pool
{
    public readonly string Title;
    public readonly string Tag; // the kind KindOf returns, and the tag in new clip names
    public ListBox List;        // made by VoiceEditor.PoolBox

    public Pool(string title, string tag)
    {
        Title = title;
        Tag = tag;
    }
}
