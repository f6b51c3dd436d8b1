/*
 * Keeps a TCP text link to one endpoint alive on a BackgroundWorker. Connect starts the worker,
 * whose loop opens a TcpClient when none exists, decodes UTF-8 reads, splits the text on '\n' and
 * reports each line. Any failure closes the client, reports a disconnect, waits 5 s and
 * reconnects. Reports reach _worker_ProgressChanged, which raises IsConnectedChanged and
 * DataReceivedReady on the synchronization context captured when the worker started. Disconnect
 * cancels the worker and closes the socket, and _worker_RunWorkerCompleted then cleans up. The
 * _client field is shared by the worker, Write, Reconnect and Disconnect.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client.Protocols
{
    public class TcpCommandCommunication : ICommandCommunication
    {
        #region Events

        public event Events.TCPDataReceivedReadyEventHandler DataReceivedReady;
        public event Events.IsConnectedChangedEventHandler IsConnectedChanged;

        #endregion

        #region Local Variables


        BackgroundWorker _worker;
        IPEndPoint _endpoint;
        TcpClient _client;
        StreamReader _stream;
        const int TCP_READ_BUFFER_SIZE = 4096;

        #endregion

        #region Properties
        public bool Connected
        {
            // TcpClient.Connected reflects the last socket operation, so a silently dropped link
            // can still read as true until a read or write fails.
            get { return (_client == null) ? false : _client.Connected; }
        }

        /// <summary>
        /// Last status or error text, sent with every disconnected event, including the final one
        /// on completion.
        /// </summary>
        private string _error = "";
        #endregion

        #region Constructors

        public TcpCommandCommunication(IPAddress address, int port)
        {
            _endpoint = new IPEndPoint(address, port);         
        }

        #endregion

        #region Connect/Disconnect Methods

        public void Connect()
        {
            // A second Connect while the worker runs does nothing; after completion _worker is
            // null again, and Connect starts a fresh worker.
            if (_worker == null)
            {
                _worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                _worker.DoWork += _worker_DoWork;
                _worker.ProgressChanged += _worker_ProgressChanged;
                _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
                _worker.RunWorkerAsync();
            }
        }

        public void Reconnect()
        {
            try
            {
                // The worker may drop the client at any moment, so it is read once. Closing it
                // ends the worker's read at once, without waiting for the lock; the worker then
                // sees a null client and opens a new connection.
                TcpClient client = _client;
                if (client != null)
                {
                    _client = null;
                    client.Close();
                    _error = "Reconnecting...";
                    _worker.ReportProgress((int)Status.Disconnected, _error);
                }
            }
            catch (Exception)
            {
            }
        }

        void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            byte[] rbuf = new byte[TCP_READ_BUFFER_SIZE];
            string incp = "";
            // One decoder for the whole stream keeps a character split across two reads whole.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            // Sized for the most characters 4096 bytes can decode to, so any one read, plus a
            // partial character the decoder holds over, always fits.
            char[] cbuf = new char[Encoding.UTF8.GetMaxCharCount(TCP_READ_BUFFER_SIZE)];

            while(!_worker.CancellationPending)
            {
                try
                {
                    if (_client == null)
                    {
                        // With a 5 s receive timeout, a link that sends nothing for 5 s makes Read
                        // throw, and the silence is handled like a lost connection.
                        _client = new TcpClient {ReceiveTimeout = 5000, SendTimeout = 1000 };
                        _client.Connect(_endpoint);
                        _stream = new StreamReader(_client.GetStream(), Encoding.UTF8);
                        _worker.ReportProgress((int)Status.Loading, true);
                    }

                    lock (_client)
                    {
                        NetworkStream ns = _client.GetStream();
                        int ret = ns.Read(rbuf, 0, TCP_READ_BUFFER_SIZE);
                        // Zero bytes means the peer closed the connection; throwing sends it down
                        // the same reconnect path as an error.
                        if (ret == 0)
                            throw new IOException("Connection closed by remote host.");
                        incp += new string(cbuf, 0, decoder.GetChars(rbuf, 0, ret, cbuf, 0));
                        bool working = true;
                        while (working)
                        {
                            // Splits off every complete line and keeps the tail, e.g. "A\nB\nC"
                            // reports "A" and "B" and leaves "C" to join the next read. Only NULs
                            // are trimmed, so a '\r' before '\n' stays in the message.
                            int endIdx = incp.IndexOf('\n');
                            if (endIdx < 0)
                                working = false;
                            else
                            {
                                string msg = incp.Substring(0, endIdx).Trim('\0');
                                incp = incp.Substring(endIdx + 1);
                                _worker.ReportProgress((int)Status.DataIn, msg);
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // Skipped when Reconnect has already cleared the client and reported the drop,
                    // so the drop is reported once.
                    if (_client != null)
                    {
                        try
                        {
                            _client.Close();
                            _client.Dispose();
                        }
                        catch { }
                        _client = null;

                        _error = x.Message;
                        _worker.ReportProgress((int)Status.Disconnected, _error);
                    }

                    // A Disconnect closed the socket under the read: the worker ends now, without
                    // the pause.
                    if (_worker.CancellationPending)
                        break;

                    // take a BREAK...
                    Thread.Sleep(5000);

                    // Reported after the pause; the next loop pass sees a null client and connects
                    // again.
                    _error = "Reconnecting...";
                    _worker.ReportProgress((int)Status.Disconnected, _error);
                }
            }
        }

        bool IsConnected()
        {
            try
            {
                return (_client.Client.Poll(1, SelectMode.SelectRead) && (_client.Client.Available == 0)) ? false : true;
            }
            catch (SocketException x)
            {
                _error = x.Message;
                return false;
            }
        }

        private  void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is the line for DataIn and the error text for Disconnected; Loading always
            // reports the fixed text "Loading...".
            switch((Status)e.ProgressPercentage)
            {
                case Status.Loading:
                    IsConnectedChanged?.Invoke(true, "Loading...");
                    break;
                case Status.Disconnected:
                    IsConnectedChanged?.Invoke(false, (string)e.UserState);
                    break;
                case Status.DataIn:
                    DataReceivedReady?.Invoke((string)e.UserState);
                    break;
            }
        }

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (_client != null)
                {
                    _client.Close();
                    _client.Dispose();
                    _client = null;
                }
            }
            catch { }

            // Cleared so a later Connect can create a new worker.
            _worker.Dispose();
            _worker = null;

            // fire off the IsConnectedChanged event
            IsConnectedChanged?.Invoke(false, _error);
        }

        public void Disconnect()
        {
            // Cancelled first, so the worker sees it once closing the socket unblocks a pending
            // read, without waiting for the timeout.
            _worker?.CancelAsync();
            try
            {
                if (_client != null)
                    _client.Close();
            }
            catch { }
        }
        /// <summary>
        /// Write msg to the TCP stream
        /// </summary>
        /// <param name="msg">data to be written</param>
        public void Write(string msg)
        {
            if (_client == null)   // if we're not connected, return
                return;

            try
            {
                NetworkStream ns = _client.GetStream();
                if (ns == null)
                    return;

                // Sent as UTF-8 exactly as given, with no terminator added. Write errors are
                // swallowed, and a broken link is left for the worker's read loop to detect.
                byte[] buf = Encoding.UTF8.GetBytes(msg);
                ns.Write(buf, 0, buf.Length);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
