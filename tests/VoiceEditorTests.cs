/*
 * Exercises the voice editor and its Wave reader through the editor's private fields and methods,
 * using WAV files built byte by byte in a fighter's selections folder under the program folder.
 * Each test calls Help.Clean before and after it runs, so the voice folder starts empty. Pool
 * indexes follow the editor's pools array: 0 holds HIT_LV1 clips, 2 holds HIT_LV3, and 3 holds KO
 * clips titled ko cries. Dialogs the editor opens are answered by Answering, either with a fixed
 * result or with Pick, which types file paths into an open-file dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static Help;

public class VoiceEditorTests : IDisposable
{
    /// <summary>
    /// The voice folder sits in the private folder beside the editor, which is where the editor is
    /// expected to find it. Aya is the selections folder of the fighter shown first.
    /// </summary>
    private static readonly string Voices = Path.Combine(Root, "private", "doa4-voice-all");
    private static readonly string Aya = Path.Combine(Voices, "aya", "selections");

    public VoiceEditorTests() { Clean(); }
    public void Dispose() { Clean(); }

    /// <summary>
    /// Builds a 44-byte PCM RIFF header followed by the data. For 48000 Hz, 1 channel and 16 bits,
    /// the byte rate is 48000 * 1 * 16 / 8 = 96000, the block align is 2 and the RIFF size is 36
    /// plus the data length.
    /// </summary>
    private static byte[] Wav(int format, int channels, int rate, int bits, byte[] data)
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        w.Write(36 + data.Length);
        w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16);
        w.Write((short)format);
        w.Write((short)channels);
        w.Write(rate);
        w.Write(rate * channels * bits / 8);
        w.Write((short)(channels * bits / 8));
        w.Write((short)bits);
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write(data.Length);
        w.Write(data);
        return stream.ToArray();
    }

    /// <summary>
    /// The default clip holds 4 zero bytes, which is two silent 16-bit mono samples at 48 kHz.
    /// </summary>
    private static string Clip(string name, byte[] wav = null)
    {
        var path = Path.Combine(Aya, name);
        Directory.CreateDirectory(Aya);
        File.WriteAllBytes(path, wav ?? Wav(1, 1, 48000, 16, new byte[4]));
        return path;
    }

    private static VoiceEditor Open(params string[] clips)
    {
        foreach (var name in clips) Clip(name);
        Directory.CreateDirectory(Aya);
        var editor = new VoiceEditor();
        editor.Show();
        return editor;
    }

    private static ListBox List(VoiceEditor editor, int pool) { return Get<Pool[]>(editor, "pools")[pool].List; }
    private static string Status(VoiceEditor editor) { return Get<Label>(editor, "status").Text; }
    private static string[] Names(VoiceEditor editor, int pool) { return List(editor, pool).Items.Cast<string>().ToArray(); }

    // Answers the Add dialog with the given files, as typed into its name box, and OKs any message.
    private static Action<Form> Pick(params string[] files)
    {
        return form =>
        {
            // Only forms that host a file dialog carry an owner field pointing at it. Any other
            // form, such as a message box, is OK'd.
            var dialog = form.GetType().GetField("owner", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(form);
            if (dialog == null) { form.DialogResult = DialogResult.OK; return; }
            // Each path is quoted and the paths are joined by spaces, which is how several files
            // are typed into one name box.
            Get<ComboBox>(dialog, "fileNameComboBox").Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
            Get<Button>(dialog, "openSaveButton").PerformClick();
        };
    }

    // J13: the voice folder beside the editor is used; with none and none chosen, the status says so.
    [Fact]
    public void FindsTheVoiceFolderOrSaysNoneWasChosen()
    {
        Assert.Equal(Voices, Get<string>(Open(), "root"));
        Clean();
        VoiceEditor editor = null;
        // With no voice folder, the chooser the editor opens is cancelled, and the status explains
        // how to choose one later.
        Answering(() => editor = new VoiceEditor(), Reply(DialogResult.Cancel));
        Assert.Equal("No doa4-voice-all folder chosen; restart the editor to choose one.", Status(editor));
    }

    // J14: a fighter's clips land in the lists by name, sorted; other names in none.
    [Fact]
    public void FighterClipsFillTheListsByName()
    {
        // Matching ignores letter case and the name prefix, so b_hit_lv1.wav joins pool 0.
        // x_HIT_LV4_KO.wav, KOBE.wav and SMOKO_1.wav match no list, which leaves Ayane with 4
        // clips.
        var editor = Open("b_hit_lv1.wav", "ayane_HIT_LV1_01.wav", "aya_HIT_LV2_01.wav", "ayane_KO_01.wav", "KOBE.wav", "x_HIT_LV4_KO.wav", "SMOKO_1.wav");
        Assert.Equal(new[] { "ayane_HIT_LV1_01.wav", "b_hit_lv1.wav" }, Names(editor, 0));
        Assert.Equal(new[] { "aya_HIT_LV2_01.wav" }, Names(editor, 1));
        Assert.Empty(Names(editor, 2));
        Assert.Equal(new[] { "ayane_KO_01.wav" }, Names(editor, 3));
        Assert.Equal("Ayane: 4 clips  -  " + Aya, Status(editor));
        Assert.Equal("Ayane", Get<ListBox>(editor, "fighters").Text);
        // Choosing the second fighter, which has no folder, shows 0 clips and a warning in the
        // status.
        Get<ListBox>(editor, "fighters").SelectedIndex = 1;
        Assert.StartsWith("Bass: 0 clips (silent in game", Status(editor));
    }

    // J15: added files become 16-bit mono 48 kHz clips under the first free name; the cap; unreadable files.
    [Fact]
    public void AddedClipsAreConvertedAndNamed()
    {
        var editor = Open("ayane_HIT_LV1_02.wav");
        var source = Path.Combine(Root, "private", "in");
        Directory.CreateDirectory(source);
        // One second of 44.1 kHz 16-bit stereo (44100 * 4 bytes) becomes 48000 mono samples, which
        // is 96000 data bytes. One second of 96 kHz 24-bit audio also comes out as 96000 bytes.
        File.WriteAllBytes(Path.Combine(source, "stereo.wav"), Wav(1, 2, 44100, 16, new byte[44100 * 4]));
        File.WriteAllBytes(Path.Combine(source, "deep.wav"), Wav(1, 1, 96000, 24, new byte[96000 * 3]));
        File.WriteAllText(Path.Combine(source, "bad.wav"), "not audio");
        var texts = Answering(() => Call(editor, "Add", Get<Pool[]>(editor, "pools")[0]),
            Pick(Path.Combine(source, "stereo.wav"), Path.Combine(source, "bad.wav"), Path.Combine(source, "deep.wav")));
        Assert.Equal("Not added:\nbad.wav: not a WAV file", Assert.Single(texts));
        // Because 02 already exists, the stereo file takes 01 and the deep file takes 03. bad.wav
        // is the only entry in the one message.
        Assert.Equal(new[] { "ayane_HIT_LV1_01.wav", "ayane_HIT_LV1_02.wav", "ayane_HIT_LV1_03.wav" }, Names(editor, 0));
        var made = File.ReadAllBytes(Path.Combine(Aya, "ayane_HIT_LV1_01.wav"));
        Assert.Equal(Wav(1, 1, 48000, 16, new byte[96000]), made);
        Assert.Equal(44 + 96000, new FileInfo(Path.Combine(Aya, "ayane_HIT_LV1_03.wav")).Length);
        // Clips 4 to 15 bring the list to 15. Of the next two added files, stereo.wav fills the
        // sixteenth place and deep.wav is refused.
        for (int i = 4; i <= 15; i++) Clip("ayane_HIT_LV1_" + i + ".wav");
        Call(editor, "LoadFighter");
        texts = Answering(() => Call(editor, "Add", Get<Pool[]>(editor, "pools")[0]),
            Pick(Path.Combine(source, "stereo.wav"), Path.Combine(source, "deep.wav")));
        Assert.Equal("Not added:\ndeep.wav: the game plays at most 16 clips per list", Assert.Single(texts));
        Assert.Equal(16, Names(editor, 0).Length);
    }

    // J16: Play with nothing selected takes the first clip; one that can't play says so.
    [Fact]
    public void PlayTakesTheFirstClipWhenNoneIsSelected()
    {
        var editor = Open("ayane_KO_01.wav", "ayane_KO_02.wav");
        // The file is deleted after the list is loaded, so Play, with nothing selected, picks the
        // first listed clip and reports that it can't play it.
        File.Delete(Path.Combine(Aya, "ayane_KO_01.wav"));
        Call(editor, "Play", Get<Pool[]>(editor, "pools")[3]);
        Assert.StartsWith("Can't play ayane_KO_01.wav: ", Status(editor));
    }

    // J17 and J18: removal into removed/ under a free name; a move renames for its list, refused past 16.
    [Fact]
    public void RemoveAndMoveClips()
    {
        var editor = Open("ayane_KO_01.wav", "ayane_HIT_LV1_01.wav");
        Directory.CreateDirectory(Path.Combine(Aya, "removed"));
        // removed/ already has a file with this name, so the removed clip goes in as ayane_KO_01
        // (2).wav.
        File.WriteAllText(Path.Combine(Aya, "removed", "ayane_KO_01.wav"), "earlier");
        var pools = Get<Pool[]>(editor, "pools");
        List(editor, 3).SelectedIndex = 0;
        Call(editor, "Remove", pools[3]);
        Assert.True(File.Exists(Path.Combine(Aya, "removed", "ayane_KO_01 (2).wav")));
        Assert.Empty(Names(editor, 3));
        List(editor, 0).SelectedIndex = 0;
        // Moving to pool 2 renames the clip to that list's tag and the first free number, giving
        // HIT_LV3_01.
        Call(editor, "MoveClips", pools[0], pools[2]);
        Assert.Equal(new[] { "ayane_HIT_LV3_01.wav" }, Names(editor, 2));
        // Sixteen KO clips fill pool 3. The move is refused with room for 0 and the clip stays in
        // pool 2.
        for (int i = 1; i <= 16; i++) Clip("ayane_KO_" + i + ".wav");
        Call(editor, "LoadFighter");
        List(editor, 2).SelectedIndex = 0;
        var texts = Answering(() => Call(editor, "MoveClips", pools[2], pools[3]), Reply(DialogResult.OK));
        Assert.StartsWith("The game plays at most 16 clips per list; ko cries has room for 0.", Assert.Single(texts));
        Assert.Equal(new[] { "ayane_HIT_LV3_01.wav" }, Names(editor, 2));
    }

    // J19: each change writes voice.ini; loading clamps; the pairs stay in order.
    [Fact]
    public void VoiceSettingsAreWrittenAndReadBack()
    {
        Directory.CreateDirectory(Aya);
        // On load each value is clamped: medium_from 900 becomes 255, meter_low 0 becomes 1,
        // gap_ms 50 becomes 100 (shown as 0.1 seconds) and the unreadable volume becomes 0.
        File.WriteAllText(Path.Combine(Aya, "voice.ini"), "# hand-edited\nmedium_from=900\nmeter_low=0\ngap_ms=50\nvolume_db=x\nheavy_always=0\n");
        var editor = Open();
        Assert.Equal(255m, Get<NumericUpDown>(editor, "mediumFrom").Value);
        Assert.Equal(1m, Get<NumericUpDown>(editor, "meterLow").Value);
        Assert.Equal(0.1m, Get<NumericUpDown>(editor, "gap").Value);
        Assert.Equal(0m, Get<NumericUpDown>(editor, "volume").Value);
        Assert.False(Get<CheckBox>(editor, "heavyAlways").Checked);
        // Setting meter_low to 60 raises meter_high to 60 as well, heavy_from stays at or above
        // medium_from, and the whole file is rewritten without the hand-edited comment.
        Get<NumericUpDown>(editor, "meterLow").Value = 60;
        Assert.Equal("# Ayane's hit voices; written by VoiceEditor, read by the game.\nmedium_from=255\nheavy_from=255\nheavy_always=0\nmeter_low=60\nmeter_high=60\ngap_ms=100\nvolume_db=0.0\n",
            File.ReadAllText(Path.Combine(Aya, "voice.ini")).Replace("\r", ""));
    }

    // J20: the mapping is saved from the clips and voice.ini; a file that isn't AFS fails.
    [Fact]
    public void SaveMappingRunsTheImporter()
    {
        var editor = Open("ayane_KO_01.wav");
        Get<NumericUpDown>(editor, "volume").Value = 2.5m;
        var afs = Path.Combine(Root, "private", "snd.afs");
        // The file is the AFS signature followed by a little-endian 7, which the saved message
        // reports as 7 entries.
        File.WriteAllBytes(afs, new byte[] { (byte)'A', (byte)'F', (byte)'S', 0, 7, 0, 0, 0 });
        File.WriteAllText(Path.Combine(Voices, "snd-afs.txt"), afs);
        var json = Path.Combine(Root, "tools", "doa4_voice_selections.json");
        File.Delete(json);
        // Counting this process's open descriptors before and after the save checks that the
        // importer's pipes are closed.
        var open = Directory.GetFiles("/proc/self/fd").Length;
        var texts = Answering(() => { Call(editor, "SaveMapping"); Until(() => editor.Enabled); }, Reply(DialogResult.OK));
        Assert.Equal("Saved 1 fighters and 1 clips (the archive holds 7 entries).", Assert.Single(texts));
        Assert.Equal(open, Directory.GetFiles("/proc/self/fd").Length);   // the importer's pipes are closed
        var saved = File.ReadAllText(json);
        Assert.Contains("\"ayane_KO_01.wav\"", saved);
        Assert.Contains("\"volume_db\": \"2.5\"", saved);
        File.WriteAllText(afs, "RIFF");
        // A file starting with RIFF is refused as not an AFS archive, and the status reports that
        // the save failed.
        texts = Answering(() => { Call(editor, "SaveMapping"); Until(() => editor.Enabled); }, Reply(DialogResult.OK));
        Assert.Equal(afs + " is not an AFS archive", Assert.Single(texts));
        Assert.Equal("Saving the mapping failed.", Status(editor));
    }

    // Wave's rules: each sample format, the resampled length, what it refuses.
    [Fact]
    public void WaveReadsEachFormatAndResamples()
    {
        var path = Path.Combine(Root, "private", "w.wav");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        Func<byte[], short[]> read = bytes => { File.WriteAllBytes(path, bytes); return Wave.ReadMono48k(path); };
        // The expected samples come to 16384 in each case: 8-bit 192 is (192 - 128) * 256, 24-bit
        // 0x400000 keeps its top 16 bits, and float 0.5 is scaled by 32768. Stereo 16384 and
        // -16384 average to 0.
        Assert.Equal(new short[] { 16384, 16384 }, read(Wav(1, 1, 48000, 8, new byte[] { 192, 192 })));
        Assert.Equal(new short[] { -16384 }, read(Wav(1, 1, 48000, 16, BitConverter.GetBytes((short)-16384))));
        Assert.Equal(new short[] { 16384 }, read(Wav(1, 1, 48000, 24, new byte[] { 0, 0, 0x40 })));
        Assert.Equal(new short[] { -16384 }, read(Wav(1, 1, 48000, 32, BitConverter.GetBytes(-0x40000000))));
        Assert.Equal(new short[] { 16384 }, read(Wav(3, 1, 48000, 32, BitConverter.GetBytes(0.5f))));
        Assert.Equal(new short[] { 0 }, read(Wav(1, 2, 48000, 16, new byte[] { 0, 0x40, 0, 0xC0 })));
        // Resampling scales the length by 48000 over the source rate: 44100 samples at 96 kHz give
        // 22050, and 44100 samples at 44.1 kHz give 48000.
        Assert.Equal(22050, read(Wav(1, 1, 96000, 16, new byte[44100 * 2])).Length);
        Assert.Equal(48000, read(Wav(1, 1, 44100, 16, new byte[44100 * 2])).Length);
        Assert.Equal("not a WAV file", Assert.Throws<InvalidDataException>(() => read(new byte[20])).Message);
        Assert.StartsWith("unsupported format (3, 64-bit)", Assert.Throws<InvalidDataException>(() => read(Wav(3, 1, 48000, 64, new byte[8]))).Message);
        // Writing over the path that still holds the last file read is expected to throw an
        // IOException.
        Assert.Throws<IOException>(() => Wave.Write(path, new short[1]));
    }
}
