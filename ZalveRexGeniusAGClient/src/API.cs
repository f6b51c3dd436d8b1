using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace ZalveRex.Genius.AG.Client
{
	/// <summary>
	/// The list of devices seen on the network: Discovery feeds it, and a one-second check drops
	/// the devices that stopped announcing themselves.
	/// </summary>
	public static class API
	{
		public static event DeviceDiscoveredEventHandler DeviceAdded;
		public static event DeviceDiscoveredEventHandler DeviceRemoved;

		public static List<Device> Devices
		{
			get
			{
				lock (_devices)
					return _devices;
			}
		}
		private static List<Device> _devices = new List<Device>();

		private static Timer _check;

		public static void Init()
		{
			Discovery.DeviceDiscovered += Discovery_DeviceDiscovered;
			Discovery.Start();

			_check = new Timer(1000) { AutoReset = true };
			_check.Elapsed += (ss, ee) => RemoveExpired();
			_check.Start();
		}

		/// <summary>
		/// Stops discovery and the check, and forgets the devices, so a later Init reports them
		/// again.
		/// </summary>
		public static void CloseSession()
		{
			Discovery.DeviceDiscovered -= Discovery_DeviceDiscovered;
			Discovery.Stop();

			_check?.Dispose();
			_check = null;

			lock (_devices)
				_devices.Clear();
		}

		/// <summary>
		/// A device seen again, by serial number, is updated in place instead of added twice.
		/// </summary>
		private static void Discovery_DeviceDiscovered(Device device)
		{
			Device known;
			lock (_devices)
			{
				known = _devices.FirstOrDefault(it => it.SerialNumber == device.SerialNumber);
				if (known == null)
					_devices.Add(device);
			}

			if (known != null)
				known.Update(device);
			else
				DeviceAdded?.Invoke(device);
		}

		private static void RemoveExpired()
		{
			Device[] expired;
			lock (_devices)
			{
				expired = _devices.Where(it => it.Timestamp < DateTime.Now).ToArray();
				foreach (Device device in expired)
					_devices.Remove(device);
			}

			foreach (Device device in expired)
				DeviceRemoved?.Invoke(device);
		}
	}
}
