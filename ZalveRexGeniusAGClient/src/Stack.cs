using Flex.UiWpfFramework.Mvvm;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// The device's stacking settings, from "stack get"; Device.SetStack sends them.
	/// </summary>
	public class Stack : ObservableObject
	{
		public bool InUse { get { return _inUse; } set { Set("InUse", ref _inUse, value); } }
		private bool _inUse;

		public string Serial { get { return _serial; } set { Set("Serial", ref _serial, value); } }
		private string _serial = "";

		public int Mode { get { return _mode; } set { Set("Mode", ref _mode, value); } }
		private int _mode;

		/// <summary>
		/// Parses "in_use= serial= mode=".
		/// </summary>
		public void StatusUpdate(string s)
		{
			foreach (var pair in StringHelper.KeyValuePairs(s, "Stack::StatusUpdate"))
			{
				switch (pair.Key)
				{
					case "in_use":
						InUse = pair.Value == "1";
						break;
					case "serial":
						Serial = pair.Value;
						break;
					case "mode":
						int mode;
						if (int.TryParse(pair.Value, out mode))
							Mode = mode;
						break;
				}
			}
		}
	}
}
