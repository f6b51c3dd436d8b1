using Flex.UiWpfFramework.Mvvm;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// The radio link of one port, from "flex get": which radio, antenna and PTT it follows.
	/// </summary>
	public class Flex : ObservableObject
	{
		public Device Device { get; private set; }

		/// <summary>
		/// Sent as the flex number in "flex set".
		/// </summary>
		public int Index { get; internal set; }

		public string Serial { get { return _serial; } }
		private string _serial = "";

		public string Antenna { get { return _antenna; } }
		private string _antenna = "";

		public string PTT { get { return _ptt; } }
		private string _ptt = "";

		public Flex(Device device)
		{
			Device = device;
		}

		/// <summary>
		/// Local values keep the text as given, while the command carries the sanitized form, so
		/// the two can differ until the next status line.
		/// </summary>
		public void Configure(string serial, string antenna, string ptt)
		{
			Set("Serial", ref _serial, serial);
			Set("Antenna", ref _antenna, antenna);
			Set("PTT", ref _ptt, ptt);
			Device.SendCommand("flex set {0} serial={1} antenna={2} ptt={3}", Index, serial.Sanitize(), antenna.Sanitize(), ptt.Sanitize());
		}

		/// <summary>
		/// Parses "serial= antenna= ptt=".
		/// </summary>
		public void StatusUpdate(string s)
		{
			foreach (var pair in StringHelper.KeyValuePairs(s, "Flex::StatusUpdate"))
			{
				switch (pair.Key)
				{
					case "serial":
						Set("Serial", ref _serial, pair.Value);
						break;
					case "antenna":
						Set("Antenna", ref _antenna, pair.Value);
						break;
					case "ptt":
						Set("PTT", ref _ptt, pair.Value);
						break;
				}
			}
		}
	}
}
