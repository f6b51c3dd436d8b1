using Flex.UiWpfFramework.Mvvm;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// A peer unit the device can stack with, from "stack list".
	/// </summary>
	public class AG : ObservableObject
	{
		public Device Device { get; private set; }

		public string Serial { get { return _serial; } }
		private string _serial = "";

		public string Version { get { return _version; } }
		private string _version = "";

		public string Status { get { return _status; } }
		private string _status = "";

		public string Mode { get { return _mode; } }
		private string _mode = "";

		public AG(Device device)
		{
			Device = device;
		}

		/// <summary>
		/// Parses "serial= version= status= mode=".
		/// </summary>
		public void StatusUpdate(string s)
		{
			// Keys absent from the line leave their property as it was, and unknown keys are
			// skipped. A partial status line changes only the properties it names.
			foreach (var pair in StringHelper.KeyValuePairs(s, "AG::StatusUpdate"))
			{
				switch (pair.Key)
				{
					case "serial":
						Set("Serial", ref _serial, pair.Value);
						break;
					case "version":
						Set("Version", ref _version, pair.Value);
						break;
					case "status":
						Set("Status", ref _status, pair.Value);
						break;
					case "mode":
						Set("Mode", ref _mode, pair.Value);
						break;
				}
			}
		}
	}
}
