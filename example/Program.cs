/*
 * Example of a caller of Bradelio: connects to the receiver, prints its disk sizes, copies a file
 * from the current folder to a folder on the receiver and copies it back under a local name.
 * Usage: Example <file> <receiver folder> <local copy>
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Bradelio;

namespace Example
{
	public class Program
	{
		private static bool _arrived;

		public static void Main( string[] args )
		{
			Tuner tuner = new Tuner();
			tuner.ConnectionCompleted += delegate( object sender, EventArgs e ) { Program.Arrived( "ConnectionCompleted", e ); };
			tuner.CopyCompleted += delegate( object sender, EventArgs e ) { Program.Arrived( "CopyCompleted", e ); };

			tuner.Connect();
			Program.Wait();
			if( tuner.IsConnected )
			{
				Console.WriteLine( "IsConnected: " + tuner.IsConnected );
				Console.WriteLine( "FreeDiskSize: " + tuner.FreeDiskSize() );
				Console.WriteLine( "TotalDiskSize: " + tuner.TotalDiskSize() );

				Console.WriteLine( "CopyToReceiver: " + tuner.CopyToReceiver( args[0], args[1] ) );
				Program.Wait();
				Console.WriteLine( "CopyFromReceiver: " + tuner.CopyFromReceiver( args[1] + "\\" + args[0], args[2] ) );
				Program.Wait();
			}
		}

		private static void Arrived( string name, EventArgs e )
		{
			Console.WriteLine( name + ": ErrorOccured " + ( (BradelioEventArgs) e ).ErrorOccured );
			Program._arrived = true;
		}

		/// <summary>
		/// Pumps Windows Forms messages, through which the driver's answers arrive, until an event
		/// has arrived or ten seconds have passed.
		/// </summary>
		private static void Wait()
		{
			DateTime end = DateTime.Now.AddSeconds( 10 );
			while( !Program._arrived && DateTime.Now < end )
			{
				Application.DoEvents();
				Thread.Sleep( 10 );
			}
			Program._arrived = false;
		}
	}
}
