/*
 * Wraps a Plugin.BLE adapter to scan for devices, connect to one, look up one service with a
 * notify and a write characteristic, and exchange length-framed byte messages. BleWrite subscribes
 * to notifications, starts updates and sends the request in chunks of up to 20 bytes.
 * NotifyCharacteristic_ValueUpdated gathers the reply into the shared response list and sets
 * MsgComplete, which ReadResponse polls and BleRead copies out. Connect must come first, since
 * DeviceConnected fills the characteristics both paths use. A separate periodic path collects
 * frames into its own buffer and raises PeriodicDataUpdated, sharing msgLen with the reply path.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LorroLia
{

	public class BluetoothLEComm
	{
		public event EventHandler<EventArgs> BLEDeviceConnected;
		public event EventHandler<EventArgs> BLEDeviceDisconnected;
		public event EventHandler<EventArgs> BLEDeviceConnectionLost;
        public event EventHandler<EventArgs> PeriodicDataUpdated;
		private readonly IBluetoothLE ble;
		private readonly IAdapter adapter;
		private IDevice connectedDevice;
		private IService service;
		/// <summary>
		/// Set by the notification handler once a full reply has arrived; cleared when a new reply
		/// starts, by ClearResponse and at the start of BleWrite.
		/// </summary>
		public bool MsgComplete { get; set; } = false;

		// Dongle Service UUID 
		private static string UUID { get; } = "b8bc6bd0-cf83-438d-bb1b-d3b20ae979e4";
		// BLE Notify service UUID characteristic
		private static string NOTIFY_UUID { get; } = "b8bc6bd1-cf83-438d-bb1b-d3b20ae979e4";
        // BLE Write Request characteristic
        private static string WRITE_UUID { get; } = "b8bc6bd2-cf83-438d-bb1b-d3b20ae979e4";

		private ICharacteristic notifyCharacteristic;
		private ICharacteristic writeCharacteristic;
		/// <summary>
		/// True once a reply's first notification carried an accepted leading byte; bytes reach
		/// response only while it is set.
		/// </summary>
		private bool gotAck = false;
        /// <summary>
        /// Payload length read from bytes 1 and 2 of a frame; outside ProgramMode a full frame is
        /// msgLen + 5 bytes.
        /// </summary>
        private int msgLen = 0;
		private List<byte> response;
		/// <summary>
		/// Chooses the connect parameters, the accepted leading bytes and a fixed 4-byte reply, and
		/// turns off reconnecting after a lost link.
		/// </summary>
		public bool ProgramMode = false;

        private List<byte> periodicDataBuffer;

		public BluetoothLEComm()
		{
			ble = CrossBluetoothLE.Current;
			adapter = CrossBluetoothLE.Current.Adapter;
			response = new List<byte>();
		}

		public async Task<List<IDevice>> ScanBluetoothDevices()
		{
			adapter.ScanTimeout = 2500;
			adapter.ScanMode = Plugin.BLE.Abstractions.Contracts.ScanMode.Balanced;
			List<IDevice> deviceList = new List<IDevice>();
			// The list fills while the scan is awaited, so it holds the devices seen during the
			// 2500 ms scan; if a scan is already running, it is returned at once.
			adapter.DeviceDiscovered += (s, a) =>
			{
				deviceList.Add(a.Device);
			};
			if (!adapter.IsScanning)
			{
				await adapter.StartScanningForDevicesAsync();
			}
			return deviceList;
		}
		public bool BluetoothOn() // is Bluetooth On
		{
			if (ble.State == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off
									 || ble.State == Plugin.BLE.Abstractions.Contracts.BluetoothState.Unavailable)
			{
				return false;
				//Need user to turn on bluetooth
			}
			else
				return true;

		}
		public async Task Connect(IDevice device)
		{
			await adapter.StopScanningForDevicesAsync();

			try
			{
				// Connection failures are swallowed here, so callers such as AttemptReconnect see
				// only exceptions from stopping the scan.
				if (device != null && device.State != Plugin.BLE.Abstractions.DeviceState.Connecting)
				{
					adapter.DeviceConnected += DeviceConnected;
                    ConnectParameters parameters;
                    // The first ConnectParameters argument is autoConnect: off in ProgramMode, on
                    // otherwise.
                    if (ProgramMode)
                        parameters = new ConnectParameters(false, true);
                    else
                        parameters = new ConnectParameters(true, true);
					await adapter.ConnectToDeviceAsync(device, parameters).ConfigureAwait(false);
				}
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Characteristics are reset before the lookup so a failed lookup leaves them null, not
		/// stale; BLEDeviceConnected is raised even then.
		/// </summary>
		async void DeviceConnected(object sender, DeviceEventArgs args)
		{
			connectedDevice = args.Device;
			adapter.DeviceDisconnected += DeviceDisconnected;
			adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
			notifyCharacteristic = null;
            writeCharacteristic = null;
			await SetCharacteristics();
            if (BLEDeviceConnected != null)
                BLEDeviceConnected(this, new ConnectionEventArgs(args.Device));
		}

        void DeviceDisconnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
		{
			UnSubscribe();
            if (BLEDeviceDisconnected != null)
                BLEDeviceDisconnected(this, EventArgs.Empty);
		}

        /// <summary>
        /// Detaches every adapter and notification handler and forgets the device, so Connect must
        /// run again to re-attach DeviceConnected.
        /// </summary>
        public void UnSubscribe()
        {
            adapter.DeviceConnected -= DeviceConnected;
            adapter.DeviceDisconnected -= DeviceDisconnected;
            adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
			if (notifyCharacteristic != null)
			{
				notifyCharacteristic.ValueUpdated -= NotifyCharacteristic_ValueUpdated;
				notifyCharacteristic.ValueUpdated -= PeriodicDataValueUpdated;
			}
            notifyCharacteristic = null;
			writeCharacteristic = null;
			connectedDevice = null;
        }

		async void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
		{
			UnSubscribe();	
            if (BLEDeviceConnectionLost != null)
                BLEDeviceConnectionLost(this, EventArgs.Empty);
            // Only outside ProgramMode is the lost device connected again.
            if (!ProgramMode)
                await AttemptReconnect(e.Device);
		}
        
        /// <summary>
        /// Retries by recursion for as long as Connect throws.
        /// </summary>
        async Task AttemptReconnect(IDevice device)
        {
            try
            {
                await Connect(device);
            }
            catch (Exception)
            {
                await AttemptReconnect(device);
            }
        }

		public async Task SetCharacteristics()
		{
			try
			{
				service = await connectedDevice.GetServiceAsync(System.Guid.Parse(UUID));
				notifyCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(NOTIFY_UUID));
				writeCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(WRITE_UUID));
				// Writes go out without response, so BleWrite's result reflects only the write
				// call itself.
				writeCharacteristic.WriteType = CharacteristicWriteType.WithoutResponse;
			}
			catch (Exception)
			{

			}
		}
        public void setProgramMode(bool mode)
        {
            ProgramMode = mode;
        }
        /// <summary>
        /// Removing before adding keeps a single handler across repeated BleWrite calls.
        /// </summary>
        void Subscribe()
        {
			notifyCharacteristic.ValueUpdated -= NotifyCharacteristic_ValueUpdated;
            notifyCharacteristic.ValueUpdated += NotifyCharacteristic_ValueUpdated;
        }
       
        void NotifyCharacteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            if (e.Characteristic.Value == null || e.Characteristic.Value.Length == 0)
                return;
            if (ProgramMode)
            {
                // A reply starts with 0xEC only while nothing is buffered; 0xBC is accepted at any
                // position and sets gotAck again without clearing response.
                if ((response.Count == 0 && e.Characteristic.Value[0] == 0xEC) || e.Characteristic.Value[0] == 0xBC)
                {
                    gotAck = true;
					MsgComplete = false;
                }
            }
            else
            {
                // The first packet of a reply must begin with one of these bytes; any other first
                // packet sets gotAck false and is dropped.
                if (response.Count == 0 && (e.Characteristic.Value[0] == 0xBF || e.Characteristic.Value[0] == 0xAD || e.Characteristic.Value[0] == 0xBC || e.Characteristic.Value[0] == 0xBD || e.Characteristic.Value[0] == 0x3E || e.Characteristic.Value[0] == 0xBB))
                {
                    gotAck = true;
					MsgComplete = false;
                    msgLen = 0;
                }
                else if (response.Count == 0)
                {
                    gotAck = false;
                }
            }

            if (gotAck)
            {
                response.AddRange(e.Characteristic.Value);
            }
            // Length is read only when the buffer holds exactly 3 bytes; for example, 0xBF 0x00
            // 0x0A gives msgLen 10, so the reply is complete at 15 bytes.
            if (gotAck && response.Count == 3)
            {
				MsgComplete = false;
                msgLen = (response[1] * 256) + response[2];
            }
            if (gotAck)
            {
                if (!ProgramMode)
                {
                    // Completion needs an exact count match; a buffer that overshoots msgLen + 5
                    // never sets MsgComplete.
                    if (response.Count == msgLen + 5)
                        MsgComplete = true;
                }
                else
                {
                    if (response.Count == 4)
						MsgComplete = true;
                }
            }
        }

        /// <summary>
        /// Returns the live list, so later notifications or ClearResponse change what the caller
        /// holds.
        /// </summary>
        public List<byte> GetResponse()
        {
           return response;
        } 
		
		public void ClearResponse() 
		{
			MsgComplete = false;
			gotAck = false;
			response.Clear();
			msgLen = 0;
		}
        /// <summary>
        /// Needs a connected notify characteristic; each call starts a new buffer, and the
        /// remove-then-add keeps one handler.
        /// </summary>
        public void ReadPeriodicResponse()
        {
            periodicDataBuffer = new List<byte>();
            notifyCharacteristic.ValueUpdated -= PeriodicDataValueUpdated;
            notifyCharacteristic.ValueUpdated += PeriodicDataValueUpdated;
            
        }

        void PeriodicDataValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
        {
            if (periodicDataBuffer == null || args.Characteristic.Value == null)
                return;
            periodicDataBuffer.AddRange(args.Characteristic.Value);
            // Uses the same framing as replies: the length is read at exactly 3 bytes and the
            // frame ends at msgLen + 5.
            if (periodicDataBuffer.Count == 3)
            {
                msgLen = (periodicDataBuffer[1] * 256) + periodicDataBuffer[2];
            }
            else if (periodicDataBuffer.Count == msgLen + 5 && PeriodicDataUpdated != null)
            {
                if (PeriodicDataUpdated != null)
                    PeriodicDataUpdated(this, new PeriodicDataEventArgs(periodicDataBuffer.ToArray()));
                periodicDataBuffer.Clear();
            }
        }

        /// <summary>
        /// Detaches both handlers but leaves updates running on the characteristic.
        /// </summary>
        public void StopReadingPeriodicData()
        { 
            if (periodicDataBuffer != null)
                periodicDataBuffer.Clear();
            if (notifyCharacteristic != null)
            {
                notifyCharacteristic.ValueUpdated -= PeriodicDataValueUpdated;
                notifyCharacteristic.ValueUpdated -= NotifyCharacteristic_ValueUpdated;
            }
        }
        /// <summary>
        /// Waits up to 10 seconds for MsgComplete and copies at most resp.Length bytes; a 15-byte
        /// reply into a 10-byte array copies 10. On timeout, resp is left untouched and false is
        /// returned.
        /// </summary>
        public async Task<bool> BleRead(byte[] resp, int msgCount)
        {
            bool result = false;
            try
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                cts.CancelAfter(TimeSpan.FromMilliseconds(10000));
                bool msgComplete = await ReadResponse(cts.Token, msgCount);
                if (msgComplete)
                {
                    result = true;
                    byte[] bytes = GetResponse().ToArray();
                    int copyLength = Math.Min(bytes.Length, resp.Length);
                    for (int i = 0; i < copyLength; i++)
                        resp[i] = bytes[i];
                }
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Polls the flag every 5 ms; the token is checked only between polls.
        /// </summary>
        public async Task<bool> ReadResponse(CancellationToken cancellationToken, int msgCount = 0)
        {
            while (!MsgComplete)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                else
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(5));
                }
            }
            return MsgComplete;
        }
		/// <summary>
		/// Clears response before subscribing so the reply builds from empty; the result comes from
		/// the last chunk's write.
		/// </summary>
		public async Task<bool> BleWrite(byte[] req, int delay)
		{
			bool result = false;
			try
			{
				response.Clear();
				if (notifyCharacteristic != null && notifyCharacteristic.CanRead)
				{
					// Waits 100 ms before subscribing when the notify characteristic is readable.
					await Task.Delay(100);
				}
				Subscribe(); // Updates enabled
				//send it
				await notifyCharacteristic.StartUpdatesAsync();
				int startingPosition = 0;
                gotAck = false;
				MsgComplete = false;
                while (startingPosition < req.Length)
                {
                    // Splits the request into chunks of at most 20 bytes; a 45-byte request goes
                    // out as 20, 20 and 5 bytes, with the given delay after each.
                    int packetLength = Math.Min(20, req.Length - startingPosition);
                    byte[] packet = new byte[packetLength];
                    Array.Copy(req, startingPosition, packet, 0, packetLength);
                    result = await writeCharacteristic.WriteAsync(packet);
                    if (delay > 0)
                    {
                        await Task.Delay(delay);
                    }
                    startingPosition += 20;
                }
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}
        /// <summary>
        /// Disconnects on a worker task, swallowing errors, then attaches DeviceDisconnected again
        /// so the disconnect event can still be raised.
        /// </summary>
        public async Task DisconnectDongle()
        {
            await Task.Run(async () =>
            {
                try
                {
                    await adapter.DisconnectDeviceAsync(connectedDevice);
                    adapter.DeviceDisconnected += DeviceDisconnected;
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
