// Stand-in for Plugin.BLE, which is not served here and drives a Bluetooth LE radio and the car's dongle.
// It holds only the members that BluetoothLEComm and its callers use, and behaves as a radio with loopback
// dongles. Its caller puts a dongle in range (Adapter.PutInRange), switches Bluetooth off (State) and makes a
// connection drop (Adapter.DropConnection). A dongle hands out the service and characteristic asked for by
// Guid, and sends each packet written to a service back, a little after the write and a byte a notification,
// on that service's characteristics whose updates were started.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
	public static class CrossBluetoothLE
	{
		public static BluetoothLE Current { get; set; } = new BluetoothLE();
	}

	public class BluetoothLE : IBluetoothLE
	{
		public BluetoothLE()
		{
			Adapter = new Adapter(this);
		}

		public BluetoothState State { get; set; } = BluetoothState.On;
		public Adapter Adapter { get; }
		IAdapter IBluetoothLE.Adapter => Adapter;
	}

	public class Adapter : IAdapter
	{
		private readonly BluetoothLE radio;
		private readonly List<Dongle> inRange = new List<Dongle>();

		public Adapter(BluetoothLE radio)
		{
			this.radio = radio;
		}

		public int ScanTimeout { get; set; }
		public ScanMode ScanMode { get; set; }
		// A scan answers at once with the devices in range, so none is ever still running.
		public bool IsScanning => false;
		public event EventHandler<DeviceEventArgs> DeviceDiscovered;
		public event EventHandler<DeviceEventArgs> DeviceConnected;
		public event EventHandler<DeviceEventArgs> DeviceDisconnected;
		public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

		public void PutInRange(Dongle dongle)
		{
			inRange.Add(dongle);
		}

		public Task StartScanningForDevicesAsync()
		{
			if (radio.State == BluetoothState.On)
			{
				foreach (Dongle dongle in inRange.ToList())
					DeviceDiscovered?.Invoke(this, new DeviceEventArgs(dongle));
			}
			return Task.CompletedTask;
		}

		public Task StopScanningForDevicesAsync()
		{
			return Task.CompletedTask;
		}

		// The stand-in radio connects the same way whatever the parameters.
		public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters)
		{
			Dongle dongle = device as Dongle;
			if (radio.State != BluetoothState.On || !inRange.Contains(dongle))
				throw new InvalidOperationException("Device out of reach");
			dongle.State = DeviceState.Connected;
			DeviceConnected?.Invoke(this, new DeviceEventArgs(dongle));
			return Task.CompletedTask;
		}

		public Task DisconnectDeviceAsync(IDevice device)
		{
			((Dongle)device).State = DeviceState.Disconnected;
			DeviceDisconnected?.Invoke(this, new DeviceEventArgs(device));
			return Task.CompletedTask;
		}

		public void DropConnection(Dongle dongle)
		{
			dongle.State = DeviceState.Disconnected;
			DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs(dongle));
		}
	}

	public class Dongle : IDevice
	{
		private readonly Dictionary<Guid, Service> services = new Dictionary<Guid, Service>();

		public Dongle(string name)
		{
			Name = name;
		}

		public string Name { get; }
		public DeviceState State { get; internal set; }

		public Task<IService> GetServiceAsync(Guid id)
		{
			lock (services)
			{
				if (!services.TryGetValue(id, out Service service))
					services[id] = service = new Service();
				return Task.FromResult<IService>(service);
			}
		}
	}

	public class Service : IService
	{
		private readonly Dictionary<Guid, Characteristic> characteristics = new Dictionary<Guid, Characteristic>();
		private Task echo = Task.CompletedTask;

		public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
		{
			lock (characteristics)
			{
				if (!characteristics.TryGetValue(id, out Characteristic characteristic))
					characteristics[id] = characteristic = new Characteristic(this);
				return Task.FromResult<ICharacteristic>(characteristic);
			}
		}

		internal void Echo(byte[] packet)
		{
			lock (characteristics)
				echo = EchoAfter(echo, packet);
		}

		private async Task EchoAfter(Task previous, byte[] packet)
		{
			await Task.WhenAll(previous, Task.Delay(50));
			List<Characteristic> listening;
			lock (characteristics)
				listening = characteristics.Values.Where(c => c.Updating).ToList();
			foreach (byte b in packet)
				foreach (Characteristic characteristic in listening)
					characteristic.Notify(new[] { b });
		}
	}

	public class Characteristic : ICharacteristic
	{
		private readonly Service service;

		internal Characteristic(Service service)
		{
			this.service = service;
		}

		internal bool Updating { get; private set; }
		public byte[] Value { get; private set; }
		public bool CanRead => false;
		public CharacteristicWriteType WriteType { get; set; }
		public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

		public Task StartUpdatesAsync()
		{
			Updating = true;
			return Task.CompletedTask;
		}

		public Task<bool> WriteAsync(byte[] data)
		{
			service.Echo(data.ToArray());
			return Task.FromResult(true);
		}

		internal void Notify(byte[] value)
		{
			Value = value;
			ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
		}
	}
}

namespace Plugin.BLE.Abstractions
{
	public enum DeviceState
	{
		Disconnected,
		Connecting,
		Connected
	}

	public enum CharacteristicWriteType
	{
		WithoutResponse
	}

	public struct ConnectParameters
	{
		public ConnectParameters(bool autoConnect, bool forceBleTransport)
		{
		}
	}
}

namespace Plugin.BLE.Abstractions.Contracts
{
	public enum BluetoothState
	{
		Unavailable,
		On,
		Off
	}

	public enum ScanMode
	{
		Balanced
	}

	public interface IBluetoothLE
	{
		BluetoothState State { get; }
		IAdapter Adapter { get; }
	}

	public interface IAdapter
	{
		int ScanTimeout { get; set; }
		ScanMode ScanMode { get; set; }
		bool IsScanning { get; }
		event EventHandler<DeviceEventArgs> DeviceDiscovered;
		event EventHandler<DeviceEventArgs> DeviceConnected;
		event EventHandler<DeviceEventArgs> DeviceDisconnected;
		event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
		Task StartScanningForDevicesAsync();
		Task StopScanningForDevicesAsync();
		Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters);
		Task DisconnectDeviceAsync(IDevice device);
	}

	public interface IDevice
	{
		string Name { get; }
		DeviceState State { get; }
		Task<IService> GetServiceAsync(Guid id);
	}

	public interface IService
	{
		Task<ICharacteristic> GetCharacteristicAsync(Guid id);
	}

	public interface ICharacteristic
	{
		byte[] Value { get; }
		bool CanRead { get; }
		CharacteristicWriteType WriteType { get; set; }
		event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
		Task StartUpdatesAsync();
		Task<bool> WriteAsync(byte[] data);
	}
}

namespace Plugin.BLE.Abstractions.EventArgs
{
	public class DeviceEventArgs : System.EventArgs
	{
		public DeviceEventArgs(IDevice device)
		{
			Device = device;
		}

		public IDevice Device { get; }
	}

	public class DeviceErrorEventArgs : DeviceEventArgs
	{
		public DeviceErrorEventArgs(IDevice device) : base(device)
		{
		}
	}

	public class CharacteristicUpdatedEventArgs : System.EventArgs
	{
		public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
		{
			Characteristic = characteristic;
		}

		public ICharacteristic Characteristic { get; }
	}
}
