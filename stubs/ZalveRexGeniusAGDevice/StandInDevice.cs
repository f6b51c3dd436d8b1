// Stand-in for the antenna switch device: its TCP command server on 127.0.0.1, one thread per
// session, and its UDP announcement to 127.0.0.1:9007 once a second.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZalveRex.Genius.AG.DeviceStandIn
{
	public partial class StandInDevice : IDisposable
	{
		private const int DiscoveryPort = 9007;

		private readonly StandInOptions _options;
		private readonly object _lock = new object();
		private readonly List<Session> _sessions = new List<Session>();
		private TcpListener _listener;
		private UdpClient _udp;
		private Timer _announce;
		private DateTime _started = DateTime.Now;

		/// <summary>The bound TCP port, once started.</summary>
		public int Port { get; private set; }

		public string Version { get; }

		public int SessionCount { get { lock (_lock) return _sessions.Count; } }

		public StandInDevice(StandInOptions options)
		{
			_options = options ?? new StandInOptions();
			var v = typeof(StandInDevice).Assembly.GetName().Version;
			Version = _options.Version ?? $"{v.Major}.{v.Minor}.{v.Build}";
			Reset();
		}

		public void Start()
		{
			_started = DateTime.Now;
			_listener = new TcpListener(IPAddress.Loopback, _options.Port);
			_listener.Start();
			Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
			var listener = _listener;
			new Thread(() => Accept(listener)) { IsBackground = true, Name = "Stand-in accept" }.Start();
			if (_options.Announce)
			{
				_udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
				_announce = new Timer(_ => Announce(), null, 0, 1000);
			}
		}

		public void Stop()
		{
			_announce?.Dispose();
			_announce = null;
			_udp?.Close();
			_udp = null;
			_listener?.Stop();
			CloseSessions();
		}

		public void Dispose()
		{
			Stop();
		}

		private void Announce()
		{
			string text;
			lock (_lock)
				text = $"AG ip=127.0.0.1 port={Port} v={Version} serial={Serial} name={Sanitize(Name)} ports={_ports.Count} antennas={_antennas.Count}";
			try
			{
				byte[] b = Encoding.UTF8.GetBytes(text);
				_udp?.Send(b, b.Length, new IPEndPoint(IPAddress.Loopback, DiscoveryPort));
			}
			catch (Exception)
			{
			}
		}

		private void Accept(TcpListener listener)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				new Thread(() => Serve(client)) { IsBackground = true, Name = "Stand-in session" }.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			var s = new Session(client, _options.RemoteCode == null);
			lock (_lock)
				_sessions.Add(s);
			s.Send("V" + Version + " AG" + (s.Authorized ? "" : " AUTH"));
			try
			{
				string line;
				while ((line = s.ReadLine()) != null)
				{
					// C<seq>|<command>; anything else has no sequence to answer under.
					int bar = line.IndexOf('|');
					if (line.Length < 2 || line[0] != 'C' || bar < 0)
						continue;
					string seq = line.Substring(1, bar - 1), cmd = line.Substring(bar + 1).Trim();
					if (s.Authorized && cmd.StartsWith("upgrade "))
					{
						if (!Upgrade(s, seq, cmd))
							break;
					}
					else
					{
						lock (_lock)
							Execute(s, seq, cmd);
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				lock (_lock)
					_sessions.Remove(s);
				s.Close();
			}
		}

		/// <summary>
		/// "upgrade size=N": N raw bytes follow the line. Returns false when the link closed first.
		/// </summary>
		private bool Upgrade(Session s, string seq, string cmd)
		{
			long size = -1;
			foreach (string t in cmd.Split(' '))
				if (t.StartsWith("size="))
					long.TryParse(t.Substring(5), out size);
			if (size < 0)
			{
				s.Send($"R{seq}|{ErrParam:X}|bad size");
				return true;
			}
			if (!s.ReadRaw(size))
				return false;
			lock (_lock)
			{
				UpgradeBytes = size;
				s.Send($"R{seq}|0|upgrade received {size} bytes");
				CloseSessions();
			}
			return true;
		}

		private void CloseSessions()
		{
			lock (_lock)
				foreach (var s in _sessions.ToArray())
					s.Close();
		}

		/// <summary>
		/// One TCP session. Lines are read from a byte buffer of its own, so the raw bytes of an
		/// upgrade that follow a line are not lost to the line reader.
		/// </summary>
		private sealed class Session
		{
			private static int _next;
			private readonly TcpClient _client;
			private readonly Stream _stream;
			private readonly byte[] _buf = new byte[4096];
			private int _pos, _len;

			public readonly string Handle = Interlocked.Increment(ref _next).ToString("X8");
			public bool Authorized, SubPorts, SubRelay, SubOutput;

			public Session(TcpClient client, bool authorized)
			{
				_client = client;
				_client.SendTimeout = 2000;
				_stream = client.GetStream();
				Authorized = authorized;
			}

			public void Send(string line)
			{
				byte[] b = Encoding.UTF8.GetBytes(line + "\n");
				lock (this)
				{
					try
					{
						_stream.Write(b, 0, b.Length);
					}
					catch (Exception)
					{
						Close();
					}
				}
			}

			public string ReadLine()
			{
				var line = new MemoryStream();
				while (true)
				{
					if (_pos == _len && !Fill())
						return null;
					byte c = _buf[_pos++];
					if (c == '\n')
						return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
					line.WriteByte(c);
				}
			}

			public bool ReadRaw(long count)
			{
				while (count > 0)
				{
					if (_pos == _len && !Fill())
						return false;
					int n = (int)Math.Min(count, _len - _pos);
					_pos += n;
					count -= n;
				}
				return true;
			}

			private bool Fill()
			{
				_pos = 0;
				_len = _stream.Read(_buf, 0, _buf.Length);
				return _len > 0;
			}

			public void Close()
			{
				try
				{
					_client.Close();
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
