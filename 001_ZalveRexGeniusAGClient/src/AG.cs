using Flex.UiWpfFramework.Mvvm;
using System.Diagnostics;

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
			foreach (string token in s.Split(' '))
			{
				string[] pair = token.Split('=');
				if (pair.Length != 2)
				{
					Debug.WriteLine("AG::StatusUpdate: Invalid key/value pair (" + token + ")");
					continue;
				}

				switch (pair[0])
				{
					case "serial":
						Set("Serial", ref _serial, pair[1]);
						break;
					case "version":
						Set("Version", ref _version, pair[1]);
						break;
					case "status":
						Set("Status", ref _status, pair[1]);
						break;
					case "mode":
						Set("Mode", ref _mode, pair[1]);
						break;
				}
			}
		}
	}
}
