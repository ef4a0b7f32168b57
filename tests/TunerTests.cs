/*
 * Runs each of Tuner's jobs as its callers do: the receiver's disk is a fresh folder named by
 * TFPVR_DISK, the driver stand-in answers through window messages, and each test pumps Windows
 * Forms messages until the event arrives.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Bradelio.Tests
{
	/// <summary>
	/// xUnit creates a new instance for each test and calls Dispose after it, so every test starts
	/// with fresh folders, a fresh Tuner and both event fields null.
	/// </summary>
	public class TunerTests : IDisposable
	{
		#region "Private variables"
		private string _disk;
		private string _local;
		private string _previousDirectory;
		private Tuner _tuner;
		/// <summary>
		/// Both fields stay null until their event fires, and WaitFor polls for non-null, so a test
		/// that waits for the same event twice must reset the field first.
		/// </summary>
		private BradelioEventArgs _connection;
		private BradelioEventArgs _copy;
		#endregion

		#region "Constructor"
		public TunerTests()
		{
			this._disk = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
			this._local = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
			// The DataFiles folder is created up front because the copy tests use it as the
			// receiver's target folder.
			Directory.CreateDirectory( Path.Combine( this._disk, "DataFiles" ) );
			Directory.CreateDirectory( this._local );
			// This is a process-wide setting that points the receiver's disk at _disk; the
			// driver-less test clears it and expects Connect to fail.
			Environment.SetEnvironmentVariable( "TFPVR_DISK", this._disk );
			this._previousDirectory = Environment.CurrentDirectory;
			// Relative names such as rec.rec and copy.rec resolve into _local; Dispose restores
			// the previous directory before deleting the folders.
			Environment.CurrentDirectory = this._local;

			this._tuner = new Tuner();
			// Handlers are attached before any Connect call so an early event is not missed.
			this._tuner.ConnectionCompleted += delegate( object sender, EventArgs e ) { this._connection = (BradelioEventArgs) e; };
			this._tuner.CopyCompleted += delegate( object sender, EventArgs e ) { this._copy = (BradelioEventArgs) e; };
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = this._previousDirectory;
			Directory.Delete( this._disk, true );
			Directory.Delete( this._local, true );
		}
		#endregion

		#region "Helpers"
		/// <summary>
		/// Answers arrive as window messages, so the test thread must pump them itself; it polls
		/// every 10 ms for up to 10 s, and the final check passes an event that lands right at the
		/// deadline.
		/// </summary>
		private void WaitFor( Func<bool> arrived )
		{
			DateTime end = DateTime.Now.AddSeconds( 10 );
			while( !arrived() && DateTime.Now < end )
			{
				Application.DoEvents();
				Thread.Sleep( 10 );
			}
			Assert.True( arrived(), "The event did not arrive in time." );
		}

		private void Connect()
		{
			this._tuner.Connect();
			// If _connection is already set from an earlier connect, this returns at once.
			this.WaitFor( () => this._connection != null );
		}

		private void WaitForCopy()
		{
			this.WaitFor( () => this._copy != null );
		}
		#endregion

		#region "Jobs"
		[Fact]
		public void Connect_CompletesAndSetsIsConnected()
		{
			this.Connect();

			Assert.False( this._connection.ErrorOccured );
			Assert.True( this._tuner.IsConnected );
		}

		[Fact]
		public void CopyToReceiver_PutsTheFileInTheReceiversFolder()
		{
			File.WriteAllText( "rec.rec", "recording" );
			this.Connect();

			Assert.True( this._tuner.CopyToReceiver( "rec.rec", "DataFiles" ) );
			this.WaitForCopy();

			Assert.False( this._copy.ErrorOccured );
			Assert.Equal( "recording", File.ReadAllText( Path.Combine( this._disk, "DataFiles", "rec.rec" ) ) );
		}

		[Fact]
		public void CopyFromReceiver_BringsTheFileBackUnderTheLocalName()
		{
			File.WriteAllText( Path.Combine( this._disk, "DataFiles", "rec.rec" ), "recording" );
			this.Connect();

			Assert.True( this._tuner.CopyFromReceiver( "DataFiles\\rec.rec", "copy.rec" ) );
			this.WaitForCopy();

			Assert.False( this._copy.ErrorOccured );
			Assert.Equal( "recording", File.ReadAllText( "copy.rec" ) );
		}

		[Fact]
		public void DiskSizes_AreReadOnceConnected()
		{
			this.Connect();

			uint free = this._tuner.FreeDiskSize();
			uint total = this._tuner.TotalDiskSize();

			Assert.NotEqual( 0u, free );
			Assert.NotEqual( 0u, total );
			Assert.True( free <= total );
		}
		#endregion

		#region "Error paths"
		[Fact]
		public void Connect_WithoutTheDriver_ReportsAnErrorAndStaysDisconnected()
		{
			// The constructor sets the variable again for the next test.
			Environment.SetEnvironmentVariable( "TFPVR_DISK", null );

			this.Connect();

			Assert.True( this._connection.ErrorOccured );
			Assert.False( this._tuner.IsConnected );
			// Without the variable, a second Tuner's Connect also returns false straight away.
			Assert.False( new Tuner().Connect() );
		}

		[Fact]
		public void Connect_AfterTheReceiverWasRemoved_ConnectsAgain()
		{
			this.Connect();
			Directory.Delete( this._disk, true );
			// Nothing fires on its own; this call is what lets the tuner notice the missing disk,
			// and IsConnected drops later, hence the wait.
			this._tuner.FreeDiskSize();
			this.WaitFor( () => !this._tuner.IsConnected );

			Directory.CreateDirectory( this._disk );
			// Without this reset, Connect would return on the old event instead of waiting for the
			// new one.
			this._connection = null;
			this.Connect();

			Assert.True( this._tuner.IsConnected );
		}

		[Fact]
		public void Notifications_WithoutSubscribers_RaiseNoException()
		{
			Exception thrown = null;
			ThreadExceptionEventHandler record = delegate( object sender, ThreadExceptionEventArgs e ) { thrown = e.Exception; };
			// Exceptions thrown while DoEvents handles a message go to
			// Application.ThreadException, so the test records them here.
			Application.ThreadException += record;
			try
			{
				File.WriteAllText( "rec.rec", "recording" );
				// This tuner has no subscribers, so both of its copy notifications, including the
				// failing one, must be handled without error.
				Tuner tuner = new Tuner();
				tuner.Connect();
				this.WaitFor( () => tuner.IsConnected );
				tuner.CopyToReceiver( "rec.rec", "DataFiles" );
				tuner.CopyToReceiver( "missing.rec", "DataFiles" );

				// The form handles the notifications in order, so this one arrives last.
				this.Connect();
			}
			finally
			{
				Application.ThreadException -= record;
			}

			Assert.Null( thrown );
		}

		[Fact]
		public void Copy_OfAMissingSource_ReportsAnError()
		{
			this.Connect();

			// A missing source makes CopyToReceiver return false, yet CopyCompleted still arrives
			// and carries the error.
			Assert.False( this._tuner.CopyToReceiver( "missing.rec", "DataFiles" ) );
			this.WaitForCopy();

			Assert.True( this._copy.ErrorOccured );
		}

		[Fact]
		public void DiskSizes_AreZeroBeforeTheConnectionCompletes()
		{
			// No wait follows Connect, so the sizes are read before the connection completes and
			// come back as zero.
			this._tuner.Connect();

			Assert.Equal( 0u, this._tuner.FreeDiskSize() );
			Assert.Equal( 0u, this._tuner.TotalDiskSize() );
		}
		#endregion
	}
}
