using Flex.UiWpfFramework.Mvvm;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// An output group, from "group" status lines: tied to an antenna (ANT) or to bands (BAND).
	/// </summary>
	public class Group : ObservableObject
	{
		public Device Device { get; private set; }

		public int Index { get; internal set; }

		public string Name { get { return _name; } }
		private string _name = "";

		public GroupModeType Mode { get { return _mode; } }
		private GroupModeType _mode;

		public int Antenna { get { return _antenna; } }
		private int _antenna;

		public GroupBandType Bands { get { return _bands; } }
		private GroupBandType _bands;

		public bool AllowNone { get { return _allowNone; } }
		private bool _allowNone;

		/// <summary>
		/// The device's outputs that belong to this group.
		/// </summary>
		public List<Output> Outputs
		{
			get
			{
				lock (Device.OutputList)
					return Device.OutputList.Where(it => it.GroupIndex == Index).ToList();
			}
		}

		public Group(Device device)
		{
			Device = device;
		}

		/// <summary>
		/// Parses "name= mode= antenna= bands= allow_none=", bands in hex.
		/// </summary>
		public void StatusUpdate(string s)
		{
			foreach (var pair in StringHelper.KeyValuePairs(s, "Group::StatusUpdate"))
			{
				string value = pair.Value;
				switch (pair.Key)
				{
					case "name":
						Set("Name", ref _name, value.Replace('_', ' '));
						break;
					case "mode":
						GroupModeType mode;
						if (Enum.TryParse(value, out mode))
							Set("Mode", ref _mode, mode);
						break;
					case "antenna":
						int antenna;
						if (int.TryParse(value, out antenna))
							Set("Antenna", ref _antenna, antenna);
						break;
					case "bands":
						int bands;
						if (int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bands))
							Set("Bands", ref _bands, (GroupBandType)bands);
						break;
					case "allow_none":
						Set("AllowNone", ref _allowNone, value == "1");
						break;
				}
			}
		}
	}
}
