using Flex.UiWpfFramework.Mvvm;
using System.Collections;
using System.Globalization;
using System.Linq;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// One output of a group, from "output" status lines. Mask and State hold 128 relays: bit n is
	/// relay n + 1.
	/// </summary>
	public class Output : ObservableObject
	{
		public Device Device { get; private set; }

		public int Index { get; internal set; }

		internal int GroupIndex { get { return _group; } }
		private int _group;

		public string Name { get { return _name; } }
		private string _name = "";

		public BitArray Mask { get { return _mask; } }
		private BitArray _mask = new BitArray(128);

		public BitArray State { get { return _state; } }
		private BitArray _state = new BitArray(128);

		public int Hotkey { get { return _hotkey; } }
		private int _hotkey;

		public bool ToggleRX { get { return _toggleRX; } }
		private bool _toggleRX;

		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				if (_isActive != value)
				{
					_isActive = value;
					Device.SendCommand("output set {0} active={1}", Index, value ? '1' : '0');
					RaisePropertyChanged("IsActive");
				}
			}
		}
		private bool _isActive;

		public Output(Device device)
		{
			Device = device;
		}

		/// <summary>
		/// Parses "group= name= mask= state= hotkey= trx= active=". Mask and state come as hex with
		/// the highest relays first and leading zeros left off, e.g. "201" is relays 1 and 10.
		/// </summary>
		public void StatusUpdate(string s)
		{
			foreach (var pair in StringHelper.KeyValuePairs(s, "Output::StatusUpdate"))
			{
				string value = pair.Value;
				switch (pair.Key)
				{
					case "group":
						int.TryParse(value, out _group);
						break;
					case "name":
						Set("Name", ref _name, value.Replace('_', ' '));
						break;
					case "mask":
						_mask = ParseRelays(value);
						RaisePropertyChanged("Mask");
						break;
					case "state":
						_state = ParseRelays(value);
						RaisePropertyChanged("State");
						break;
					case "hotkey":
						int hotkey;
						int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hotkey);
						Set("Hotkey", ref _hotkey, hotkey);
						break;
					case "trx":
						Set("ToggleRX", ref _toggleRX, value == "1");
						break;
					case "active":
						Set("IsActive", ref _isActive, value == "1");
						break;
				}
			}
		}

		private static BitArray ParseRelays(string hex)
		{
			byte[] bytes = StringHelper.StringToByteArray(hex.PadLeft(32, '0')).Reverse().ToArray();
			return new BitArray(bytes.Take(16).ToArray());
		}
	}
}
