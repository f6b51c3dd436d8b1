using Flex.UiWpfFramework.Mvvm;
using System.Globalization;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// One antenna of the device, from the "antenna list" reply. RX, TX and Inband are band masks:
	/// bit n stands for band n.
	/// </summary>
	public class Antenna : ObservableObject
	{
		public Device Device { get; private set; }

		public int Index { get; internal set; }

		public string Name { get { return _name; } }
		private string _name = "";

		public ushort RX { get { return _rx; } }
		private ushort _rx;

		public ushort TX { get { return _tx; } }
		private ushort _tx;

		public ushort Inband { get { return _inband; } }
		private ushort _inband;

		public int Hotkey { get { return _hotkey; } }
		private int _hotkey;

		public Antenna(Device device)
		{
			Device = device;
		}

		/// <summary>
		/// True when the port's band is in the RX or TX mask, and the antenna's in-band bit for that
		/// band matches the port's in-band mode.
		/// </summary>
		public bool IsAvailable(Port port)
		{
			int mask = 0x01 << (int)port.Band;
			return ((RX & mask) > 0 || (TX & mask) > 0) && (!(port.Inband || (Inband & mask) != 0) || port.Inband && (Inband & mask) > 0);
		}

		public void Configure(string name, ushort tx, ushort rx, ushort inband, int hotkey)
		{
			Set("Name", ref _name, name);
			Set("TX", ref _tx, tx);
			Set("RX", ref _rx, rx);
			Set("Inband", ref _inband, inband);
			Set("Hotkey", ref _hotkey, hotkey);
			Device.SendCommand("antenna set {0} name={1} tx={2:X} rx={3:X} inband={4:X} hotkey={5:X}", Index, name.Sanitize(), tx, rx, inband, hotkey);
		}

		/// <summary>
		/// Parses "name= tx= rx= inband= hotkey=", the masks and hotkey in hex.
		/// </summary>
		public void StatusUpdate(string s)
		{
			foreach (var pair in StringHelper.KeyValuePairs(s, "Antenna::StatusUpdate"))
			{
				string value = pair.Value;
				ushort mask;
				ushort.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mask);
				switch (pair.Key)
				{
					case "name":
						Set("Name", ref _name, value.Replace('_', ' '));
						break;
					case "tx":
						Set("TX", ref _tx, mask);
						break;
					case "rx":
						Set("RX", ref _rx, mask);
						break;
					case "inband":
						Set("Inband", ref _inband, mask);
						break;
					case "hotkey":
						int hotkey;
						int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hotkey);
						Set("Hotkey", ref _hotkey, hotkey);
						break;
				}
			}
		}
	}
}
