/*
 * Wraps the receiver's native driver library in a class that connects, copies files and reads disk
 * space. Connect hands the window handle of a hidden message-handling form to the driver. The
 * driver answers later with window messages, which the form turns into events that Tuner passes on
 * as ConnectionCompleted and CopyCompleted. The _connected flag is the shared state: it becomes
 * true only when the driver's connection message arrives and false again when the device is
 * removed, and the disk-space methods query the driver only while it is set. Disk sizes are
 * therefore meaningful only after Connect has completed through its event.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Bradelio
{
	public class Tuner
	{
		#region "DLL imports"
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFDllAvailable")]
		private static extern System.Boolean TFDllAvailable();
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFGetInternalHandle")]
		private static extern HandleRef TFGetInternalHandle();
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFGetVendorID")]
		private static extern uint TFGetVendorID();
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFGetProductID")]
		private static extern uint TFGetProductID();
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFGetDeviceVersion")]
		private static extern ushort TFGetDeviceVersion();

		[DllImport("TfPvrDLL.DLL", EntryPoint="TFIsActive")]
		private static extern System.Boolean TFIsActive();
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFGetAttemptRetry")]
		private static extern string TFGetAttemptRetry();
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFSetAttemptRetry")]
		private static extern void TFSetAttemptRetry(
			char attemptRetry);
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFGetFiles")]
		private static extern long TFGetFiles();
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFSetFiles")]
		private static extern void TFSetFiles(
			long files);
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFGetTurboMode")]
		private static extern bool TFGetTurboMode();
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFSetTurboMode")]
		private static extern void TFSetTurboMode(
			bool turboMode);
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="PVRGetCurrentDirectory")]
		private static extern uint PVRGetCurrentDirectory(
			uint bufferLength,
			StringBuilder buffer);
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="PVRSetCurrentDirectory")]
		private static extern bool PVRSetCurrentDirectory(
			string pathName);
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFGetDiskSize")]
		private static extern bool TFGetDiskSize(
			ref uint diskSize,
			ref uint diskFree);

		[DllImport("TfPvrDLL.DLL",  EntryPoint="TFStartNotifyDevice")]
		private static extern void TFStartNotifyDevice(IntPtr hwnd);
		
		[DllImport("TfPvrDLL.DLL", EntryPoint="TFCopyFile")]
		private static extern bool TFCopyFile(
			string fileName,
			string fileLocation);
		#endregion

		#region "Custom events"
		public event EventHandler CopyCompleted;
		public event EventHandler ConnectionCompleted;
		#endregion

		#region "Private variables"
		// Handelt de berichten af na een Operatie.
		private TFDllMessageHandler messageHandler = new TFDllMessageHandler();
		/// <summary>
		/// Set true only by the connection notification and cleared by the device-removed one;
		/// Connect and both disk-size methods check it.
		/// </summary>
		private bool _connected;
		#endregion
		
		#region "Constructor"
		/// <summary>
		/// Wires four of the handler's events; the handler field is already created before this
		/// body runs.
		/// </summary>
		public Tuner()
		{
			this.messageHandler.AfterNotifyDevice += new EventHandler( this.AfterNotifyDevice );
			this.messageHandler.DeviceRemoved += new EventHandler( this.DeviceRemoved );
			this.messageHandler.AfterCopy += new EventHandler( this.AfterCopy );
			this.messageHandler.CopyFailed += new EventHandler( this.CopyFailed );
		}
		#endregion
		
		public bool IsConnected
		{
			get { return this._connected; }
		}

		/// <summary>
		/// Starts an asynchronous connection and returns the current flag, so a first call normally
		/// returns false and the outcome arrives later through ConnectionCompleted. When already
		/// connected it does nothing and returns true.
		/// </summary>
		public bool Connect()
		{
			// Alleen uitvoeren bij disconnected
			if( !this._connected )
			{
				// De dll is aanwezig
				if(TFDllAvailable())
				{
					// Start Connection
					TFStartNotifyDevice(this.messageHandler.Handle);
				}
				// De dll is niet aanwezig
				else
				{
					this._connected = false;

					// ErrorOccured is set so listeners learn that the driver library is
					// unavailable.
					if ( this.ConnectionCompleted != null )
					{
						ConnectionCompleted(this, new BradelioEventArgs( IntPtr.Zero, true ));
					}
				}
			}
			// Give back status
			return this._connected;
		}
		
		#region "Public methods"
		public bool CopyFromReceiver(string fileSource, string fileDestionation)
		{
			// The source lies on the receiver and goes first, as in CopyToReceiver: source
			// DataFiles\rec.rec becomes #:\DataFiles\rec.rec, copied to the local destination.
			return TFCopyFile( "#:\\" + fileSource, fileDestionation );
		}
		
		public bool CopyToReceiver( string fileSource, string fileDestination)
		{
			// The receiver path appends the source name to the destination folder: source rec.rec
			// and destination DataFiles give #:\DataFiles\rec.rec.
			return TFCopyFile( fileSource, "#:\\" + fileDestination + "\\" + fileSource );
		}
		#endregion

		#region "Evenhandlers"
		/// <summary>
		///  A notification from the Bradelio receiver that a connection was initiated.
		/// </summary>
		private void AfterNotifyDevice(object sender, EventArgs e)
		{
			this._connected = true;
			if ( this.ConnectionCompleted != null )
			{
				this.ConnectionCompleted( this, new BradelioEventArgs( IntPtr.Zero, false ) );
			}
		}

		/// <summary>
		///  A notification from the Bradelio receiver that the device was removed.
		/// </summary>
		private void DeviceRemoved(object sender, EventArgs e)
		{
			this._connected = false;
		}
		
		/// <summary>
		///  A notification from the Bradelio receiver that a copy operation was successful.
		/// </summary>
		private void AfterCopy(object sender, EventArgs e)
		{
			if ( this.CopyCompleted != null )
			{
				this.CopyCompleted( this, new BradelioEventArgs( IntPtr.Zero, false ) );
			}
		}

		/// <summary>
		///  A notification from the Bradelio receiver that a copy operation failed.
		/// </summary>
		private void CopyFailed(object sender, EventArgs e)
		{
			// Failure goes through the same CopyCompleted event and differs only by ErrorOccured
			// being true.
			if ( this.CopyCompleted != null )
			{
				this.CopyCompleted( this, new BradelioEventArgs( IntPtr.Zero, true ) );
			}
		}
		#endregion

		#region "Disk size"
		/// <summary>
		/// Return the amount of diskspace available on the receiver.
		/// </summary>
		public System.UInt32 FreeDiskSize()
		{
			// Both values stay 0 when not connected, so 0 is returned in that case.
			System.UInt32 lDiskSize = 0;
			System.UInt32 lDiskFree = 0;

			// Alleen uitvoeren bij connected
			if( this._connected )
			{
				TFGetDiskSize(ref lDiskSize, ref lDiskFree);
			}
			return lDiskFree;
		}

		public System.UInt32 TotalDiskSize()
		{
			System.UInt32 lDiskSize = 0;
			System.UInt32 lDiskFree = 0;

			// Alleen uitvoeren bij connected
			if( this._connected )
			{
				// Same driver call as FreeDiskSize, but here the total rather than the free figure
				// is kept.
				TFGetDiskSize(ref lDiskSize, ref lDiskFree);
			}
			return lDiskSize;
		}
		#endregion
	}	
}
