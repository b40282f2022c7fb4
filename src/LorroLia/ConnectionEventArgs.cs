/*
 * Carries the device that BluetoothLEComm reports through BLEDeviceConnected.
 */
using System;
using Plugin.BLE.Abstractions.Contracts;

namespace LorroLia
{
    public class ConnectionEventArgs : EventArgs
    {
        public IDevice Device;

        public ConnectionEventArgs(IDevice device)
        {
            Device = device;
        }
    }
}
