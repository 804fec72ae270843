// Stand-in for the host server's device list provider and its devices: a simulated device, the
// shared provider and the private device provider that answer for it, and the topology
// comparer interfaces that download plug-ins report to.
namespace torneTec.HostCoreServer.DeviceListProvider
{
	using System;
	using System.Collections.Generic;

	#region interfaces, enums and delegates
	/// <summary>
	/// A link to a device.
	/// </summary>
	public interface IDeviceLinkInfo
	{
	}

	public enum HwInfoParameter
	{
		Generation
	}

	public delegate void NewDeviceDetectedEventHandler(object sender, EventArgs args);

	public interface IDeviceListProvider
	{
		object QueryHwInfoParameter(IDeviceLinkInfo deviceLink, HwInfoParameter parameter);
	}

	/// <summary>
	/// A provider that holds one device and tells when it becomes accessible.
	/// </summary>
	public interface IDeviceProvider : IDisposable
	{
		event NewDeviceDetectedEventHandler OnDeviceAccessible;
		object QueryParameter(HwInfoParameter parameter);
	}

	/// <summary>
	/// Takes the differences found while two hardware topologies are compared.
	/// </summary>
	public interface ITopologyComparer
	{
		void AddDifference(string name, params object[] parameters);
	}

	/// <summary>
	/// A comparer that is also told which elements match and which are missing.
	/// </summary>
	public interface IMessageTopologyComparer
	{
		void OpenMatch(string elementId);
		void CloseMatch(string elementId);
		void OpenMissing(string elementId);
		void CloseMissing(string elementId);
	}
	#endregion

	/// <summary>
	/// A simulated device: its name, hardware generation and hardware elements, whether it is
	/// accessible, and how many providers and plug-ins hold it now.
	/// </summary>
	public class SimulatedDevice : IDeviceLinkInfo, ComAccess.IDeviceLinkInfo
	{
		public SimulatedDevice(string name, string hardwareGeneration, IEnumerable<string> elements, bool accessible)
		{
			Name = name;
			HardwareGeneration = hardwareGeneration;
			Elements = new List<string>(elements).AsReadOnly();
			IsAccessible = accessible;
		}

		public event EventHandler BecameAccessible;

		public string Name { get; private set; }
		public string HardwareGeneration { get; private set; }
		public IList<string> Elements { get; private set; }
		public bool IsAccessible { get; private set; }
		public int Connections { get; private set; }

		public void MakeAccessible()
		{
			IsAccessible = true;
			if (null != BecameAccessible)
			{
				BecameAccessible(this, EventArgs.Empty);
			}
		}

		public void Connect()
		{
			Connections++;
		}

		public void Disconnect()
		{
			Connections--;
		}
	}

	/// <summary>
	/// The shared device list provider.
	/// </summary>
	public class DeviceListProviderFactory : IDeviceListProvider
	{
		private static readonly DeviceListProviderFactory singleton = new DeviceListProviderFactory();

		public static IDeviceListProvider GetSingleton()
		{
			return singleton;
		}

		/// <summary>
		/// The device's generation while it is accessible, null while it is not.
		/// </summary>
		public object QueryHwInfoParameter(IDeviceLinkInfo deviceLink, HwInfoParameter parameter)
		{
			SimulatedDevice device = deviceLink as SimulatedDevice;
			return null != device && device.IsAccessible ? device.HardwareGeneration : null;
		}
	}

	/// <summary>
	/// A private provider for one device: it holds the device until disposed.
	/// </summary>
	public class DeviceProvider : IDeviceProvider
	{
		private readonly SimulatedDevice device;

		public DeviceProvider(IDeviceLinkInfo deviceLink)
		{
			device = (SimulatedDevice)deviceLink;
			device.Connect();
			device.BecameAccessible += DeviceBecameAccessible;
		}

		public event NewDeviceDetectedEventHandler OnDeviceAccessible;

		public object QueryParameter(HwInfoParameter parameter)
		{
			return DeviceListProviderFactory.GetSingleton().QueryHwInfoParameter(device, parameter);
		}

		public void Dispose()
		{
			device.BecameAccessible -= DeviceBecameAccessible;
			device.Disconnect();
		}

		private void DeviceBecameAccessible(object sender, EventArgs args)
		{
			if (null != OnDeviceAccessible)
			{
				OnDeviceAccessible(this, args);
			}
		}
	}
}

namespace torneTec.HostCoreServer.DeviceListProvider.ComAccess
{
	/// <summary>
	/// The COM view of a device link.
	/// </summary>
	public interface IDeviceLinkInfo
	{
	}
}
