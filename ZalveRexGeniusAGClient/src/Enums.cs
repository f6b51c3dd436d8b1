/*
 * Enumerations and the reply delegate shared by the client: band source kinds, a port's single
 * band, a group's band set and a group mode. PortBandType counts from BAND_None = 0 up to BAND_15
 * = 15.
 */
namespace ZalveRex.Genius.AG.Client
{
    #region Reply Handler
    public delegate void ReplyHandler(int seq, uint resp_val, string s);
    #endregion

    #region Port Band Source Type
    public enum PortBandSourceType
    {
        AUTO,
        FLEX,
        LAN,
        BCD,
        P2P,
        MANUAL,
        TCI,
        BUSY
    }
    #endregion

    #region Port Band Type
    public enum PortBandType
    {
        BAND_None,
        BAND_1,
        BAND_2,
        BAND_3,
        BAND_4,
        BAND_5,
        BAND_6,
        BAND_7,
        BAND_8,
        BAND_9,
        BAND_10,
        BAND_11,
        BAND_12,
        BAND_13,
        BAND_14,
        BAND_15
    }
    #endregion

    #region Group Band Type
    /// <summary>
    /// Flags form of the bands: BAND_n is bit 1 &lt;&lt; (n + 1), BAND_None is 0x1 and 0 means
    /// undefined, so sets combine with |, e.g. BAND_1 | BAND_3 = 0x2 | 0x8 = 0xA.
    /// </summary>
    [System.Flags]
    public enum GroupBandType
    {
        BAND_Undefined = 0x0,
        BAND_None = 0x1,
        BAND_1 = 0x2,
        BAND_2 = 0x4,
        BAND_3 = 0x8,
        BAND_4 = 0x10,
        BAND_5 = 0x20,
        BAND_6 = 0x40,
        BAND_7 = 0x80,
        BAND_8 = 0x100,
        BAND_9 = 0x200,
        BAND_10 = 0x400,
        BAND_11 = 0x800,
        BAND_12 = 0x1000,
        BAND_13 = 0x2000,
        BAND_14 = 0x4000,
        BAND_15 = 0x8000
    }
    #endregion

    #region Group Mode Type
    public enum GroupModeType
    {
        BAND,
        ANT
    }
    #endregion
}
