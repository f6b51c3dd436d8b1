namespace ZalveRex.Genius.Library
{
    /// <summary>
    /// What the command link's worker reports through ProgressChanged.
    /// </summary>
    public enum Status
    {
        Loading,
        Disconnected,
        DataIn
    }
}
