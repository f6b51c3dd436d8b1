namespace ZalveRex.Genius.AG.Utility.Interfaces
{
    /// <summary>
    /// What MainDevice asks of its port view, DeviceSingle or DeviceDouble.
    /// </summary>
    public interface IDeviceControl
    {
        /// <summary>
        /// Opens the output windows the current antennas and bands call for, closing the others.
        /// </summary>
        void RefreshOutputs();

        /// <summary>
        /// Saves the output windows' positions and closes them.
        /// </summary>
        void CloseOutputs();
    }
}
