using Flex.UiWpfFramework.Mvvm;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// The device's network settings, from "network get"; Device.SetNetwork sends them.
	/// </summary>
	public class Network : ObservableObject
	{
		/// <summary>
		/// Setters only raise change notifications; nothing is sent to the device from here.
		/// </summary>
		public bool DHCP { get { return _dhcp; } set { Set("DHCP", ref _dhcp, value); } }
		private bool _dhcp;

		public string Address { get { return _address; } set { Set("Address", ref _address, value); } }
		private string _address = "";

		public string Netmask { get { return _netmask; } set { Set("Netmask", ref _netmask, value); } }
		private string _netmask = "";

		public string Gateway { get { return _gateway; } set { Set("Gateway", ref _gateway, value); } }
		private string _gateway = "";

		public string Auth { get { return _auth; } set { Set("Auth", ref _auth, value); } }
		private string _auth = "";

		/// <summary>
		/// Parses "dhcp= address= netmask= gateway= auth=".
		/// </summary>
		public void StatusUpdate(string s)
		{
			foreach (var pair in StringHelper.KeyValuePairs(s, "Network::StatusUpdate"))
			{
				switch (pair.Key)
				{
					case "dhcp":
						// Any value other than "1" counts as false.
						DHCP = pair.Value == "1";
						break;
					case "address":
						Address = pair.Value;
						break;
					case "netmask":
						Netmask = pair.Value;
						break;
					case "gateway":
						Gateway = pair.Value;
						break;
					case "auth":
						Auth = pair.Value;
						break;
				}
			}
		}
	}
}
