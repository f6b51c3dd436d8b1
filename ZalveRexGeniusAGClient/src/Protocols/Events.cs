/*
 * Delegate types for the command transport: one carries each received text line, the other a
 * connection state change with its message.
 */
using System;

namespace ZalveRex.Genius.AG.Client.Protocols
{
    public class Events
    {
        #region ITCPDataParser Events

        public delegate void TCPDataReceivedReadyEventHandler(string msg);

        #endregion

        #region ITCPCommunications Events

        public delegate void IsConnectedChangedEventHandler(Boolean connected, string error);
        #endregion
    }
}
