/*
 * Tests BluetoothLEComm against the adapter installed in CrossBluetoothLE.Current, with one dongle
 * in range. Each test replaces that static adapter, which is why test parallelisation is turned
 * off for the assembly. The tests cover scanning, connecting, reconnecting after a lost link,
 * multi-packet writes and reads, program-mode acks, and the switch between periodic events and
 * direct reads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LorroLia;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
	public class LorroLiaTests
	{
		/// <summary>
		/// Bounds every event wait, so a missing event fails the test after five seconds instead of
		/// hanging it.
		/// </summary>
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
		private readonly Dongle dongle = new Dongle("StreetTuner dongle");
		private readonly BluetoothLEComm comm;

		public LorroLiaTests()
		{
			// A fresh adapter per test keeps a switched-off state or a dropped link from leaking
			// into the next test. The comm object is built after it, so it uses this adapter.
			CrossBluetoothLE.Current = new BluetoothLE();
			CrossBluetoothLE.Current.Adapter.PutInRange(dongle);
			comm = new BluetoothLEComm();
		}

		/// <summary>
		/// Subscribes before connecting so the connected event cannot be missed. It waits for that
		/// event, not just for Connect to return.
		/// </summary>
		private async Task Connect()
		{
			TaskCompletionSource<bool> connected = new TaskCompletionSource<bool>();
			comm.BLEDeviceConnected += (s, e) => connected.TrySetResult(true);
			await comm.Connect(dongle);
			await connected.Task.WaitAsync(Wait);
		}

		/// <summary>
		/// The answer buffer is sized to the frame, because the dongle's answer is expected to echo
		/// it. The second argument of BleWrite is a delay in milliseconds.
		/// </summary>
		private async Task<byte[]> WriteAndRead(byte[] frame)
		{
			byte[] answer = new byte[frame.Length];
			Assert.True(await comm.BleWrite(frame, 0));
			Assert.True(await comm.BleRead(answer, 0));
			return answer;
		}

		[Fact]
		public async Task ScanBluetoothDevices_FindsTheDongle_AndNothingWhenBluetoothIsOff()
		{
			Assert.True(comm.BluetoothOn());
			Assert.Equal(dongle, Assert.Single(await comm.ScanBluetoothDevices()));

			// With Bluetooth off, BluetoothOn reports false and a scan finds no devices.
			CrossBluetoothLE.Current.State = BluetoothState.Off;

			Assert.False(comm.BluetoothOn());
			Assert.Empty(await comm.ScanBluetoothDevices());
		}

		[Fact]
		public async Task Connect_RaisesConnectedWithTheDevice_AndDisconnectDongle_RaisesDisconnected()
		{
			TaskCompletionSource<IDevice> connected = new TaskCompletionSource<IDevice>();
			TaskCompletionSource<bool> disconnected = new TaskCompletionSource<bool>();
			comm.BLEDeviceConnected += (s, e) => connected.TrySetResult(((ConnectionEventArgs)e).Device);
			comm.BLEDeviceDisconnected += (s, e) => disconnected.TrySetResult(true);

			await comm.Connect(dongle);
			Assert.Equal(dongle, await connected.Task.WaitAsync(Wait));
			Assert.Equal(DeviceState.Connected, dongle.State);
			await comm.DisconnectDongle();
			await disconnected.Task.WaitAsync(Wait);
			Assert.Equal(DeviceState.Disconnected, dongle.State);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public async Task ConnectionLost_RaisesConnectionLost_AndReconnectsUnlessInProgramMode(bool programMode)
		{
			// Program mode is set before connecting, so it already applies when the link drops.
			comm.setProgramMode(programMode);
			await Connect();
			TaskCompletionSource<bool> lost = new TaskCompletionSource<bool>();
			TaskCompletionSource<bool> reconnected = new TaskCompletionSource<bool>();
			comm.BLEDeviceConnectionLost += (s, e) => lost.TrySetResult(true);
			// Records whether the loss event came before the reconnect.
			comm.BLEDeviceConnected += (s, e) => reconnected.TrySetResult(lost.Task.IsCompleted);

			CrossBluetoothLE.Current.Adapter.DropConnection(dongle);

			await lost.Task.WaitAsync(Wait);
			// In program mode the link stays down; otherwise a connected event follows the loss.
			if (programMode)
			{
				Assert.False(reconnected.Task.IsCompleted);
				Assert.Equal(DeviceState.Disconnected, dongle.State);
			}
			else
			{
				Assert.True(await reconnected.Task.WaitAsync(Wait));
				Assert.Equal(DeviceState.Connected, dongle.State);
			}
		}

		[Fact]
		public async Task BleWrite_SendsAFrameOfSeveralPackets_AndBleReadReturnsTheWholeAnswer()
		{
			// A 3-byte header plus 258 payload bytes is too long for one packet. The write is
			// split, and the read must reassemble all 261 bytes.
			byte[] frame = new byte[] { 0xBF, 0x01, 0x00 }.Concat(Enumerable.Range(0, 258).Select(i => (byte)i)).ToArray();
			await Connect();

			Assert.Equal(frame, await WriteAndRead(frame));
		}

		[Fact]
		public async Task BleRead_FailsWhenTheAnswerDoesNotComplete_AndFindsAnAnswerThatCompletedDuringTheWriteDelay()
		{
			byte[] incomplete = { 0xBF, 0x00, 0x09, 0x11, 0x22, 0x33 };
			byte[] frame = { 0xBF, 0x00, 0x02, 0x11, 0x22, 0x33, 0x44 };
			byte[] answer = new byte[frame.Length];
			await Connect();

			// This frame never completes, so BleRead returns false and leaves the buffer all
			// zeros.
			Assert.True(await comm.BleWrite(incomplete, 0));
			Assert.False(await comm.BleRead(answer, 0));
			Assert.Equal(new byte[frame.Length], answer);

			// The 200 ms write delay lets the answer arrive before BleRead starts, and the read
			// still finds it.
			Assert.True(await comm.BleWrite(frame, 200));
			Assert.True(await comm.BleRead(answer, 0));
			Assert.Equal(frame, answer);
		}

		[Fact]
		public async Task ProgramMode_AnswerIsTheFourByteAck()
		{
			// In program mode the dongle answers with this four-byte ack.
			byte[] ack = { 0xEC, 0x00, 0x01, 0x02 };
			comm.setProgramMode(true);
			await Connect();

			Assert.Equal(ack, await WriteAndRead(ack));
		}

		[Fact]
		public async Task ReadPeriodicResponse_RaisesPeriodicDataUpdated_UntilStopped()
		{
			byte[] frame = { 0xBF, 0x00, 0x02, 0x11, 0x22, 0x33, 0x44 };
			int updates = 0;
			TaskCompletionSource<byte[]> periodic = new TaskCompletionSource<byte[]>();
			comm.PeriodicDataUpdated += (s, e) =>
			{
				updates++;
				periodic.TrySetResult(((PeriodicDataEventArgs)e).Data);
			};
			await Connect();

			// Once started, answers raise PeriodicDataUpdated. After StopReadingPeriodicData they
			// go back to BleRead, so the count stays at one.
			comm.ReadPeriodicResponse();
			await comm.BleWrite(frame, 0);
			Assert.Equal(frame, await periodic.Task.WaitAsync(Wait));
			comm.StopReadingPeriodicData();
			await WriteAndRead(frame);
			Assert.Equal(1, updates);
		}
	}
}
