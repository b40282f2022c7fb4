using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorroLia;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;

namespace LorroLia.Example
{
	// Usage: [--program] FRAME_HEX...   e.g. BF000211 22  (a frame: first byte, 2 length bytes, length + 2 more)
	class Program
	{
		static async Task Main(string[] args)
		{
			bool programMode = args.Contains("--program");
			string[] frames = args.Where(a => a != "--program").ToArray();
			CrossBluetoothLE.Current.Adapter.PutInRange(new Dongle("StreetTuner dongle"));

			BluetoothLEComm comm = new BluetoothLEComm();
			comm.setProgramMode(programMode);
			Console.WriteLine("Bluetooth on: " + comm.BluetoothOn());
			List<IDevice> devices = await comm.ScanBluetoothDevices();
			foreach (IDevice device in devices)
				Console.WriteLine("Found: " + device.Name);

			TaskCompletionSource<bool> connected = new TaskCompletionSource<bool>();
			comm.BLEDeviceConnected += (s, e) => connected.TrySetResult(true);
			await comm.Connect(devices[0]);
			await connected.Task;
			Console.WriteLine("Connected to " + devices[0].Name + (programMode ? " in program mode" : ""));

			foreach (string hex in frames)
			{
				byte[] frame = Convert.FromHexString(hex);
				byte[] answer = new byte[frame.Length];
				bool written = await comm.BleWrite(frame, 0);
				bool read = await comm.BleRead(answer, 0);
				Console.WriteLine("Sent " + hex + (written ? "" : " (failed)") + ", answer " + (read ? Convert.ToHexString(answer) : "none"));
			}

			if (!programMode && frames.Length > 0)
			{
				TaskCompletionSource<byte[]> periodic = new TaskCompletionSource<byte[]>();
				comm.PeriodicDataUpdated += (s, e) => periodic.TrySetResult(((PeriodicDataEventArgs)e).Data);
				comm.ReadPeriodicResponse();
				await comm.BleWrite(Convert.FromHexString(frames[0]), 0);
				Console.WriteLine("Periodic data: " + Convert.ToHexString(await periodic.Task));
				comm.StopReadingPeriodicData();
			}

			TaskCompletionSource<bool> disconnected = new TaskCompletionSource<bool>();
			comm.BLEDeviceDisconnected += (s, e) => disconnected.TrySetResult(true);
			await comm.DisconnectDongle();
			await disconnected.Task;
			Console.WriteLine("Disconnected");
		}
	}
}
