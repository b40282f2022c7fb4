/*
 * Carries the bytes of one complete frame for PeriodicDataUpdated.
 */
using System;

namespace LorroLia
{
    public class PeriodicDataEventArgs : EventArgs
    {
        public byte[] Data;

        public PeriodicDataEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
