using Flex.UiWpfFramework.Mvvm;
using System;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// One radio port of the device, kept current by "port" status lines.
	/// </summary>
	public class Port : ObservableObject
	{
		public Device Device { get; private set; }

		public int Index { get; internal set; }

		public bool Auto { get { return _auto; } }
		private bool _auto;

		/// <summary>
		/// The source in force. Setting AUTO keeps it and sets Auto; any other source clears Auto.
		/// </summary>
		public PortBandSourceType Source
		{
			get { return _source; }
			set
			{
				bool auto = value == PortBandSourceType.AUTO;
				// With Auto on and Source FLEX, choosing FLEX still sends, because the command is
				// what turns Auto off.
				if (auto ? !_auto : (_source != value || _auto))
				{
					// The enum is formatted by name, e.g. "source=FLEX".
					Device.SendCommand("port set {0} source={1}", Index, value);
					Set("Auto", ref _auto, auto);
					if (!auto)
						Set("Source", ref _source, value);
				}
			}
		}
		private PortBandSourceType _source;

		public PortBandType Band
		{
			get { return _band; }
			set
			{
				// The field is written before the send, so an equal value coming back in a status
				// line raises nothing.
				if (_band != value)
				{
					_band = value;
					// Sent as a number, e.g. BAND_3 gives "band=3".
					Device.SendCommand("port set {0} band={1}", Index, (int)value);
					RaisePropertyChanged("Band");
				}
			}
		}
		private PortBandType _band;

		public int RXAnt
		{
			get { return _rxAnt; }
			set
			{
				if (_rxAnt != value)
				{
					_rxAnt = value;
					Device.SendCommand("port set {0} rxant={1}", Index, value);
					RaisePropertyChanged("RXAnt");
				}
			}
		}
		private int _rxAnt;

		public int TXAnt
		{
			get { return _txAnt; }
			set
			{
				if (_txAnt != value)
				{
					_txAnt = value;
					Device.SendCommand("port set {0} txant={1}", Index, value);
					RaisePropertyChanged("TXAnt");
				}
			}
		}
		private int _txAnt;

		public bool TX { get { return _tx; } }
		private bool _tx;

		public bool Inband { get { return _inband; } }
		private bool _inband;

		public bool Inhibit { get { return _inhibit; } }
		private bool _inhibit;

		/// <summary>
		/// Radio frequency in Hz, reported for a FLEX source.
		/// </summary>
		public long Freq { get { return _freq; } }
		private long _freq;

		public string Nickname { get { return _nickname; } }
		/// <summary>
		/// Starts null, unlike the other strings, until a status line carries a nickname.
		/// </summary>
		private string _nickname;

		public Port(Device device)
		{
			Device = device;
		}

		/// <summary>
		/// Parses "auto= source= band= rxant= txant= tx= inband= inhibit= freq= nickname=" and raises
		/// PropertyChanged for each value that changed.
		/// </summary>
		public void StatusUpdate(string s)
		{
			foreach (var pair in StringHelper.KeyValuePairs(s, "Port::StatusUpdate"))
			{
				string value = pair.Value;
				int number;
				switch (pair.Key)
				{
					case "auto":
						Set("Auto", ref _auto, value == "1");
						break;
					case "source":
						PortBandSourceType source;
						if (Enum.TryParse(value, out source))
							Set("Source", ref _source, source);
						break;
					case "band":
						if (int.TryParse(value, out number))
							Set("Band", ref _band, (PortBandType)number);
						break;
					case "rxant":
						if (int.TryParse(value, out number))
							Set("RXAnt", ref _rxAnt, number);
						break;
					case "txant":
						if (int.TryParse(value, out number))
							Set("TXAnt", ref _txAnt, number);
						break;
					case "tx":
						Set("TX", ref _tx, value == "1");
						break;
					case "inband":
						Set("Inband", ref _inband, value == "1");
						break;
					case "inhibit":
						Set("Inhibit", ref _inhibit, value == "1");
						break;
					case "freq":
						long freq;
						if (long.TryParse(value, out freq))
							Set("Freq", ref _freq, freq);
						break;
					case "nickname":
						Set("Nickname", ref _nickname, value.Replace('_', ' '));
						break;
				}
			}
		}
	}
}
