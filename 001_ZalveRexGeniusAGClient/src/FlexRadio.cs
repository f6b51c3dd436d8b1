using Flex.UiWpfFramework.Mvvm;
using System.Diagnostics;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// A radio the device sees on its network, from "flex list".
	/// </summary>
	public class FlexRadio : ObservableObject
	{
		public Device Device { get; private set; }

		public string Serial { get { return _serial; } }
		private string _serial = "";

		public string Nickname { get { return _nickname; } }
		private string _nickname = "";

		public FlexRadio(Device device)
		{
			Device = device;
		}

		/// <summary>
		/// Parses "serial= nickname=".
		/// </summary>
		public void StatusUpdate(string s)
		{
			foreach (string token in s.Split(' '))
			{
				string[] pair = token.Split('=');
				if (pair.Length != 2)
				{
					Debug.WriteLine("FlexRadio::StatusUpdate: Invalid key/value pair (" + token + ")");
					continue;
				}

				switch (pair[0])
				{
					case "serial":
						Set("Serial", ref _serial, pair[1]);
						break;
					case "nickname":
						Set("Nickname", ref _nickname, pair[1].Replace('_', ' '));
						break;
				}
			}
		}
	}
}
