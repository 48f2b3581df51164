/*
 * Event data naming a changed byte range by its start address and byte count, both set only
 * through the constructor.
 */
using System;

namespace ConfigurationStudio.Model
{
    public class DatabaseDataChangedEventArgs : EventArgs
    {
        public int StartAddress { get; private set; }
        public int NumBytes { get; private set; }

        public DatabaseDataChangedEventArgs(int startAddress, int numBytes)
        {
            StartAddress = startAddress;
            NumBytes = numBytes;
        }
    }
}
