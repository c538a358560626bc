// A fighter: the folder prefix under the voice folder, the name shown and the stem of new clip names.
internal class Fighter
{
    public readonly string Prefix;
    public readonly string Name;
    public readonly string Stem;

    public Fighter(string prefix, string name, string stem)
    {
        Prefix = prefix;
        Name = name;
        Stem = stem;
    }

    // The fighter list shows each fighter by its name.
    public override string ToString()
    {
        return Name;
    }
}
