namespace ZalveRex.Genius.AG.Utility.Classes
{
    /// <summary>
    /// An item that carries a hotkey: key code and modifier flags packed into one int, 0 for none.
    /// </summary>
    public interface IHotkey
    {
        int Hotkey { get; set; }
    }
}
