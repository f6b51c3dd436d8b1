/*
 * Models one networked device that has ports, groups, outputs, bands, antennas and relay states,
 * and keeps that model current over a line-based TCP command channel. A discovery string seeds
 * identity fields. Connect then opens the channel, and each incoming line is routed by its first
 * character to the reply, status, version or message parser. Outgoing commands carry sequence
 * numbers, and reply callbacks wait in a table keyed by those numbers. The version line starts the
 * session: a compatibility check, optional authorization, then a chain of info, list and subscribe
 * requests ending with keepalive and DeviceReady. Status lines create or update child objects and
 * the relay bit arrays.
 */
using Flex.UiWpfFramework.Mvvm;
using ZalveRex.Genius.AG.Client.Protocols;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Text.RegularExpressions;
using ZalveRex.Genius.Library;

#pragma warning disable CS0067

namespace ZalveRex.Genius.AG.Client
{
	public class Device : ObservableObject
	{
		#region Public properties

		/// <summary>
		/// Set ten seconds past construction time in the discovery constructor, and copied from
		/// each newer record in Update.
		/// </summary>
		internal DateTime Timestamp { get; set; }

		public IPAddress IP { get { return _ip; } }
		private IPAddress _ip = null;

		public string Hostname { get { return _hostname; } }
		private string _hostname = null;

		public int Port { get { return _port; } }
		/// <summary>
		/// Used as the TCP port for the command channel unless the discovery string supplies a
		/// "port" value.
		/// </summary>
		private int _port = 9007;

		public Version Version { get { return _version; } }
		internal Version _version;

		public DateTime VersionDate { get { return _versionDate; } }
		internal DateTime _versionDate;

		public Version VersionBootloader { get { return _versionBootloader; } }
		internal Version _versionBootloader;

		public Version VersionHardware { get { return _versionHardware; } }
		internal Version _versionHardware;

		public DateTime Uptime{ get { return _uptime; } }
		internal DateTime _uptime;

		public bool IsWan { get { return _isWan; } }
		private bool _isWan = false;
		

		public string Name
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					// Spaces become underscores before sending, and the discovery and info parsers
					// turn underscores back into spaces, so a name round-trips as a single token.
					// The command goes out before listeners are notified.
					SendCommand("conf set name=" + StringHelper.Sanitize(value.Replace(' ', '_')));
					RaisePropertyChanged("Name");
				}
			}
		}
		internal string _name = "";

		public string SerialNumber { get { return _serialNumber; } }
		private string _serialNumber = null;

		public int PortCount { get { return _portCount; } }
		private int _portCount = 0;
		
		public int AntennaCount { get { return _antennaCount; } }
		private int _antennaCount = 0;

		public Port InbandPort
		{
			// The field holds an index, so the getter looks the port up each time; 0 means none,
			// and FindPortByIndex returns null for any index below 1.
			get { return FindPortByIndex(_inbandPort); }
			set
			{
				// A null port is sent as inband_port=0, the same value the getter maps back to
				// null.
				int port = value == null ? 0 : value.Index;
				if (_inbandPort != port)
				{
					_inbandPort = port;
					SendCommand("conf set inband_port=" + port);
					RaisePropertyChanged("InbandPort");
				}
			}
		}
		private int _inbandPort = 0;

		public bool Bandcheck
		{
			get { return _bandcheck; }
			set
			{
				// Unlike Name and InbandPort, this setter sends the command and raises the change
				// even when the value is unchanged.
				_bandcheck = value;
				SendCommand("conf set bandcheck=" + (value ? '1' : '0'));
				RaisePropertyChanged("Bandcheck");
			}
		}
		private bool _bandcheck;

		public List<Antenna> AntennaList
		{ 
			get 
			{
				// The lock covers only fetching the reference; the caller gets the live list, not
				// a copy, and the same holds for the other list properties.
				lock(_antennas)
					return _antennas; 
			} 
		}
		private List<Antenna> _antennas;

		public List<Port> PortList
		{
			get
			{
				lock (_ports)
					return _ports;
			}
		}
		private List<Port> _ports;

		public List<Group> GroupList
		{
			get
			{
				lock (_groups)
					return _groups;
			}
		}
		private List<Group> _groups;

		public List<Output> OutputList
		{
			get
			{
				lock (_outputs)
					return _outputs;
			}
		}
		private List<Output> _outputs;

		public List<FlexRadio> FlexRadioList
		{
			get
			{
				lock (_flexRadio)
					return _flexRadio;
			}
		}
		private List<FlexRadio> _flexRadio;

		public List<AG> AGList
		{
			get
			{
				lock (_ag)
					return _ag;
			}
		}
		private List<AG> _ag;

		public List<Flex> FlexList
		{
			get
			{
				lock (_flex)
					return _flex;
			}
		}
		private List<Flex> _flex;

		public BitArray OutputRX { get { return _outputRX; } }
		private BitArray _outputRX;

		public BitArray OutputTX { get { return _outputTX; } }
		private BitArray _outputTX;

		public BitArray OutputRelay { get { return _outputRelay; } }
		private BitArray _outputRelay;

		public bool Authorized { get { return _authorized; } }
		private bool _authorized = false;

		public string AuthCode { get { return _authCode; } }
		private string _authCode = null;
			
		public List<Band> BandList
		{
			get
			{
				lock(_bands)
					return _bands;
			}
		}
		private List<Band> _bands;

		public Network Network { get { return _network; } }
		private Network _network;

		public Stack Stack { get { return _stack; } }
		private Stack _stack;
		#endregion

		#region Public status properties

		public bool Connected
		{
			get { return _connected; }
			internal set
			{
				if (_connected != value)
				{
					_connected = value;
					RaisePropertyChanged("Connected");
				}
			}
		}
		private bool _connected = false;

		public bool Upgrading { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this client is compatable with Device.
		/// </summary>
		public bool IsCompatable
		{
			get
			{
				Version v = Assembly.GetExecutingAssembly().GetName().Version;
				// A WAN device is always treated as compatible; otherwise major, minor and build
				// must all equal this assembly's version (revision is ignored), so firmware 1.0.3
				// matches a client at 1.0.3.x but not one at 1.0.4.
				return (IsWan || (Version.Major == v.Major && Version.Minor == v.Minor && Version.Build == v.Build));
			}
		}

		/// <summary>
		/// Gets the last error sent by the Device.
		/// </summary>
		public String LastError
		{
			get
			{
				lock (_lastError)
					return _lastError;
			}

			internal set
			{
				if (_lastError != value)
				{
					_lastError = value;
					RaisePropertyChanged("LastError");
				}
			}
		}
		private string _lastError = "";

		/// <summary>
		/// No code in this class locks on this object.
		/// </summary>
		private object _connectSyncObj = new object();

		#endregion

		#region Structs/Classes/Enums

		public delegate void BandListEventHandler(Device device);
		public delegate void DeviceEventHandler(Device device);
		public delegate void PortEventHandler(Port port);
		public enum MessageSeverity
		{
			Info,
			Warning,
			Error,
			Fatal
		};

		#endregion

		#region Private variables
		
		// command communication object
		private ICommandCommunication _commandCommunication;
		/// <summary>
		/// Counter behind GetNextSeqNum; it is only touched under the _replyTable lock.
		/// </summary>
		private int _cmdSequenceNumber = 0;

		// reply handling
		private Hashtable _replyTable;
		
		/// <summary>
		/// Sends a ping once per second while enabled. It starts only after the device acknowledges
		/// "keepalive enable" and stops when the channel reports a disconnect.
		/// </summary>
		System.Timers.Timer _keepalive;

		#endregion

		#region Constructor methods

		/// <summary>
		/// Every instance builds its lists and timer here before any field is parsed, so the
		/// collections are never null.
		/// </summary>
		private Device()
		{
			InitLists();
			LastError = "Connecting...";
		}

		/// <summary>
		/// Parses a space-separated list of key=value tokens. For example "name=Shack_AG wan=1"
		/// gives Name "Shack AG" and IsWan true. Tokens without '=' are skipped, unknown keys are
		/// ignored, and a failed numeric parse leaves 0 in the port or count field.
		/// </summary>
		public Device(string props) : this()
		{
			// parse device info
			string[] vals = props.Split(' ');
			foreach (string val in vals)
			{
				string[] pair = val.Split('=');
				if (pair.Length < 2)
					continue;

				var tok = pair[0].Trim();
				var value = pair[1].Trim();
				value = value.Replace("\0", ""); // remove nulls
				switch (tok)
				{
					case "ip":
						IPAddress.TryParse(value, out _ip);
						break;
					case "port":
						int.TryParse(value, out _port);
						break;
					case "v":
						Version.TryParse(value, out _version);
						break;
					case "serial":
						_serialNumber = value;
						break;
					case "name":
						_name = value.Replace('_', ' ');
						break;
					case "ports":
						int.TryParse(value, out _portCount);
						break;
					case "antennas":
						int.TryParse(value, out _antennaCount);
						break;
					case "wan":
						// Only the presence of the key matters; its value is not read.
						_isWan = true;
						break;
					case "hostname":
						_hostname = value;
						break;
					case "code":
						_authCode = value;
						break;
				}
			}
			Timestamp = DateTime.Now.AddSeconds(10);
		}

		#endregion

		#region Constructor helper methods

		/// <summary>
		/// Common code-path irrespective of data source.
		/// </summary>
		/// <param name="info"></param>
		internal void Update(Device info)
		{
			// Copies identity fields from a freshly parsed discovery record and raises a change
			// only for fields that differ. The fields are written directly, so a name change here
			// sends no "conf set" command back to the device.
			if (_name != info.Name)
			{
				_name = info.Name;
				RaisePropertyChanged("Name");
			}
			if (_version != info.Version)
			{
				_version = info.Version;
				RaisePropertyChanged("Version");
				// Compatibility depends on Version, so listeners of IsCompatable are told as well.
				RaisePropertyChanged("IsCompatable");
			}
			if (_serialNumber != info.SerialNumber)
			{
				_serialNumber = info.SerialNumber;
				RaisePropertyChanged("SerialNumber");
			}
			Timestamp = info.Timestamp;
		}

		#endregion

		#region Init methods

		private void InitLists()
		{
			_replyTable = new Hashtable();

			_bands = new List<Band>();
			_antennas = new List<Antenna>();
			_ports = new List<Port>();
			_groups = new List<Group>();
			_outputs = new List<Output>();
			_flexRadio = new List<FlexRadio>();
			_flex = new List<Flex>();

			_network = new Network();
			_stack = new Stack();

			_ag = new List<AG>();

			_keepalive = new System.Timers.Timer
			{
				Enabled = false,
				AutoReset = true,
				Interval = 1000.0
			};
			// The handler runs on a timer thread, which is why sequence numbering is locked.
			_keepalive.Elapsed += (object ss, ElapsedEventArgs ee) => { SendCommand("ping"); };
		}
		
		private void InitConnection()
		{
			//  create command communication object
			_commandCommunication = new TcpCommandCommunication(_ip, _port);
			// Both handlers are attached before Connect, so the first connection event and the
			// first received line are not missed.
			_commandCommunication.IsConnectedChanged += _commandCommunication_IsConnectedChanged;
			_commandCommunication.DataReceivedReady += _commandCommunication_TCPDataReceived;

			_commandCommunication.Connect();
		}

		#endregion

		#region Connection event handlers

		// handles the connection changed event
		private void _commandCommunication_IsConnectedChanged(bool connected, string error)
		{
			LastError = error;
			Connected = connected;
			// Only stopping is done here; restarting the keepalive is left to the reply to
			// "keepalive enable".
			if (!connected) _keepalive.Enabled = false;
		}

		private void _commandCommunication_TCPDataReceived(string msg)
		{
			if (msg == null) return;

			ParseRead(msg);
		}
		#endregion

		#region Connection methods

		public void Connect()
		{
			// A second Connect while a communication object exists does nothing; Disconnect clears
			// the object so a new connection can be made.
			if (_commandCommunication == null)
			{
				Upgrading = false;
				LastError = "Connecting...";
				
				if (IsWan)
				{
					try
					{
						// The hostname may already be a literal address; otherwise the first
						// address from DNS is used. Any failure sets LastError and returns without
						// creating a connection.
						if(!IPAddress.TryParse(_hostname, out _ip))
						{
							IPHostEntry ipHost = Dns.GetHostEntry(_hostname);
							_ip = ipHost.AddressList[0];
						}
					}
					catch
					{
						LastError = string.Format("Unable to resolve hostname '{0}'.", _hostname);
						return;
					}
				}

				InitConnection();
			}
		}

		public void Upgrade()
		{
			// The flag set here makes Disconnect report "Upgrading..." instead of
			// "Disconnected...".
			Upgrading = true;
			Disconnect();
		}

		public void Disconnect()
		{
			// shutdown all
			if (_commandCommunication != null)
			{
				// Handlers are detached before the link is closed, so the closing link raises no
				// further events into this object.
				_commandCommunication.DataReceivedReady -= _commandCommunication_TCPDataReceived;
				_commandCommunication.IsConnectedChanged -= _commandCommunication_IsConnectedChanged;
				_commandCommunication.Disconnect();
				_commandCommunication = null;
				LastError = Upgrading ? "Upgrading..." : "Disconnected...";
				Connected = false;
			}
		}

		#endregion

		#region Public methods

		public event DeviceEventHandler OutputReload;
		public event DeviceEventHandler DeviceReady;

		#endregion

		#region Antenna Genius API

		// *******************************
		// Antenna Genius API
		// *******************************

		// TCP COMMANDS
		#region Init

		private void ParseRead(string s)
		{
			if (s.Length == 0) return;

			// Dispatch uses only the first character. 'T' and 'U' lines are accepted and dropped;
			// any other leading character is ignored.
			switch (s[0])
			{
				case 'R': // reply
					ParseReply(s);
					break;
				case 'S': // status
					ParseStatus(s);
					break;
				case 'V': // version
					ParseVersion(s);
					break;
				case 'M': // message
					ParseMessage(s);
					break;
				case 'T':
					break;
				case 'U':
					break;
			}
		}

		#region ParseReply

		/// <summary>
		/// Expects R&lt;seq&gt;|&lt;hex response&gt;|&lt;text&gt;[|&lt;message&gt;]. For
		/// "R12|0|band 1 x=1", seq is 12, the response value is 0 (success) and the text is "band 1
		/// x=1". The handler receives that third field; the optional fourth field is read but not
		/// passed on.
		/// </summary>
		private void ParseReply(string s)
		{
			// <-- R<SEQ>|<RESPONSE>|<MESSAGE>

			// We got a reply!  Should have "R<SEQ>|<MSG>" format
			string[] tokens = s.Split('|');

			if (tokens.Length < 3) // Not enough tokens 
			{
				Debug.WriteLine("FlexLib::Radio::ParseReply: Incomplete reply -- must have at least 3 tokens (" + s + ")");
				return;
			}

			if (tokens[0].Length < 2) // Not enough tokens
			{
				Debug.WriteLine("FlexLib::Radio::ParseReply: First reply token invalid -- min 2 chars (" + s + ")");
				return;
			}

			int seq;
			if (int.TryParse(tokens[0].Substring(1), out seq) == false)
			{
				Debug.WriteLine("FlexLib::Radio::ParseReply: Reply sequence invalid (" + s + ")");
				return;
			}

			uint resp_val;
			if (uint.TryParse(tokens[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out resp_val) == false)
			{
				Debug.WriteLine("FlexLib::Radio::ParseReply: Reply response number invalid (" + s + ")");
				return;
			}

			string resp_str = tokens[2];

			string msg = "";
			if (tokens.Length == 4) msg = tokens[3];

			Debug.WriteLine("ParseReply: " + seq + ": " + s);

			// find the reply handler
			ReplyHandler handler = null;
			// The handler is removed under the lock before it runs, so each registration fires at
			// most once. Running it outside the lock lets list handlers register themselves again
			// under the same number.
			lock (_replyTable)
			{
				if (_replyTable.ContainsKey(seq))
				{
					handler = (ReplyHandler)_replyTable[seq];
					_replyTable.Remove(seq);
				}
			}
			
			// is there a handler
			handler?.Invoke(seq, resp_val, resp_str);
		}
		#endregion

		#region ParseMessage
		private void ParseMessage(string s)
		{
			// <-- M<handle>|<text>
			// <-- M0x0004FE4B|message text

			// We got a radio message
			string[] tokens = s.Split('|');

			if (tokens.Length != 2)
			{
				Debug.WriteLine("ParseMessage: Invalid message -- min 2 tokens (" + s + ")");
				return;
			}

			uint msgNum;
			if (!StringHelper.TryParseInteger("0x" + tokens[0].Substring(1), out msgNum)) // not a valid status number
			{
				Debug.WriteLine("ParseMessage: Invalid message number (" + s + ")");
				return;
			}

			// Bits 24 and 25 of the parsed number select the severity. For a value of 0x02000005,
			// shifting right by 24 gives 0x02, and masking with 3 gives 2, which is Error.
			MessageSeverity severity = (MessageSeverity)((msgNum >> 24) & 0x03);

			MessageReceived?.Invoke(severity, tokens[1]);
		}

		public event MessageReceivedEventHandler MessageReceived;
		public delegate void MessageReceivedEventHandler(MessageSeverity severity, string msg);
		#endregion

		#region ParseStatus

		/// Objects : Status
		/// port, group, output, relay, antenna
		private void ParseStatus(string s)
		{
			// The text after '|' starts with an object keyword and an index. Each Substring offset
			// is the keyword length plus two spaces plus the index length, so for "port 3 x=1" the
			// offset is 6+1=7 and "x=1" is passed on.
			string[] tokens = s.Split('|');
			if (tokens.Length < 2)
			{
				Debug.WriteLine("ParseStatus: Invalid status -- min 2 tokens (" + s + ")");
				return;
			}

			Debug.WriteLine("ParseStatus: " + tokens[1]);
			Debug.Flush();

			string[] subTokens = tokens[1].Split(' ');
			int index;

			Port port;

			switch (subTokens[0])
			{
				case "port":
					if (!int.TryParse(subTokens[1], out index))
						return;
					port = FindPortByIndex(index);
					// Objects are created the first time their index appears in a status line;
					// only new ports raise PortAdded.
					if (port == null)
					{
						port = new Port(this) { Index = index };
						_ports.Add(port);
						PortAdded?.Invoke(port);
					}
					port.StatusUpdate(tokens[1].Substring(6 + subTokens[1].Length));
					break;
				case "group":
					if (int.TryParse(subTokens[1], out index))
					{
						var group = FindGroupByIndex(index);
						if (group == null)
						{
							group = new Group(this) { Index = index };
							_groups.Add(group);
						}
						group.StatusUpdate(tokens[1].Substring(7 + subTokens[1].Length));
					}
					break;
				case "output":
					if (int.TryParse(subTokens[1], out index))
					{
						var output = FindOutputByIndex(index);
						if (output == null)
						{
							output = new Output(this) { Index = index };
							_outputs.Add(output);
						}
						output.StatusUpdate(tokens[1].Substring(8 + subTokens[1].Length));
					}
					else if (subTokens[1] == "reload")
					{
						// A reload replaces all three relay arrays with 128 cleared bits before
						// listeners are told.
						_outputRX = new BitArray(128);
						_outputTX = new BitArray(128);
						_outputRelay = new BitArray(128);
						OutputReload?.Invoke(this);
					}
					break;
				case "relay":
					ParseRelay(tokens[1].Substring(6));
					break;
				case "antenna":
					if (subTokens[1] == "reload")
						GetAntennas();
					break;
				default:
					Debug.WriteLine("Radio::ParseStatus: Unparsed status (" + s + ")");
					break;
			}
		}
		#endregion

		private void ParseVersion(string s)
		{
			Debug.WriteLine("ParseVersion: " + s);

			// Matches "V<digits and dots> AG", optionally followed by " AUTH". The second group is
			// empty when AUTH is absent, so the device counts as authorized only when the line has
			// no AUTH marker.
			Match m = Regex.Match(s, @"V([\d\.]+)\sAG(?:\s(AUTH))?");
			if (m.Success)
			{
				Version.TryParse(m.Groups[1].Value, out _version);
				_authorized = string.IsNullOrEmpty(m.Groups[2].Value);

				MessageReceived?.Invoke(MessageSeverity.Info, "Connected on " + Version?.ToString());

				// An incompatible version disconnects and returns, so none of the subscription
				// requests are sent.
				if (!IsCompatable)
				{
					Disconnect();

					var v = Assembly.GetExecutingAssembly().GetName().Version;
					MessageReceived?.Invoke(MessageSeverity.Fatal, string.Format("Antenna Genius Utility (v{0}.{1}.{2}) is not compatable with installed firmware (v{3}.{4}.{5})!\n\nPlease upgrade firmware to v{3}.{4}.{5} or install Antenna Genius Utility v{0}.{1}.{2}", v.Major, v.Minor, v.Build, Version.Major, Version.Minor, Version.Build));

					return;
				}

				if (!_authorized)
				{
					if (!string.IsNullOrEmpty(StringHelper.Sanitize(_authCode)))
					{
						// With a stored code, startup pauses here; OnAuthResponse resumes it by
						// calling Subscribe if the device accepts the code.
						SendReplyCommand(OnAuthResponse, "auth code=" + _authCode);
						return;
					}
					else
					{
						MessageReceived?.Invoke(MessageSeverity.Fatal, "Authorization code required!");
					}
				}
			}
			else
			{
				Disconnect();
				MessageReceived?.Invoke(MessageSeverity.Fatal, "Not an Antenna Genius device!");
			}

			// Reached by every path that does not return above. While disconnected, the send
			// methods return 0 and register no handler, so nothing is queued.
			Subscribe();
		}

		private void Subscribe()
		{
			// The remaining requests run inside the info reply callback, so they are sent only
			// after "info get" has been answered.
			GetInfo(() => {
				GetBands();
				GetAntennas();
				GetConf();

				// the rest of our init is not authorization specific
				SendCommand("sub port all");
				SendCommand("sub relay");
				SendCommand("sub output");

				// This is the last request in the startup chain; its reply starts the timer and
				// raises DeviceReady.
				SendReplyCommand(OnKeepaliveEnabled, "keepalive enable");
			});
		}

		private void OnKeepaliveEnabled(int seq, uint resp_val, string s)
		{
			_keepalive.Enabled = true;
			DeviceReady?.Invoke(this);
		}

		/// <summary>
		/// Each recognized key replaces its whole bit array and raises a change. Values shorter
		/// than 32 characters are left-padded with '0' characters; longer values are passed on
		/// unchanged.
		/// </summary>
		private void ParseRelay(string s)
		{
			// <-- S<handle>|relay rx=RRRRRRRRRRRRRRRRRRRRRRRRRRRRRRRR tx=TTTTTTTTTTTTTTTTTTTTTTTTTTTTTTTT state=SSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSS
			// <-- S448A7208|relay rx=00000002050030A400000B1E0000008000000000 tx=0000000004000000140000034A001C0000000000 state=000002000700BADE0000034A001CB8DE2A48

			string[] tokens = s.Split(' ');

			foreach (string token in tokens)
			{
				// split it into it's key/value pair
				string[] pair = token.Split('=');
				if (pair.Length != 2) // check for correct syntax
				{
					Debug.WriteLine("Slice::StatusUpdate: Invalid key/value pair (" + token + ")");
					continue;
				}

				string key = pair[0];
				string value = pair[1];

				switch (key.ToLower())
				{
					case "tx":
						_outputTX = new BitArray(StringHelper.StringToByteArray(value.PadLeft(32, '0')));
						RaisePropertyChanged("OutputTX");
						break;
					case "rx":
						_outputRX = new BitArray(StringHelper.StringToByteArray(value.PadLeft(32, '0')));
						RaisePropertyChanged("OutputRX");
						break;
					case "state":
						_outputRelay = new BitArray(StringHelper.StringToByteArray(value.PadLeft(32, '0')));
						RaisePropertyChanged("OutputRelay");
						break;
				}
			}
		}
		#endregion

		#region Replies

		private void OnAuthResponse(int seq, uint resp_val, string s)
		{
			// Any nonzero response value is treated as rejection: the link is closed and no
			// subscriptions are sent.
			if (resp_val != 0)
			{
				Disconnect();
				MessageReceived?.Invoke(MessageSeverity.Fatal, "Authorization failed!\n\nPlease check remote code or re-configure remote authorization code from device's local network.");
				return;
			}

			Subscribe();
		}

		#endregion

		#region Command methods

		// ******************************************
		// Command Methods (commands sent to radio)
		// ******************************************
		#region SendCommand methods
		/// <summary>
		/// Gets a sequence number to use when sending command to radio
		/// </summary>
		/// <returns></returns>
		private int GetNextSeqNum()
		{
			// Sequence numbers cycle 1 to 254: at 254 the counter resets to 0 and the increment
			// yields 1. Zero is never produced here, so a return value of 0 from the send methods
			// means the command was not sent. The keepalive timer sends from its own thread, so
			// the check and the increment go under one lock.
			lock (_replyTable)
			{
				if (_cmdSequenceNumber == 254) _cmdSequenceNumber = 0;
				return Interlocked.Increment(ref _cmdSequenceNumber);
			}
		}

		//sends the command on the control channel
		internal int SendCommand(int seq_num, string s)
		{
			// Returns 0 without writing when there is no open channel; GetNextSeqNum never returns
			// 0, so a 0 result always means nothing was sent.
			if (_commandCommunication == null || !(_commandCommunication.Connected))
				return 0;

			// Any command containing "auth", such as the authorization code or the network
			// password, is hidden in the debug output.
			Debug.WriteLine("SendCommand: " + seq_num + ": " + (s.Contains("auth") ? "<redacted>" : s));

			if (!(s.EndsWith("\n") || s.EndsWith("\r"))) s += "\n";
			// The wire frame is "C<seq>|<command>" ending in a line break. For example, seq 7 and
			// "ping" write "C7|ping" followed by a newline.
			_commandCommunication.Write("C" + seq_num + "|" + s);

			return seq_num;
		}

		/// <summary>
		/// Sends the command to the radio and doesn't request a reply.
		/// </summary>
		/// <param name="s">The command to be sent, exclusive of the terminating <CR> character.</param>
		public int SendCommand(string s)
		{
			return SendCommand(GetNextSeqNum(), s);
		}

		/// <summary>
		/// Sends the formatted command to the radio and doesn't request a reply.
		/// </summary>
		/// <param name="args">The parsed arguments to be sent to the receiver</param>
		public int SendCommand(string format, params object[] args)
		{
			return SendCommand(GetNextSeqNum(), string.Format(format, args));
		}
		#endregion

		#region SendReplyCommand methods

		/// <summary>
		/// Sends the given command to the radio and fires the event handler when a reply is received
		/// </summary>
		/// <param name="s">The command to be sent</param>
		/// <param name="handler">The handler to be fired when a reply occurs</param>
		public int SendReplyCommand(int seq_num, ReplyHandler handler, string s)
		{
			// When disconnected, the sequence number has already been used but no handler is
			// stored, so no entry is left waiting.
			if (_commandCommunication == null || !(_commandCommunication.Connected))
				return 0;

			lock (_replyTable)
			{
				// The handler is stored before the command is written, so a fast reply always
				// finds it. Hashtable.Add throws if the number is already present.
				_replyTable.Add(seq_num, handler);
			}

			return SendCommand(seq_num, s);
		}

		/// <summary>
		/// Sends the command to the radio and registers the handler to be called
		/// with the associated reply when it is received
		/// </summary>
		/// <param name="handler">The handler to be associated with the reply</param>
		/// <param name="args">String representation of the arguments to the command</param>
		public int SendReplyCommand(ReplyHandler handler, string s)
		{
			return SendReplyCommand(GetNextSeqNum(), handler, s);
		}

		#endregion

		#region Init
		public void GetInfo(Action onUpdate = null)
		{
			// onUpdate runs after OnUpdateInfo whatever the response value, so the startup chain
			// continues even when the info request fails.
			SendReplyCommand((int seq, uint resp_val, string s) => { OnUpdateInfo(seq, resp_val, s); onUpdate?.Invoke(); }, "info get");
		}

		private void OnUpdateInfo(int seq, uint resp_val, string s)
		{
			if (resp_val != 0) return;

			// remove the first token
			string[] tokens = s.Split(' ').Skip(1).ToArray();

			// parse key/value pairs
			foreach (string token in tokens)
			{
				string[] pair = token.Split('=');
				if (pair.Length != 2) // check for correct syntax
				{
					Debug.WriteLine("Radio::UpdateInfo - Invalid token (" + token + ")");
					continue;
				}

				string key = pair[0];
				string value = pair[1].Trim(new char[] { '\\', '"' });

				switch (key)
				{
					case "v":
						// Version.Parse and DateTime.Parse throw on a malformed value, whereas the
						// port and antenna counts use TryParse and become 0.
						_version = Version.Parse(value);
						RaisePropertyChanged("Version");
						break;
					case "date":
						_versionDate = DateTime.Parse(value);
						RaisePropertyChanged("VersionDate");
						break;
					case "btl":
						_versionBootloader = Version.Parse(value);
						RaisePropertyChanged("VersionBootloader");
						break;
					case "hw":
						_versionHardware = Version.Parse(value);
						RaisePropertyChanged("VersionHardware");
						break;
					case "name":
						_name = value.Replace('_', ' ');
						RaisePropertyChanged("Name");
						break;
					case "serial":
						_serialNumber = value;
						RaisePropertyChanged("SerialNumber");
						break;
					case "ports":
						int.TryParse(value, out _portCount);
						RaisePropertyChanged("PortCount");
						break;
					case "antennas":
						int.TryParse(value, out _antennaCount);
						RaisePropertyChanged("AntennaCount");
						break;
					case "uptime":
						// Uptime arrives in seconds and is stored as an offset from
						// DateTime.MinValue, so 3661 reads as 01:01:01 on the first day.
						_uptime = DateTime.MinValue.AddSeconds(int.Parse(value));
						RaisePropertyChanged("Uptime");
						break;
				}
			}
		}

		public void GetFlex()
		{
			SendReplyCommand(OnFlexGet, "flex get 1");
			// The second entry is requested only when the device reports more than one port.
			if(PortCount > 1)
				SendReplyCommand(OnFlexGet, "flex get 2");
		}

		private void OnFlexGet(int seq, uint resp_val, string s)
		{
			if (resp_val != 0) return;

			var tokens = s.Split(' ');
			int index;
			if(int.TryParse(tokens[1], out index))
			{
				var flex = FindFlexByIndex(index);
				if (flex == null)
				{
					flex = new Flex(this) { Index = index };
					_flex.Add(flex);
				}
				// "flex " plus the index and a space gives the offset; for "flex 2 a=b" that is
				// 6+1=7, leaving "a=b".
				flex.StatusUpdate(s.Substring(6 + tokens[1].Length));
			}
		}

		public event BandListEventHandler BandListUpdated;

		private void GetBands()
		{
			SendReplyCommand(OnBandListReply, "band list");
		}

		private void OnBandListReply(int seq, uint resp_val, string s)
		{
			if (resp_val != 0) return;

			// The device answers a list request with several replies under the same sequence
			// number, ending with an empty one. Each non-empty reply re-registers this handler,
			// and the empty one raises BandListUpdated.
			if (!string.IsNullOrEmpty(s))
			{
				lock (_replyTable)
				{
					_replyTable.Add(seq, new ReplyHandler(OnBandListReply));
				}
			}
			else
			{
				BandListUpdated?.Invoke(this);
				return;
			}

			//band freq=15 band_name=OSCARS port=15 precheck=1 rxant=2 txant=2 complete=1

			int id;
			string[] tokens = s.Split(' ');
			if (int.TryParse(tokens[1], out id))
			{
				Band band = FindBandByIndex(id);
				if (band == null)
				{
					band = new Band(this) { Index = id };
					_bands.Add(band);
				}
				// For "band 15 x=1" the offset is 6+2=8, leaving "x=1".
				band.StatusUpdate(s.Substring(6 + tokens[1].Length));
			}
		}

		public Band FindBandByIndex(int index)
		{
			Band band = null;
			if (index >= 0)
			{
				lock (_bands)
					band = BandList.FirstOrDefault(it => it.Index == index);
			}
			return band;
		}

		public Flex FindFlexByIndex(int index)
		{
			Flex flex = null;
			if(index >= 0)
			{
				lock (_flex)
					flex = FlexList.FirstOrDefault(it => it.Index == index);
			}
			return flex;
		}

		public event DeviceEventHandler AntennaListUpdated;

		public void GetAntennas()
		{
			// The list is cleared before the request, so the replies rebuild it from scratch.
			AntennaList.Clear();
			SendReplyCommand(OnAntennaListReply, "antenna list");
		}

		private void OnAntennaListReply(int seq, uint resp_val, string s)
		{
			if (resp_val != 0) return;

			// Uses the same re-registration pattern as the band list; an empty reply ends the
			// sequence and raises AntennaListUpdated.
			if (!string.IsNullOrEmpty(s))
			{
				lock (_replyTable)
				{
					_replyTable.Add(seq, new ReplyHandler(OnAntennaListReply));
				}
			}
			else
			{
				AntennaListUpdated?.Invoke(this);
				return;
			}

			//antenna index=1 rxant=1 type=ANTENNA_TYPE_AUTO 
			//          rxA={ PRE=15 CONS=10 OSCARS=2 } 
			//          rxB={ PRE=15 CONS=10 OSCARS=2 } 
			//          tx={ PRE=15 CONS=10 OSCARS=2 } 
			//          names={ PRE="tx antenna" CONS="tx antenna" OSCARS="tx antenna" } 
			//          rxonly={ PRE=1 CONS=1 OSCARS=1 }

			int id;
			string[] tokens = s.Split(' ');
			if (int.TryParse(tokens[1], out id))
			{
				Antenna antenna = FindAntennaByIndex(id);
				if (antenna == null)
				{
					antenna = new Antenna(this) { Index = id };
					_antennas.Add(antenna);
				}
				// "antenna " is eight characters, so for "antenna 1 x=1" the offset is 9+1=10,
				// leaving "x=1".
				antenna.StatusUpdate(s.Substring(9 + tokens[1].Length));
			}
		}

		public Antenna FindAntennaByIndex(int index)
		{
			Antenna antenna = null;
			// Antenna indexes must be at least 1, while band, flex, group and output lookups
			// accept 0.
			if (index > 0)
			{
				lock (_antennas)
					antenna = AntennaList.FirstOrDefault(it => it.Index == index);
			}
			return antenna;
		}

		public void GetConf()
		{
			SendReplyCommand(OnConfGetReply, "conf get");
		}

		private void OnConfGetReply(int seq, uint resp_val, string s)
		{
			if (resp_val != 0) return;

			// remove the first token
			string[] tokens = s.Split(' ').Skip(1).ToArray();

			// parse key/value pairs
			foreach (string token in tokens)
			{
				string[] pair = token.Split('=');
				if (pair.Length != 2) // check for correct syntax
				{
					Debug.WriteLine("Radio::UpdateInfo - Invalid token (" + token + ")");
					continue;
				}

				string key = pair[0];
				string value = pair[1].Trim(new char[] { '\\', '"' });

				switch (key)
				{
					case "inband_port":
						// Fields are written directly rather than through the setters, so loading
						// the configuration sends no "conf set" command back.
						_inbandPort = int.Parse(value);
						RaisePropertyChanged("InbandPort");
						break;
					case "bandcheck":
						// Any positive number counts as enabled; int.Parse throws on text that is
						// not a number.
						_bandcheck = int.Parse(value) > 0;
						RaisePropertyChanged("Bandcheck");
						break;
				}
			}
		}

		public void InitConf()
		{
			SendReplyCommand(OnConfInitReply, "conf init");
		}

		private void OnConfInitReply(int seq, uint resp_val, string s)
		{
			if (resp_val != 0) return;

			// On success, the channel's Reconnect is called; the same happens after a successful
			// reboot.
			_commandCommunication.Reconnect();
		}

		public void GetNetwork(Action onReply = null)
		{
			// The callback runs whatever the response value; the first eight characters are
			// removed before parsing, which is the length of "network ".
			SendReplyCommand((int seq, uint resp_val, string s) => { _network.StatusUpdate(s.Substring(8)); onReply?.Invoke(); }, "network get");
		}

		public void SetNetwork(bool dhcp, string address, string netmask, string gateway, string password)
		{
			SendCommand("network set dhcp={0} address={1} netmask={2} gateway={3}", dhcp ? "1" : "0", address, netmask, gateway);
			// The password goes out as a separate command, and only when one is given, so an empty
			// value keeps the current setting.
			if (!string.IsNullOrEmpty(password))
			{
				SendCommand("network set auth={0}", StringHelper.Sanitize(password));
			}
		}

		public void GetStack()
		{
			// The response value is not checked; an empty reply is skipped, and any other reply
			// loses its first six characters.
			SendReplyCommand((int seq, uint resp_val, string s) => { if (s != "") { _stack.StatusUpdate(s.Substring(6)); } }, "stack get");
		}

		public void SetStack(bool inUse, string serial, int mode)
		{
			// A mode of 1 is sent as "1", and any other value as "0".
			SendCommand("stack set in_use={0} serial={1} mode={2}", inUse ? "1" : "0", serial, mode == 1 ? "1" : "0");
		}

		public void GetStackList()
		{
			_ag.Clear();
			SendReplyCommand(OnStackListResponse, "stack list");
		}

		public event DeviceEventHandler StackListUpdated;

		private void OnStackListResponse(int seq, uint resp_val, string s)
		{
			// valid responses
			// S94599126|AG serial=F.0000-0065 version=1.0.3 status=Available mode=Auto
			if (resp_val != 0) return;

			// Each non-empty reply adds a new AG entry with no check for duplicates, so the list
			// is emptied before each request; an empty reply raises StackListUpdated.
			if (!string.IsNullOrEmpty(s))
			{
				lock (_replyTable)
				{
					_replyTable.Add(seq, new ReplyHandler(OnStackListResponse));
				}
			}
			else
			{
				StackListUpdated?.Invoke(this);
				return;
			}

			var ag = new AG(this);
			_ag.Add(ag);
			ag.StatusUpdate(s.Substring(6));
		}

		public event PortEventHandler PortAdded;

		public Port FindPortByIndex(int index)
		{
			Port port = null;
			// Port indexes must be at least 1, which is why InbandPort maps 0 to null.
			if (index > 0)
			{
				lock(_ports)
					port = PortList.FirstOrDefault(it => it.Index == index);
			}
			return port;
		}

		public Group FindGroupByIndex(int index)
		{
			Group group = null;
			if (index >= 0)
			{
				lock (_groups)
					group = GroupList.FirstOrDefault(it => it.Index == index);
			}
			return group;
		}

		public Output FindOutputByIndex(int index)
		{
			Output output = null;
			if (index >= 0)
			{
				lock (_groups)
					output = OutputList.FirstOrDefault(it => it.Index == index);
			}
			return output;
		}

		public void InitOutputs()
		{
			// Groups and outputs are cleared before the device is asked to reinitialize, so later
			// status lines recreate them from scratch.
			lock (_groups)
			{
				_groups.Clear();
				_outputs.Clear();
				SendCommand("output init");
			}
		}

		public void GetFlexList()
		{
			_flexRadio.Clear();
			SendReplyCommand(OnFlexListResponse, "flex list");
		}

		public event DeviceEventHandler FlexListUpdated;

		private void OnFlexListResponse(int seq, uint resp_val, string s)
		{
			if (resp_val != 0) return;

			// Same re-registration pattern as the other list replies; each non-empty reply becomes
			// a new FlexRadio entry after its first five characters are removed.
			if (!string.IsNullOrEmpty(s))
			{
				lock (_replyTable)
				{
					_replyTable.Add(seq, new ReplyHandler(OnFlexListResponse));
				}
			}
			else
			{
				FlexListUpdated?.Invoke(this);
				return;
			}

			var flex = new FlexRadio(this);
			_flexRadio.Add(flex);
			flex.StatusUpdate(s.Substring(5));
		}

		public void Reboot()
		{
			SendReplyCommand(OnRebootReply, "reboot");
		}

		private void OnRebootReply(int seq, uint resp_val, string s)
		{
			if (resp_val != 0) return;

			_commandCommunication.Reconnect();
		}
		#endregion
		#endregion

		#endregion
	}
}
