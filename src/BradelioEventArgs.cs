/*
 * Carries a message's parameter value and an error flag from the driver notifications to Tuner's
 * event subscribers.
 */
using System;

namespace Bradelio
{
	public class BradelioEventArgs : EventArgs
	{
		private IntPtr _lParam;
		private Boolean _errorOccured;

		public BradelioEventArgs( IntPtr LParam, Boolean ErrorOccured )
		{
			this._lParam = LParam;
			this._errorOccured = ErrorOccured;
		}

		public IntPtr LParam
		{
			get { return this._lParam; }
		}

		public Boolean ErrorOccured
		{
			get { return this._errorOccured; }
		}
	}
}
