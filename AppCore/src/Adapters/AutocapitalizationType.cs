namespace AppCore.Adapters
{
    /// <summary>
    /// The default value is None, the first member.
    /// </summary>
    public enum AutocapitalizationType
    {
        None,
        Words,
        Sentences,
        AllCharacters
    }
}
