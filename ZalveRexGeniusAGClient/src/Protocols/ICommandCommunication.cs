/*
 * Contract for a text command link: connect, reconnect, disconnect and write strings, with events
 * for received messages and connection changes.
 */
namespace ZalveRex.Genius.AG.Client.Protocols
{
    public interface ICommandCommunication
    {
        bool Connected { get; }

        event Events.TCPDataReceivedReadyEventHandler DataReceivedReady;
        event Events.IsConnectedChangedEventHandler IsConnectedChanged;

        void Connect();
        void Reconnect();
        void Disconnect();
        void Write(string msg);
    }
}
