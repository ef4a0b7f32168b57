/*
 * Hidden form whose window handle the driver posts its notifications to. WndProc picks the
 * notification by the message's WParam value and raises the matching event.
 */
using System;
using System.Windows.Forms;

namespace Bradelio
{
	internal class TFDllMessageHandler : System.Windows.Forms.Form
	{
		/// <summary>
		/// Notification codes are compared against WParam, not used as message IDs.
		/// </summary>
		private const uint PVR_BEFORENOTIFYDEV_MSG = 3000;
		private const uint PVR_TRYNOTIFYDEV_MSG = 3001;
		private const uint PVR_AFTERNOTIFYDEV_MSG = 3002;
		private const uint PVR_DEVREMOVED_MSG = 3003;

		private const uint PVR_AFTERCOPY_MSG = 4000;
		private const uint PVR_COPYFAILED_MSG = 4001;

		#region "Events"
		public event EventHandler BeforeNotifyDevice;
		public event EventHandler TryNotifyDevice;
		public event EventHandler AfterNotifyDevice;
		public event EventHandler DeviceRemoved;
		public event EventHandler AfterCopy;
		public event EventHandler CopyFailed;
		#endregion

		#region "Public methods"
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Any message whose WParam equals one of these codes raises an event, whatever its
			// message ID. The event arguments carry the parameter value and a false error flag.
			switch((uint) m.WParam.ToInt32())
			{
				case PVR_BEFORENOTIFYDEV_MSG:
					// Each event is raised only when it has subscribers; Tuner subscribes to four
					// of them.
					if ( this.BeforeNotifyDevice != null )
					{
						this.BeforeNotifyDevice( this, new BradelioEventArgs(m.LParam, false) );
					}
					break;

				case PVR_TRYNOTIFYDEV_MSG:
					if ( this.TryNotifyDevice != null )
					{
						this.TryNotifyDevice( this, new BradelioEventArgs(m.LParam, false) );
					}
					break;

				case PVR_AFTERNOTIFYDEV_MSG:
					if ( this.AfterNotifyDevice != null )
					{
						this.AfterNotifyDevice( this, new BradelioEventArgs(m.LParam, false) );
					}
					break;

				case PVR_DEVREMOVED_MSG:
					if ( this.DeviceRemoved != null )
					{
						this.DeviceRemoved( this, new BradelioEventArgs(m.LParam, false) );
					}
					break;

				case PVR_AFTERCOPY_MSG:
					if ( this.AfterCopy != null )
					{
						this.AfterCopy( this, new BradelioEventArgs(m.LParam, false) );
					}
					break;

				case PVR_COPYFAILED_MSG:
					if ( this.CopyFailed != null )
					{
						this.CopyFailed( this, new BradelioEventArgs(m.LParam, false) );
					}
					break;

			}
			// Every message still goes to the base form, so normal window processing continues.
			base.WndProc( ref m );
		}
		#endregion

		#region "Code created by Visual Studio"
		public TFDllMessageHandler()
		{
			this.InitializeComponent();
		}

		private void InitializeComponent()
		{
				this.SuspendLayout();
				this.Name = "TFDllMessageHandler";
				this.ResumeLayout(false);
	
		}
		#endregion
	}
}
