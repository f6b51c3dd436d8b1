// Stand-in for the antenna switch device: the parts of its state, kept in memory. Tests read them
// to see that a command reached the device; only the device changes them.
using System;
using System.Collections.Generic;

namespace ZalveRex.Genius.AG.DeviceStandIn
{
	/// <summary>
	/// What the stand-in is started with. Radios and Peers are what "flex list" and "stack list" report.
	/// </summary>
	public class StandInOptions
	{
		public int Port;            // 0 picks a free port
		public string Version;      // null: this assembly's version
		public string RemoteCode;   // null: sessions need no authentication
		public List<(string Serial, string Nickname)> Radios = new List<(string, string)>();
		public List<(string Serial, string Version, string Status, string Mode)> Peers = new List<(string, string, string, string)>();
		public bool Announce = true;
	}

	public class StandInPort
	{
		public int Index { get; internal set; }
		public bool Auto { get; internal set; }
		public string Source { get; internal set; }  // AUTO FLEX LAN BCD P2P MANUAL TCI BUSY
		public int Band { get; internal set; }
		public int RxAnt { get; internal set; }
		public int TxAnt { get; internal set; }
		public bool Tx { get; internal set; }
		public bool Inband { get; internal set; }
		public bool Inhibit { get; internal set; }
		public long Freq { get; internal set; }      // Hz
	}

	public class StandInAntenna
	{
		public int Index { get; internal set; }
		public string Name { get; internal set; }
		public ushort Tx { get; internal set; }      // bit n = band n
		public ushort Rx { get; internal set; }
		public ushort Inband { get; internal set; }
		public int Hotkey { get; internal set; }
	}

	public class StandInBand
	{
		public int Index { get; internal set; }
		public string Name { get; internal set; }
		public decimal Start { get; internal set; }  // MHz
		public decimal Stop { get; internal set; }
	}

	public class StandInGroup
	{
		public int Index { get; internal set; }
		public string Name { get; internal set; } = "";
		public string Mode { get; internal set; } = "BAND";  // BAND or ANT
		public int Antenna { get; internal set; }
		public ushort Bands { get; internal set; }
		public bool AllowNone { get; internal set; }
	}

	public class StandInOutput
	{
		public int Index { get; internal set; }
		public int Group { get; internal set; }
		public string Name { get; internal set; } = "";
		public UInt128 Mask { get; internal set; }   // bit n = relay n + 1
		public UInt128 State { get; internal set; }
		public uint Hotkey { get; internal set; }
		public bool Trx { get; internal set; }
		public bool Active { get; internal set; }
	}

	/// <summary>A port's radio link ("flex get/set").</summary>
	public class StandInFlexLink
	{
		public int Index { get; internal set; }
		public string Serial { get; internal set; } = "";
		public string Antenna { get; internal set; } = "";
		public string Ptt { get; internal set; } = "";
	}

	public class StandInNetwork
	{
		public bool Dhcp { get; internal set; }
		public string Address { get; internal set; }
		public string Netmask { get; internal set; }
		public string Gateway { get; internal set; }
		public string Auth { get; internal set; }
	}

	public class StandInStack
	{
		public bool InUse { get; internal set; }
		public string Serial { get; internal set; } = "";
		public int Mode { get; internal set; }
	}
}
