using Flex.UiWpfFramework.Mvvm;
using ZalveRex.Genius.Library;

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
			foreach (var pair in StringHelper.KeyValuePairs(s, "FlexRadio::StatusUpdate"))
			{
				switch (pair.Key)
				{
					case "serial":
						Set("Serial", ref _serial, pair.Value);
						break;
					case "nickname":
						Set("Nickname", ref _nickname, pair.Value.Replace('_', ' '));
						break;
				}
			}
		}
	}
}
