/*
 * Shows one block of diagnostic data inside a DatabaseModel as bindable properties. The block
 * starts at the start address of a MappedItem and holds three 4-byte counters at offsets 0, 4 and
 * 8 and two 1-byte status codes at 12 and 13. Each getter reads from the database when it is
 * called, so nothing is cached here. The constructor registers the block's address with the
 * database and subscribes to its data-changed event. HandleDatabaseDataChanged raises a property
 * change only for fields whose bytes overlap the changed range. An address change moves the
 * registration, and Dispose unsubscribes and unregisters.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using ConfigurationStudio.Model;
using System.Collections.Generic;

namespace ConfigurationStudio.ViewModel
{
	public class DiagnosticsObjectViewModel : ViewModelBase, IDisposable
	{
		#region Private Members
		private DatabaseModel _database;
		private DatabaseViewModel.MappedItem _mappedItem;
		/// <summary>
		/// Address most recently passed to AddDiagnosticsAddress, kept so that registration can
		/// still be removed after the mapped item's StartAddress has already changed.
		/// </summary>
		private Int32 _lastAddress;
		
		/// <summary>
		/// Turns a status byte into its text; CurrentStatus and LastError show a byte missing from
		/// this table as a decimal number.
		/// </summary>
		private readonly static Dictionary<byte, string> STATUS_MESSAGES = new Dictionary<byte, string> 
		{ 
			{0, "No Error"},
			{239, "No Connection"},
			{240, "Invalid Data Address"},
			{241, "Data Error"},
			{242, "Write to Read Only"},
			{243, "Read from Write Only"},
			{244, "Target Busy"},
			{245, "Target Error"},
			{246, "Cannot Execute"},
			{247, "Mode Error"},
			{248, "Other Error"},
			{249, "Memory Error"},
			{250, "Receive Error"},
			{251, "Invalid Function"},
			{252, "Invalid Packet"},
			{253, "Security Error"},
			{254, "Checksum Error"},
			{255, "Timeout Error"},
		};
		
		/// <summary>
		/// Byte offsets from Address: the counters take bytes 0–3, 4–7 and 8–11, followed by one
		/// status byte at 12 and one at 13, which makes 14 bytes in all.
		/// </summary>
		private const int TX_COUNTER_OFFSET = 0;
		private const int RX_COUNTER_OFFSET = 4;
		private const int RX_ERROR_COUNTER_OFFSET = 8;
		private const int CURRENT_STATUS_OFFSET = 12;
		private const int LAST_ERROR_OFFSET = 13;
		#endregion Private Members
		
		#region Public Properties
		/// <summary>
		/// Null when there is no mapped item.
		/// </summary>
		public String Name
		{
			get
			{
				if (this._mappedItem != null)
				{
					return this._mappedItem.ToString();
				}
				
				return null;
			}
		}
		
		public int Index
		{
			get
			{
				if (this._mappedItem != null)
				{
					return this._mappedItem.Index;
				}
				
				return 0;
			}
		}
		
		/// <summary>
		/// Without a mapped item this is 0, so the counter and status getters then read at the bare
		/// offsets.
		/// </summary>
		public int Address
		{
			get
			{
				if (this._mappedItem != null)
				{
					return (this._mappedItem.StartAddress);
				}
				
				return 0;
			}
		}
		
		public uint TxCounter
		{
			get
			{
				uint ret;
				byte[] data = new byte[4];
				
				if (this._database != null)
				{
					data = this._database.GetBytes(this.Address + TX_COUNTER_OFFSET, 4);
					
					// Bytes are reversed when the host and device byte order differ, and
					// used as read otherwise. With no online device they are always used as read.
					if (((BitConverter.IsLittleEndian == true) && (this._database.OnlineDevice != null) && (this._database.OnlineDevice.DeviceEndianness == SolbeVo.Device_Discovery.SytarexDeviceEndianness.BIG_ENDIAN))
					 || ((BitConverter.IsLittleEndian == false) && (this._database.OnlineDevice != null) && (this._database.OnlineDevice.DeviceEndianness == SolbeVo.Device_Discovery.SytarexDeviceEndianness.LITTLE_ENDIAN)))
					{
						// Example: a big-endian device's bytes 00 00 00 01 are reversed to 01 00
						// 00 00, which a little-endian host reads as 1.
						ret = BitConverter.ToUInt32(data.Reverse().ToArray(), 0);
					}
					else
					{
						ret = BitConverter.ToUInt32(data, 0);
					}
				
					return ret;
				}
				
				// Returns 0 when there is no database.
				return 0;
			}
		}
		
		public uint RxCounter
		{
			get
			{
				uint ret;
				byte[] data = new byte[4];
				
				if (this._database != null)
				{
					data = this._database.GetBytes((this.Address + RX_COUNTER_OFFSET), 4);
					
					// Same byte-order rule as TxCounter, applied to the receive counter at offset
					// 4.
					if (((BitConverter.IsLittleEndian == true) && (this._database.OnlineDevice != null) && (this._database.OnlineDevice.DeviceEndianness == SolbeVo.Device_Discovery.SytarexDeviceEndianness.BIG_ENDIAN))
					 || ((BitConverter.IsLittleEndian == false) && (this._database.OnlineDevice != null) && (this._database.OnlineDevice.DeviceEndianness == SolbeVo.Device_Discovery.SytarexDeviceEndianness.LITTLE_ENDIAN)))
					{
						ret = BitConverter.ToUInt32(data.Reverse().ToArray(), 0);
					}
					else
					{
						ret = BitConverter.ToUInt32(data, 0);
					}
				
					return ret;
				}
				
				return 0;
			}
		}
		
		public uint RxErrorCounter
		{
			get
			{
				uint ret;
				byte[] data = new byte[4];
				
				if (this._database != null)
				{
					data = this._database.GetBytes((this.Address + RX_ERROR_COUNTER_OFFSET), 4);
					
					// Same byte-order rule again, for the receive error counter at offset 8.
					if (((BitConverter.IsLittleEndian == true) && (this._database.OnlineDevice != null) && (this._database.OnlineDevice.DeviceEndianness == SolbeVo.Device_Discovery.SytarexDeviceEndianness.BIG_ENDIAN))
					 || ((BitConverter.IsLittleEndian == false) && (this._database.OnlineDevice != null) && (this._database.OnlineDevice.DeviceEndianness == SolbeVo.Device_Discovery.SytarexDeviceEndianness.LITTLE_ENDIAN)))
					{
						ret = BitConverter.ToUInt32(data.Reverse().ToArray(), 0);
					}
					else
					{
						ret = BitConverter.ToUInt32(data, 0);
					}
				
					return ret;
				}
				
				return 0;
			}
		}
		
		public string CurrentStatus
		{
			get
			{
				if (this._database != null)
				{
					// Example: byte 244 is in the table and shows "Target Busy", while 17 is not
					// and shows "17".
					byte tempStatus = this._database.GetUInt8(this.Address + CURRENT_STATUS_OFFSET);
					
					if (DiagnosticsObjectViewModel.STATUS_MESSAGES.ContainsKey(tempStatus))
					{
						return DiagnosticsObjectViewModel.STATUS_MESSAGES[tempStatus];
					}
					else
					{
						return String.Format("{0:D}", tempStatus);
					}
				}
				
				// Null when there is no database, so the binding shows nothing instead of a
				// status.
				return null;
			}
		}
		
		public string LastError
		{
			get
			{
				if (this._database != null)
				{
					// Same lookup as CurrentStatus, applied to the byte one place later.
					byte tempStatus = this._database.GetUInt8(this.Address + LAST_ERROR_OFFSET);
					
					if (DiagnosticsObjectViewModel.STATUS_MESSAGES.ContainsKey(tempStatus))
					{
						return DiagnosticsObjectViewModel.STATUS_MESSAGES[tempStatus];
					}
					else
					{
						return String.Format("{0:D}", tempStatus);
					}
				}
				
				return null;
			}
		}
		
		public ICommand ResetCounters
		{
			get;
			private set;
		}
		#endregion Public Properties
		
		#region Constructors
		public DiagnosticsObjectViewModel(DatabaseModel database, DatabaseViewModel.MappedItem mappedItem)
		{
			this._database = database;
			this._mappedItem = mappedItem;
			// Recorded at registration so that Dispose and later address changes remove exactly
			// the address that was added.
			this._lastAddress = this.Address;
			if (this._database != null) this._database.AddDiagnosticsAddress(this.Address);
			
			this.ResetCounters = new RelayCommand(ExecuteResetCounters);
			
			// Listens for StartAddress and Index changes so that the database registration and the
			// bound Address and Index stay in step with the item.
			this._mappedItem.PropertyChanged += MappedItemPropertyChanged;
			
			if (this._database != null)
			{
				this._database.DatabaseDataChanged += HandleDatabaseDataChanged;
			}
		}
		
		/// <summary>
		/// Runs Dispose if it was never called; Dispose suppresses this finalizer once it has run.
		/// </summary>
		~DiagnosticsObjectViewModel()
		{
			Dispose();
		}
		#endregion Constructors
		
		#region IDisposable
		public void Dispose()
		{
			if (this._mappedItem != null) this._mappedItem.PropertyChanged -= MappedItemPropertyChanged;
			if (this._database != null) this._database.DatabaseDataChanged -= HandleDatabaseDataChanged;
			// Uses _lastAddress, the address that was actually registered, not a value read from
			// the item now.
			if (this._database != null) this._database.RemoveDiagnosticsAddress(this._lastAddress);
			
			GC.SuppressFinalize(this);
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Uses the mapped item's Equals, so callers can find the view model that belongs to a
		/// given item.
		/// </summary>
		public bool ContainsMappedItem(DatabaseViewModel.MappedItem item)
		{
			return this._mappedItem.Equals(item);
		}
		#endregion Public Methods
		
		#region Private Methods
		/// <summary>
		/// Writes four zero bytes over each of the three counters, passing true for every call. The
		/// two status bytes are left unchanged.
		/// </summary>
		private void ExecuteResetCounters()
		{
			byte[] buffer = new byte[4];
			
			if (this._database != null) this._database.SetBytes(this.Address + TX_COUNTER_OFFSET, buffer, true);
			if (this._database != null) this._database.SetBytes(this.Address + RX_COUNTER_OFFSET, buffer, true);
			if (this._database != null) this._database.SetBytes(this.Address + RX_ERROR_COUNTER_OFFSET, buffer, true);
		}
		
		private void MappedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (((sender) is DatabaseViewModel.MappedItem) && (e != null))
			{
				// Removes the old address before adding the new one and then records the new one,
				// so this object keeps a single registration.
				if (e.PropertyName == "StartAddress")
				{
					if (this._database != null) this._database.RemoveDiagnosticsAddress(this._lastAddress);
					if (this._database != null) this._database.AddDiagnosticsAddress(this.Address);
					this._lastAddress = this.Address;
					
					this.RaisePropertyChanged("Address");
				}
				else if (e.PropertyName == "Index")
				{
					this.RaisePropertyChanged("Index");
				}
			}
		}
		
		void HandleDatabaseDataChanged(DatabaseDataChangedEventArgs e)
		{
			Int32 temp = this.Address + TX_COUNTER_OFFSET;
			
			// Half-open overlap test between the field [temp, temp+4) and the change
			// [StartAddress, StartAddress+NumBytes). Example: with Address 100 the TxCounter bytes
			// are 100–103; a 4-byte change at 102 overlaps because 100 < 106 and 102 < 104, while
			// a change starting at 104 does not.
			if ((temp < (e.StartAddress + e.NumBytes)) && (e.StartAddress < (temp + 4)))
			{
				this.RaisePropertyChanged("TxCounter");
			}
			
			temp = this.Address + RX_COUNTER_OFFSET;
			
			if ((temp < (e.StartAddress + e.NumBytes)) && (e.StartAddress < (temp + 4)))
			{
				this.RaisePropertyChanged("RxCounter");
			}
			
			temp = this.Address + RX_ERROR_COUNTER_OFFSET;
			
			if ((temp < (e.StartAddress + e.NumBytes)) && (e.StartAddress < (temp + 4)))
			{
				this.RaisePropertyChanged("RxErrorCounter");
			}
			
			temp = this.Address + CURRENT_STATUS_OFFSET;
			
			// The status fields are one byte wide, so the upper bound here is temp + 1.
			if ((temp < (e.StartAddress + e.NumBytes)) && (e.StartAddress < (temp + 1)))
			{
				this.RaisePropertyChanged("CurrentStatus");
			}
			
			temp = this.Address + LAST_ERROR_OFFSET;
			
			if ((temp < (e.StartAddress + e.NumBytes)) && (e.StartAddress < (temp + 1)))
			{
				this.RaisePropertyChanged("LastError");
			}
		}
		#endregion Private Methods
	}
}
