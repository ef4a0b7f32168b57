/*
 * Stand-in for the receiver's native driver TfPvrDLL.DLL, which can't be had here. It exports
 * only the four functions that Tuner calls. The receiver's disk is the local folder named by the
 * environment variable TFPVR_DISK; a path that begins with "#:\" lies on it. Notifications are
 * posted to the window handed to TFStartNotifyDevice as X ClientMessage events, which Mono's
 * Windows Forms reads as posted messages (WM_USER, with the notification code as WParam). When
 * TFGetDiskSize finds the folder gone, it posts that the receiver was removed.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <X11/Xlib.h>

#define WM_USER 0x400
#define PVR_AFTERNOTIFYDEV_MSG 3002
#define PVR_DEVREMOVED_MSG 3003
#define PVR_AFTERCOPY_MSG 4000
#define PVR_COPYFAILED_MSG 4001

static Window notifyWindow;

static void PostNotification( long code )
{
	Display *display = XOpenDisplay( NULL );
	XEvent event;

	if ( display == NULL )
	{
		return;
	}
	memset( &event, 0, sizeof( event ) );
	event.xclient.type = ClientMessage;
	event.xclient.display = display;
	event.xclient.window = notifyWindow;
	event.xclient.message_type = XInternAtom( display, "_SWF_PostMessageAtom", False );
	event.xclient.format = 32;
	event.xclient.data.l[0] = (long) notifyWindow;
	event.xclient.data.l[1] = WM_USER;
	event.xclient.data.l[2] = code;
	event.xclient.data.l[3] = 0;
	XSendEvent( display, notifyWindow, False, NoEventMask, &event );
	XFlush( display );
	XCloseDisplay( display );
}

/* Maps a receiver path "#:\a\b" to TFPVR_DISK/a/b; any other path stays as it is. */
static void LocalPath( const char *path, char *result, size_t size )
{
	char *c;

	if ( strncmp( path, "#:\\", 3 ) == 0 )
	{
		snprintf( result, size, "%s/%s", getenv( "TFPVR_DISK" ), path + 3 );
	}
	else
	{
		snprintf( result, size, "%s", path );
	}
	for ( c = result; *c != '\0'; c++ )
	{
		if ( *c == '\\' )
		{
			*c = '/';
		}
	}
}

int TFDllAvailable( void )
{
	const char *disk = getenv( "TFPVR_DISK" );
	struct stat info;

	return disk != NULL && stat( disk, &info ) == 0 && S_ISDIR( info.st_mode );
}

void TFStartNotifyDevice( void *hwnd )
{
	notifyWindow = (Window) hwnd;
	PostNotification( PVR_AFTERNOTIFYDEV_MSG );
}

int TFCopyFile( const char *fileName, const char *fileLocation )
{
	char from[4096], to[4096], buffer[65536];
	FILE *source, *target;
	size_t count;
	int copied = 0;

	LocalPath( fileName, from, sizeof( from ) );
	LocalPath( fileLocation, to, sizeof( to ) );
	source = fopen( from, "rb" );
	if ( source != NULL && ( target = fopen( to, "wb" ) ) != NULL )
	{
		copied = 1;
		while ( ( count = fread( buffer, 1, sizeof( buffer ), source ) ) > 0 )
		{
			if ( fwrite( buffer, 1, count, target ) != count )
			{
				copied = 0;
			}
		}
		if ( fclose( target ) != 0 || ferror( source ) )
		{
			copied = 0;
		}
	}
	if ( source != NULL )
	{
		fclose( source );
	}
	PostNotification( copied ? PVR_AFTERCOPY_MSG : PVR_COPYFAILED_MSG );
	return copied;
}

int TFGetDiskSize( unsigned int *diskSize, unsigned int *diskFree )
{
	struct statvfs info;

	if ( statvfs( getenv( "TFPVR_DISK" ), &info ) != 0 )
	{
		PostNotification( PVR_DEVREMOVED_MSG );
		return 0;
	}
	*diskSize = (unsigned int) ( (unsigned long long) info.f_blocks * info.f_frsize / 1024 );
	*diskFree = (unsigned int) ( (unsigned long long) info.f_bavail * info.f_frsize / 1024 );
	return 1;
}
