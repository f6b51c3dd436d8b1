using Flex.UiWpfFramework.Mvvm;
using System.Globalization;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// One of the device's bands, from the "band list" reply; frequencies in MHz.
	/// </summary>
	public class Band : ObservableObject
	{
		public Device Device { get; private set; }

		public int Index { get; internal set; }

		public string Name { get { return _name; } }
		private string _name = "";

		public decimal FreqStart { get { return _freqStart; } }
		private decimal _freqStart;

		public decimal FreqStop { get { return _freqStop; } }
		private decimal _freqStop;

		public Band(Device device)
		{
			Device = device;
		}

		/// <summary>
		/// The local properties change even when the command is dropped because the device is
		/// disconnected.
		/// </summary>
		public void Configure(string name, decimal freqStart, decimal freqStop)
		{
			Set("Name", ref _name, name);
			Set("FreqStart", ref _freqStart, freqStart);
			Set("FreqStop", ref _freqStop, freqStop);
			// The invariant culture keeps a dot as the decimal separator, so 14.35 never goes out
			// as "14,35".
			Device.SendCommand(string.Format(CultureInfo.InvariantCulture, "band set {0} name={1} freq_start={2} freq_stop={3}", Index, name.Sanitize(), freqStart, freqStop));
		}

		/// <summary>
		/// Parses "name= freq_start= freq_stop=".
		/// </summary>
		public void StatusUpdate(string s)
		{
			foreach (var pair in StringHelper.KeyValuePairs(s, "Band::StatusUpdate"))
			{
				string value = pair.Value;
				decimal freq;
				// Parsed for every key. A value that doesn't parse becomes 0 MHz.
				decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out freq);
				switch (pair.Key)
				{
					case "name":
						Set("Name", ref _name, value.Replace('_', ' '));
						break;
					case "freq_start":
						Set("FreqStart", ref _freqStart, freq);
						break;
					case "freq_stop":
						Set("FreqStop", ref _freqStop, freq);
						break;
				}
			}
		}
	}
}
