// Stand-in for the antenna switch device: its state, the commands it serves, the status lines
// it sends to subscribed sessions and the radio-side input. All runs under the device lock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ZalveRex.Genius.AG.DeviceStandIn
{
	public partial class StandInDevice
	{
		private const uint ErrUnknown = 0x50000001, ErrParam = 0x50000002, ErrAuth = 0x50000003;
		private static readonly string[] Sources = { "AUTO", "FLEX", "LAN", "BCD", "P2P", "MANUAL", "TCI", "BUSY" };

		private readonly List<StandInPort> _ports = new List<StandInPort>();
		private readonly List<StandInAntenna> _antennas = new List<StandInAntenna>();
		private readonly List<StandInBand> _bands = new List<StandInBand>();
		private readonly List<StandInGroup> _groups = new List<StandInGroup>();
		private readonly List<StandInOutput> _outputs = new List<StandInOutput>();
		private readonly List<StandInFlexLink> _flex = new List<StandInFlexLink>();
		private List<(string Serial, string Nickname)> _radios;
		private List<(string Serial, string Version, string Status, string Mode)> _peers;
		private uint _messages;

		public string Name { get; private set; }
		public string Serial { get; private set; }
		public string Date { get; } = "2024-06-01";
		public string Bootloader { get; } = "1.0.0";
		public string Hardware { get; } = "1.0";
		public int InbandPort { get; private set; }
		public bool Bandcheck { get; private set; }
		/// <summary>Relay states: bit n = relay n + 1.</summary>
		public UInt128 Relays { get; private set; }
		public StandInNetwork Network { get; private set; }
		public StandInStack Stack { get; private set; }
		public long UpgradeBytes { get; private set; }
		public IReadOnlyList<StandInPort> Ports => _ports;
		public IReadOnlyList<StandInAntenna> Antennas => _antennas;
		public IReadOnlyList<StandInBand> Bands => _bands;
		public IReadOnlyList<StandInGroup> Groups => _groups;
		public IReadOnlyList<StandInOutput> Outputs => _outputs;
		public IReadOnlyList<StandInFlexLink> FlexLinks => _flex;

		/// <summary>Factory defaults (also "conf init").</summary>
		private void Reset()
		{
			Name = "AG Stand-in";
			Serial = "AG-STANDIN-01";
			InbandPort = 0;
			Bandcheck = false;
			Relays = 0;
			_ports.Clear();
			_ports.Add(new StandInPort { Index = 1, Source = "MANUAL", Band = 5, RxAnt = 5, TxAnt = 5 });
			_ports.Add(new StandInPort { Index = 2, Source = "MANUAL", Band = 3, RxAnt = 2, TxAnt = 2 });
			string[] names = { "None", "160m", "80m", "40m", "30m", "20m", "17m", "15m", "12m", "10m", "6m" };
			decimal[] start = { 0, 1.8m, 3.5m, 7.0m, 10.1m, 14.0m, 18.068m, 21.0m, 24.89m, 28.0m, 50.0m };
			decimal[] stop = { 0, 2.0m, 4.0m, 7.3m, 10.15m, 14.35m, 18.168m, 21.45m, 24.99m, 29.7m, 54.0m };
			_bands.Clear();
			for (int i = 0; i < 16; i++)
				_bands.Add(new StandInBand { Index = i, Name = i < names.Length ? names[i] : "", Start = i < names.Length ? start[i] : 0, Stop = i < names.Length ? stop[i] : 0 });
			// Band masks: 160/80, 40, 40-10, 20/15/10, 20, 6, 160-6, and a receive-only 160-6.
			ushort[] masks = { 0x6, 0x8, 0x3F8, 0x2A0, 0x20, 0x400, 0x7FE, 0x7FE };
			_antennas.Clear();
			for (int i = 0; i < masks.Length; i++)
				_antennas.Add(new StandInAntenna { Index = i + 1, Name = "Antenna " + (i + 1), Rx = masks[i], Tx = i == 7 ? (ushort)0 : masks[i] });
			_groups.Clear();
			_groups.Add(new StandInGroup { Index = 1, Name = "Beverages", Mode = "ANT", Antenna = 8, AllowNone = true });
			_outputs.Clear();
			_outputs.Add(new StandInOutput { Index = 1, Group = 1, Name = "North", Mask = 3, State = 1 });
			_outputs.Add(new StandInOutput { Index = 2, Group = 1, Name = "South", Mask = 3, State = 2 });
			_flex.Clear();
			_flex.Add(new StandInFlexLink { Index = 1, Antenna = "ANT1", Ptt = "TX1" });
			_flex.Add(new StandInFlexLink { Index = 2, Antenna = "ANT2", Ptt = "TX2" });
			Network = new StandInNetwork { Dhcp = true, Address = "127.0.0.1", Netmask = "255.0.0.0", Gateway = "127.0.0.1", Auth = _options.RemoteCode ?? "" };
			Stack = new StandInStack();
			_radios = _options.Radios.ToList();
			_peers = _options.Peers.ToList();
		}

		private void Execute(Session s, string seq, string cmd)
		{
			string[] w = cmd.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			var kv = new Dictionary<string, string>();
			foreach (string t in w)
				if (t.IndexOf('=') > 0)
					kv[t.Substring(0, t.IndexOf('='))] = t.Substring(t.IndexOf('=') + 1);
			void Reply(string text = "", uint code = 0) => s.Send($"R{seq}|{code:X}|{text}");
			int Idx() => int.Parse(w[2], CultureInfo.InvariantCulture);
			string key = w.Length == 0 ? "" : w.Length > 1 && !w[1].Contains('=') ? w[0] + " " + w[1] : w[0];

			if (!s.Authorized && key != "auth")
			{
				Reply("not authorized", ErrAuth);
				return;
			}
			try
			{
				switch (key)
				{
					case "auth":
						bool ok = kv.TryGetValue("code", out string code) && code == Network.Auth;
						s.Authorized |= ok;
						Reply(ok ? "" : "wrong code", ok ? 0 : ErrAuth);
						break;
					case "info get":
						Reply($"info v={Version} date={Date} btl={Bootloader} hw={Hardware} name={Sanitize(Name)} serial={Serial} ports={_ports.Count} antennas={_antennas.Count} uptime={(int)(DateTime.Now - _started).TotalSeconds}");
						break;
					case "band list":
						foreach (var b in _bands)
							Reply(string.Format(CultureInfo.InvariantCulture, "band {0} name={1} freq_start={2} freq_stop={3}", b.Index, Sanitize(b.Name), b.Start, b.Stop));
						Reply();
						break;
					case "band set":
						var band = _bands[Idx()];
						if (kv.TryGetValue("name", out string v)) band.Name = Unsanitize(v);
						if (kv.TryGetValue("freq_start", out v)) band.Start = decimal.Parse(v, NumberStyles.Number, CultureInfo.InvariantCulture);
						if (kv.TryGetValue("freq_stop", out v)) band.Stop = decimal.Parse(v, NumberStyles.Number, CultureInfo.InvariantCulture);
						Reply();
						break;
					case "antenna list":
						foreach (var a in _antennas)
							Reply($"antenna {a.Index} name={Sanitize(a.Name)} tx={a.Tx:X} rx={a.Rx:X} inband={a.Inband:X} hotkey={a.Hotkey:X}");
						Reply();
						break;
					case "antenna set":
						var ant = _antennas[Idx() - 1];
						if (kv.TryGetValue("name", out v)) ant.Name = Unsanitize(v);
						if (kv.TryGetValue("tx", out v)) ant.Tx = ushort.Parse(v, NumberStyles.HexNumber);
						if (kv.TryGetValue("rx", out v)) ant.Rx = ushort.Parse(v, NumberStyles.HexNumber);
						if (kv.TryGetValue("inband", out v)) ant.Inband = ushort.Parse(v, NumberStyles.HexNumber);
						if (kv.TryGetValue("hotkey", out v)) ant.Hotkey = int.Parse(v, NumberStyles.HexNumber);
						Reply();
						Status(x => x.SubPorts, "antenna reload");
						break;
					case "conf get":
						Reply($"conf inband_port={InbandPort} bandcheck={Bit(Bandcheck)}");
						break;
					case "conf set":
						if (kv.TryGetValue("name", out v)) Name = Unsanitize(v);
						if (kv.TryGetValue("inband_port", out v)) InbandPort = int.Parse(v);
						if (kv.TryGetValue("bandcheck", out v)) Bandcheck = int.Parse(v) > 0;
						Reply();
						PortChanged(0);
						break;
					case "conf init":
						Reset();
						Reply();
						Status(x => x.SubPorts, "antenna reload");
						Status(x => x.SubOutput, "output reload");
						foreach (var p in _ports)
							PortChanged(p.Index);
						Status(x => x.SubRelay, RelayLine());
						break;
					case "sub port":
						s.SubPorts = true;
						Reply();
						foreach (var p in _ports)
							s.Send($"S{s.Handle}|{PortLine(p)}");
						break;
					case "sub relay":
						s.SubRelay = true;
						Reply();
						s.Send($"S{s.Handle}|{RelayLine()}");
						break;
					case "sub output":
						s.SubOutput = true;
						Reply();
						foreach (var g in _groups)
							s.Send($"S{s.Handle}|{GroupLine(g)}");
						foreach (var o in _outputs)
							s.Send($"S{s.Handle}|{OutputLine(o)}");
						break;
					case "port set":
						var port = _ports[Idx() - 1];
						if (kv.TryGetValue("source", out v))
						{
							Check(Sources.Contains(v));
							port.Auto = v == "AUTO";
							if (!port.Auto) port.Source = v;
						}
						if (kv.TryGetValue("band", out v)) port.Band = Range(v, 15);
						if (kv.TryGetValue("rxant", out v)) port.RxAnt = Range(v, _antennas.Count);
						if (kv.TryGetValue("txant", out v)) port.TxAnt = Range(v, _antennas.Count);
						Reply();
						PortChanged(port.Index);
						break;
					case "group set":
						int gi = Idx();
						var group = _groups.Find(x => x.Index == gi) ?? new StandInGroup { Index = gi };
						if (kv.TryGetValue("name", out v)) group.Name = Unsanitize(v);
						if (kv.TryGetValue("mode", out v)) group.Mode = v == "ANT" || v == "BAND" ? v : throw new FormatException();
						if (kv.TryGetValue("antenna", out v)) group.Antenna = int.Parse(v);
						if (kv.TryGetValue("bands", out v)) group.Bands = v == "" ? (ushort)0 : ushort.Parse(v, NumberStyles.HexNumber);
						if (kv.TryGetValue("allow_none", out v)) group.AllowNone = v == "1";
						if (!_groups.Contains(group)) _groups.Add(group);
						Reply();
						Status(x => x.SubOutput, GroupLine(group));
						break;
					case "output set":
						int oi = Idx();
						var output = _outputs.Find(x => x.Index == oi);
						Check(output != null || kv.Keys.Any(k => k != "active"));
						output ??= new StandInOutput { Index = oi };
						if (kv.TryGetValue("group", out v)) output.Group = int.Parse(v);
						if (kv.TryGetValue("name", out v)) output.Name = Unsanitize(v);
						if (kv.TryGetValue("mask", out v)) output.Mask = ParseHex(v);
						if (kv.TryGetValue("state", out v)) output.State = ParseHex(v);
						if (kv.TryGetValue("hotkey", out v)) output.Hotkey = (uint)ParseHex(v);
						if (kv.TryGetValue("trx", out v)) output.Trx = v == "1";
						if (!_outputs.Contains(output)) _outputs.Add(output);
						Reply();
						if (kv.TryGetValue("active", out v))
							SetActive(output, v == "1");
						else
							Status(x => x.SubOutput, OutputLine(output));
						break;
					case "output init":
						_groups.Clear();
						_outputs.Clear();
						Relays = 0;
						Reply();
						Status(x => x.SubOutput, "output reload");
						break;
					case "network get":
						Reply($"network dhcp={Bit(Network.Dhcp)} address={Network.Address} netmask={Network.Netmask} gateway={Network.Gateway} auth={Sanitize(Network.Auth)}");
						break;
					case "network set":
						if (kv.TryGetValue("dhcp", out v)) Network.Dhcp = v == "1";
						if (kv.TryGetValue("address", out v)) Network.Address = v;
						if (kv.TryGetValue("netmask", out v)) Network.Netmask = v;
						if (kv.TryGetValue("gateway", out v)) Network.Gateway = v;
						if (kv.TryGetValue("auth", out v)) Network.Auth = v;
						Reply();
						break;
					case "stack get":
						Reply($"stack in_use={Bit(Stack.InUse)} serial={Sanitize(Stack.Serial)} mode={Stack.Mode}");
						break;
					case "stack set":
						if (kv.TryGetValue("in_use", out v)) Stack.InUse = v == "1";
						if (kv.TryGetValue("serial", out v)) Stack.Serial = v;
						if (kv.TryGetValue("mode", out v)) Stack.Mode = int.Parse(v);
						Reply();
						break;
					case "stack list":
						foreach (var peer in _peers)
							Reply($"stack serial={Sanitize(peer.Serial)} version={Sanitize(peer.Version)} status={Sanitize(peer.Status)} mode={Sanitize(peer.Mode)}");
						Reply();
						break;
					case "flex list":
						foreach (var r in _radios)
							Reply($"flex serial={Sanitize(r.Serial)} nickname={Sanitize(r.Nickname)}");
						Reply();
						break;
					case "flex get":
						var link = _flex[Idx() - 1];
						Reply($"flex {link.Index} serial={Sanitize(link.Serial)} antenna={Sanitize(link.Antenna)} ptt={Sanitize(link.Ptt)}");
						break;
					case "flex set":
						link = _flex[Idx() - 1];
						if (kv.TryGetValue("serial", out v)) link.Serial = v;
						if (kv.TryGetValue("antenna", out v)) link.Antenna = v;
						if (kv.TryGetValue("ptt", out v)) link.Ptt = v;
						Reply();
						PortChanged(link.Index);
						break;
					case "keepalive enable":
					case "ping":
						Reply();
						break;
					case "reboot":
						Reply();
						CloseSessions();
						break;
					default:
						Reply("unknown command", ErrUnknown);
						break;
				}
			}
			catch (Exception)
			{
				Reply("bad parameter", ErrParam);
			}
		}

		/// <summary>
		/// One radio-side line: "tx|freq|band|inhibit port value" or "message severity text".
		/// Returns false for a line it does not understand.
		/// </summary>
		public bool Input(string line)
		{
			string[] w = (line ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length < 3)
				return false;
			lock (_lock)
			{
				try
				{
					if (w[0] == "message")
					{
						uint severity = uint.Parse(w[1]);
						Check(severity <= 3);
						string text = $"M{(severity << 24) | (++_messages & 0xFFFFFF):X8}|{w[2].Replace('|', ' ')}";
						foreach (var x in _sessions)
							x.Send(text);
						return true;
					}
					var p = _ports[int.Parse(w[1]) - 1];
					long value = long.Parse(w[2]);
					switch (w[0])
					{
						case "tx":
							p.Tx = value == 1;
							break;
						case "inhibit":
							p.Inhibit = value == 1;
							break;
						case "freq":
							p.Freq = value;
							if (p.Source == "FLEX")
								p.Band = _bands.FirstOrDefault(b => b.Index > 0 && b.Stop > 0 && b.Start * 1000000 <= value && value <= b.Stop * 1000000)?.Index ?? 0;
							break;
						case "band":
							Check(value >= 0 && value <= 15);
							if (p.Source != "FLEX" && p.Source != "MANUAL")
								p.Band = (int)value;
							break;
						default:
							return false;
					}
					PortChanged(p.Index);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Sends the line of the port given (0 for none) and of every port whose in-band state
		/// changed: a port is in-band when it is the in-band port and both ports share its band.
		/// </summary>
		private void PortChanged(int index)
		{
			foreach (var p in _ports)
			{
				bool inband = InbandPort == p.Index && p.Band != 0 && _ports.All(o => o.Band == p.Band);
				if (inband != p.Inband || p.Index == index)
				{
					p.Inband = inband;
					Status(x => x.SubPorts, PortLine(p));
				}
			}
		}

		/// <summary>
		/// Activating an output deactivates the others of its group, then sets the relays of its
		/// mask to its state; deactivating turns the relays of its mask off.
		/// </summary>
		private void SetActive(StandInOutput output, bool active)
		{
			var others = _outputs.Where(o => o != output && o.Group == output.Group).ToList();
			if (active)
				foreach (var o in others.Where(o => o.Active))
				{
					o.Active = false;
					Relays &= ~o.Mask;
				}
			output.Active = active;
			Relays = (Relays & ~output.Mask) | (active ? output.State & output.Mask : 0);
			Status(x => x.SubOutput, OutputLine(output));
			foreach (var o in others)
				Status(x => x.SubOutput, OutputLine(o));
			Status(x => x.SubRelay, RelayLine());
		}

		private void Status(Func<Session, bool> subscribed, string text)
		{
			foreach (var s in _sessions)
				if (subscribed(s))
					s.Send($"S{s.Handle}|{text}");
		}

		private string PortLine(StandInPort p)
		{
			string serial = _flex[p.Index - 1].Serial;
			string nickname = _radios.FirstOrDefault(r => serial != "" && r.Serial == serial).Nickname;
			return $"port {p.Index} auto={Bit(p.Auto)} source={p.Source} band={p.Band} rxant={p.RxAnt} txant={p.TxAnt} tx={Bit(p.Tx)} inband={Bit(p.Inband)} inhibit={Bit(p.Inhibit)} freq={p.Freq} nickname={Sanitize(nickname)}";
		}

		private static string GroupLine(StandInGroup g)
		{
			return $"group {g.Index} name={Sanitize(g.Name)} mode={g.Mode} antenna={g.Antenna} bands={g.Bands:X} allow_none={Bit(g.AllowNone)}";
		}

		private static string OutputLine(StandInOutput o)
		{
			return $"output {o.Index} group={o.Group} name={Sanitize(o.Name)} mask={Hex(o.Mask)} state={Hex(o.State)} hotkey={Hex(o.Hotkey)} trx={Bit(o.Trx)} active={Bit(o.Active)}";
		}

		/// <summary>Relays as 16 bytes, relays 1-8 first, low bit first; rx and tx follow the state.</summary>
		private string RelayLine()
		{
			var sb = new StringBuilder();
			for (int i = 0; i < 16; i++)
				sb.Append(((byte)(Relays >> (8 * i))).ToString("X2"));
			return $"relay rx={sb} tx={sb} state={sb}";
		}

		/// <summary>Big-endian hex with leading zeros left off, empty for zero (the utility's ToHex form).</summary>
		private static string Hex(UInt128 v)
		{
			return v == 0 ? "" : v.ToString("X");
		}

		private static UInt128 ParseHex(string s)
		{
			return s == "" ? 0 : UInt128.Parse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		}

		private static int Range(string s, int max)
		{
			int n = int.Parse(s, CultureInfo.InvariantCulture);
			Check(n >= 0 && n <= max);
			return n;
		}

		private static void Check(bool ok)
		{
			if (!ok)
				throw new ArgumentException();
		}

		private static char Bit(bool b)
		{
			return b ? '1' : '0';
		}

		/// <summary>One token: whitespace becomes '_'; '=', '|' and control characters are dropped.</summary>
		private static string Sanitize(string s)
		{
			var sb = new StringBuilder();
			foreach (char c in s ?? "")
				if (char.IsWhiteSpace(c))
					sb.Append('_');
				else if (c != '=' && c != '|' && !char.IsControl(c))
					sb.Append(c);
			return sb.ToString();
		}

		private static string Unsanitize(string s)
		{
			return s.Replace('_', ' ');
		}
	}
}
