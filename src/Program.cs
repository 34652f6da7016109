/*
 * Starts the program and runs its main loops by hand rather than through Application.Run. Main
 * fixes the culture, deletes old logs, checks a server for a newer version, reads command-line
 * flags and initializes subsystems in a fixed order. It then goes straight to the editor (RunNed)
 * or the game (RunValvilio), or shows a startup splash that picks between them, and shuts
 * subsystems down at the end. Each loop interleaves message pumping with per-frame Process calls
 * on the renderer, network and editor. Public static fields act as shared flags that other code
 * reads and sets, such as Quit, the stress-test controls and the VR switches.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Valvilio.Properties;
using Valvilio.GUI;
using Valvilio.NED;

namespace Valvilio
{
	static class Program
	{
		/// <summary>
		/// Integer build number; the version downloaded into AvailableVersion is parsed in the same
		/// integer form.
		/// </summary>
		public const int Version = 300;
		public const int ValvilioVersion = Version;
	
		/// <summary>
		/// Win32 message functions used to pump the thread's queue directly on Windows instead of
		/// through Application.DoEvents.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "user32.dll" )]
		private static extern uint PeekMessage( ref MSG lpMsg, System.IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMessage );
		[System.Runtime.InteropServices.DllImport( "user32.dll" )]
		private static extern uint TranslateMessage( ref MSG lpMsg );
		[System.Runtime.InteropServices.DllImport( "user32.dll" )]
		private static extern uint DispatchMessage( ref MSG lpmsg );
		[System.Runtime.InteropServices.DllImport( "user32.dll" )]
		private static extern uint GetQueueStatus( QS flags );
		[System.Runtime.InteropServices.DllImport( "kernel32.dll" )]
		private static extern uint GetTickCount();
		
		/// <summary>
		/// Win32 message-range bounds; the mouse bounds split the pump in RunValvilio into mouse
		/// and non-mouse ranges.
		/// </summary>
		private const uint WM_KEYFIRST = 0x100;
		private const uint WM_KEYLAST = 0x0109;
		private const uint WM_MOUSEFIRST = 0x200;
		private const uint WM_MOUSELAST = 0x20E;

		/// <summary>
		/// Win32 queue-status flags in the form GetQueueStatus takes.
		/// </summary>
		[Flags]
		public enum QS : uint
		{
			ALLEVENTS		= 0x04BFU,
			ALLINPUT		= 0x04FFU,
			ALLPOSTMESSAGE	= 0x0100U,
			HOTKEY			= 0x0080U,
			INPUT			= 0x0407U,
			KEY				= 0x0001U,
			MOUSE			= 0x0006U,
			MOUSEBUTTON		= 0x0004U,
			MOUSEMOVE		= 0x0002U,
			PAINT			= 0x0020U,
			POSTMESSAGE		= 0x0008U,
			RAWINPUT		= 0x0400U,
			SENDMESSAGE		= 0x0040U,
			TIMER			= 0x0010U,
		}

		/// <summary>
		/// Matches the Win32 POINT layout; the implicit conversions let it swap freely with
		/// System.Drawing.Point.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		private struct POINT
		{
			public int X;
			public int Y;
			
			public POINT( int x, int y ) { X = x; Y = y; }
			public static implicit operator Point( POINT p )
			{ return new Point(p.X, p.Y); }
			public static implicit operator POINT( Point p )
			{ return new POINT(p.X, p.Y); }
		}

		/// <summary>
		/// Sequential layout matching Win32 MSG, so PeekMessage can fill it by reference.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		private struct MSG
		{
			public IntPtr hwnd;
			public uint message;
			public IntPtr wParam;
			public IntPtr lParam;
			public uint time;
			public POINT pt;
		}
	
		/// <summary>
		/// Paths are resolved from the running assembly's folder, not the working directory, so
		/// launching from elsewhere still finds assets.gob.
		/// </summary>
		public static string ExecutableDirectory { get { return System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ); } }
		public static string AssetsGOBPath { get { return Path.Combine( ExecutableDirectory, "assets.gob" ); } }
		public static string ExecutableFilePath { get { return Path.Combine( ExecutableDirectory, "valvilio.exe" ); } }
		
		/// <summary>
		/// Polled by RunValvilio each iteration, which closes the main form when it is set; Main's
		/// splash loop also stops on it.
		/// </summary>
		public static bool Quit = false;
		public static bool DumpDebug = false;
		
		/// <summary>
		/// While StressTest is on, RunValvilio loads random levels and ends each after
		/// StressTestIntervalSec seconds; Pause freezes the countdown and Skip ends the current
		/// level at once.
		/// </summary>
		public static bool StressTest = false;
		public static bool StressTestPause = false;
		public static bool StressTestSkip = false;
		public static int StressTestIntervalSec = 10;
		public static Label StressTestLevelLabel = null;
		
		// Debugging flags
		public static bool AudioEnvironmentDebug = false;
		public static bool AnimationDebug = false;
		public static bool LaunchSounds = true;
		public static bool PrecacheAssets = true;
		public static Vec3? TeleportPos = null;
		public static Orient? TeleportOrient = null;
		public static bool VR = false;
		public static bool FakeVR = false;

		/// <summary>
		/// The cast assumes the named resource decodes to a bitmap.
		/// </summary>
		public static Bitmap LoadAssetImage( string filename )
		{ return (Bitmap)Image.FromStream( Resource.GetFile( filename ) ); }

		public static GOB valvilioAssetsGOB = null;
		public static bool ForceUpdateVRRequest = false;
		
		public static bool IsXmas = false;

		public static bool InAppDownloadSupported = true;
		/// <summary>
		/// Stays -1 when the version check is skipped, fails or returns text that isn't an integer.
		/// </summary>
		public static int AvailableVersion = -1;

		/// <summary>
		/// The buffer is sized from the stream's Length and filled by one Read call; a missing
		/// resource gives null.
		/// </summary>
		public static byte[] GetEmbeddedFile( string name )
		{
			Stream file = Resource.GetFile( name );
			if( file == null )
				return null;

			byte[] data = new byte[file.Length];
			file.Read( data, 0, (int)file.Length );
			return data;
		}

		/// <summary>
		/// srt.dat holds an int count followed by that many named entries; the first entry whose
		/// name matches case-insensitively comes back as an in-memory stream. Any exception,
		/// including a missing srt.dat, gives null, as does no match.
		/// </summary>
		public static Stream GetSRT( string name )
		{
			try
			{
				ZipUtil srt = new ZipUtil_Stream( Resource.GetFile("srt.dat") );
				int num = srt.ReadInt();
				for( int i = 0; i < num; ++i )
				{
					string fname;
					byte[] data = srt.ExtractFile( out fname );

					if( fname.Equals( name, StringComparison.InvariantCultureIgnoreCase ) )
						return new MemoryStream( data );
				}
			}
			catch { }

			return null;
		}

		public static bool useSplashScreen = false;
		/// <summary>
		/// Detected by whether the Mono.Runtime type can be found.
		/// </summary>
		static readonly bool IsMono = Type.GetType( "Mono.Runtime" ) != null;

		public static void ProcessAllMessages( uint start, uint end )
		{
			// Mono has no Win32 queue: its WinForms queue is pumped once per frame instead.
			if( IsMono )
			{
				if( start == 0 ) Application.DoEvents();
				return;
			}
			MSG mess = new MSG();
			// 0x0001 is PM_REMOVE, so each peeked message is taken off the queue; the loop drains
			// every message in the range before returning.
			while( PeekMessage( ref mess, System.IntPtr.Zero, start, end, 0x0001 ) != 0 )
			{
				TranslateMessage( ref mess );
				DispatchMessage( ref mess );
			}
		}
		
		/// <summary>
		/// Dispatches at most one message from the range and leaves the rest queued for later
		/// calls; does nothing on Mono.
		/// </summary>
		private static void ProcessSingleMessages( uint start, uint end )
		{
			if( IsMono )
				return;
			MSG mess = new MSG();
			if( PeekMessage( ref mess, System.IntPtr.Zero, start, end, 0x0001 ) != 0 )
			{
				TranslateMessage( ref mess );
				DispatchMessage( ref mess );
			}
		}
		
		/// <summary>
		/// Editor loop that runs until the editor's main form is gone, processing the editor, its
		/// 3D preview and audio each pass. An exception from the message pump is shown as an error
		/// message instead of ending the loop; Thread.Sleep(0) yields the rest of the time slice.
		/// </summary>
		public static void RunNed(string[] cmdlineargs)
		{
			NED.SubForm.AllowClose = false;

			NedMain.Init(cmdlineargs);

			while (GlobalVars.NedMain != null && GlobalVars.NedMain.Created)
			{
				GlobalVars.NedMain.Process();
				GlobalVars.Preview3D.Process();
				Audio.DumbUpdate();

				// Run the message pump here.
				try
				{
					Application.DoEvents();
				}
				catch(Exception ex)
				{
					NED.Utils.PanMessage(NED.Utils.MessageType.Error, ex.Message);
				}

				Thread.Sleep(0);
			}

			NedMain.Shutdown();
		}

		/// <summary>
		/// Each delete is tried on its own and failures are ignored, so one locked file doesn't
		/// stop the others from being removed.
		/// </summary>
		public static void CleanupLogFiles()
		{
			string[] logfiles = Directory.GetFiles( ExecutableDirectory, "valvilio_*.log" );
			foreach( string log in logfiles )
			{
				try { File.Delete(log); }catch {}
			}

			string[] dmpfiles = Directory.GetFiles( ExecutableDirectory, "packet*.dmp" );
			foreach( string dmp in dmpfiles )
			{
				try { File.Delete(dmp); } catch { }
			}
		}

		public static ValvilioMain MainForm = null;
		public static void RunValvilio(Form parent, string[] cmdlineargs)
		{
			// Only one game form may be live; a second call while its handle exists shows a
			// message and returns.
			if( MainForm != null && MainForm.IsHandleCreated )
			{
				MessageBox.Show( "Can't run multiple embedded Valvilio instances", "Nope", MessageBoxButtons.OK, MessageBoxIcon.Hand );
				return;
			}
			DateTime randomCheckStart = new DateTime();
			MainForm = new ValvilioMain( cmdlineargs );
			MainForm.Show( parent );
			
			while( MainForm.Created )
			{
				if( Quit )
					MainForm.Close();
			
				// Messages below and above the mouse range are drained, but only one mouse message
				// is dispatched per pass, so a burst of mouse moves is spread across frames rather
				// than handled all at once before the renderer runs.
				ProcessAllMessages( 0, WM_MOUSEFIRST - 1 );
				ProcessSingleMessages( WM_MOUSEFIRST, WM_MOUSELAST );
				ProcessAllMessages( WM_MOUSELAST + 1, 0xFFFF );
				
				if( StressTest )
				{
					// With no level running, a random one is loaded and the countdown restarts
					// from now.
					if( Game.WorldRenderer == null || !Game.WorldRenderer.Initialized || Game.Level == null )
					{
						if( StressTestLevelLabel != null )
						{
							StressTestLevelLabel.Text = "LOADING";
							StressTestLevelLabel.Update();
						}
					
						MainForm.LoadRandomLevel();
						randomCheckStart = DateTime.UtcNow;
					}
					else
					{
						// Seconds left, clamped at zero: with an interval of 10 and 3.2 s elapsed
						// this is 6.8, shown as "7sec remain".
						double remainingSec = Math.Max( 0.0, (StressTestIntervalSec) - DateTime.UtcNow.Subtract(randomCheckStart).TotalSeconds );

						if( StressTestLevelLabel != null )
						{
							StressTestLevelLabel.Text = "JKL File: " + Game.Level.Name + ", " + (StressTestPause ? "paused" : (int)Math.Ceiling( remainingSec ) + "sec remain");
							StressTestLevelLabel.Update();
						}
						
						// Skip works even while paused and is cleared so it fires once;
						// WantShutdown asks the renderer to stop, and once it is no longer
						// initialized or the level is null the branch above loads the next level.
						if( StressTestSkip || ( !StressTestPause && remainingSec <= 0 ) )
						{
							StressTestSkip = false;
							Game.WorldRenderer.WantShutdown = true;
						}
					}					
				}
				
				// Read once into a local so the null check, the Initialized check and the Process
				// call all use the same instance.
				WorldRenderer wr = Game.WorldRenderer;
				if( wr != null && wr.Initialized )
					wr.Process();

				Net.Process();

				Thread.Sleep(0);

				// The editor can run inside the game loop, and then it gets its own Process calls
				// and a DoEvents pump.
				if(NedMain.NedRunning)
				{
					GlobalVars.NedMain.Process();
					GlobalVars.Preview3D.Process();
					Application.DoEvents();
				}
			}
		}

		static public Random random = new Random( DateTime.UtcNow.Millisecond );

		[STAThread]
		static void Main()
		{
			// Makes sure the editor settings collection exists before anything reads it.
			if( Settings.Default.NED == null )
				Settings.Default.NED = new StringCollection();

			valvilioAssetsGOB = new GOB( true, AssetsGOBPath );

			// A fixed en-US culture means number parsing and formatting, such as the -vol value,
			// always use a period as the decimal separator whatever the system locale.
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
			System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");


			if (DateTime.Now.Month == 12)
			{
				IsXmas = true;
			}

			CleanupLogFiles();
			Log.Info( "----------------------------------------------------------" );
			Log.Info( "|                      VALVILIO STARTUP                     |" );
			Log.Info( "----------------------------------------------------------" );
			
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			try
			{
				// Turns on TLS 1.2 for the version check; if the runtime rejects it, in-app
				// download is marked unsupported and the check is skipped.
				ServicePointManager.Expect100Continue = true;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			}
			catch( Exception ex )
			{
				Log.Error( "Failed to set network security protocol" );
				Log.Error( ex );
				InAppDownloadSupported = false;
			}

			if( InAppDownloadSupported )
			{
				byte[] rawData = null;
				try
				{
					WebClient client = new WebClient();

					// random value just to force cache miss
					string url = "https://updates.example/version2.txt?t=";
					int val = random.Next();
					rawData = client.DownloadData(url + val);
				}
				catch
				{
				}

				// Only the first line of the response is read, as an integer version.
				if( rawData != null && rawData.Length != 0 )
				{
					using( var sr = new StreamReader(new MemoryStream(rawData)) )
					{
						int v;
						if( int.TryParse(sr.ReadLine(), out v ) )
							AvailableVersion = v;
					}
				}
			}

			// A default DateTime means no VR session was recorded. Under 8/24 of an hour (20
			// minutes) since the stored time, VR is turned back on silently; at 20 minutes or more
			// the user is asked, and any answer but Yes sets VR to false.
			if (Settings.Default.VRRequestTimestamp != new DateTime())
			{
				DateTime now = DateTime.Now;
				double hours = now.Subtract(Settings.Default.VRRequestTimestamp).TotalHours;
				if (hours >= 8.0 / 24d)
				{
					if (MessageBox.Show("VR mode was left on.. still keep it on?", "Confirm VR", MessageBoxButtons.YesNo) != DialogResult.Yes)
						VR = false;
				}
				else if (hours >= 72.0)
				{
					VR = false;
				}
				else
				{
					VR = true;
				}
			}

			// Mode flags are found by substring search of the raw command line, not by exact
			// argument match.
			bool valvilio = Environment.CommandLine.Contains("-valvilio") || Environment.CommandLine.Contains("-join") || Environment.CommandLine.Contains("-stresstest");
			bool ned = Environment.CommandLine.Contains("-ned");
			List<string> cmdlinePlugins = new List<string>();
			{
				string[] args = Environment.GetCommandLineArgs();

				// Before we dance, we should duplicate the command line as to not modify it, also remove any quotes, environment doesn't care about escaping
				string[] new_args = new string[args.Length];
				Array.Copy(args, new_args, args.Length);
				for( int i = 0; i < new_args.Length; ++i)
					new_args[i] = new_args[i].Trim(new char[]{'"'});

				// Each case moves ai past its own tokens; -plugin and -vol/-volume also take the
				// next argument as their value, and unknown arguments are ignored.
				for( int ai = 1; ai < new_args.Length; ) // intentional skip first argument, it's our own executable file path
				{
					string a = new_args[ai++].ToLowerInvariant();
					switch( a )
					{
						case "-plugin":
							string plugin = new_args[ai++];
							cmdlinePlugins.Add( plugin );
							break;
						case "-vol":
						case "-volume":
						{
							double vol;
							if( double.TryParse( new_args[ai++], out vol ) )
								Audio.MasterVolume = vol;
							break;
						}
						case "-audiodebug":
							AudioEnvironmentDebug = true;
							break;
						case "-animationdebug":
							AnimationDebug = true;
							break;
						default:
							// ignore it
							break;
					}
				}

				if( Environment.CommandLine.Contains("-noaudio") )
					Audio.AllowSound = false;

				if( Environment.CommandLine.Contains("-nomusic") )
					Audio.AllowMusic = false;

				// -vr wins when both -vr and -novr are present.
				if( Environment.CommandLine.Contains("-vr") )
					VR = true;
				else if( Environment.CommandLine.Contains("-novr") )
					VR = false;
				
				if( Environment.CommandLine.Contains("-fakevr") )
					FakeVR = true;

				// With VR on, the OpenVR runtime and helper DLLs are added to the plugins loaded
				// automatically.
				List< string > pluginsAutoLoad = new List<string>(new string[]{ "cp.dll", "fmod.dll", "libSmacker.dll"});
				if( VR )
					pluginsAutoLoad.AddRange(new string[]{"openvr_api.dll","VRHelper.dll"});

				// Things to bootstrap valvilio, order is important
				cp.Init();
				TextGenerator.Initialize();
				Audio.Init();
				Input.Init();
				if( VR )
				{
					// A small form is shown and pumped once so something is on screen while
					// VRSys.Init runs.
					InitializingForm init = new InitializingForm();
					init.Show();
					Application.DoEvents();
					VRSys.Init();
					init.Close();
					init.Dispose();
				}
				
				// Plugins load only after the core subsystems above; a copy of the list is passed.
				PluginManager.AutoLoadPlugins( new List<string>( pluginsAutoLoad ) );

				// Is a splash screen even needed?
				useSplashScreen = false;
				// The splash is shown only when no mode flag was given.
				if( !valvilio && !ned )
					useSplashScreen = true;

				if( useSplashScreen == false )
				{
					// Without the splash, the editor settings must load, or startup jumps straight
					// to the cleanup label and skips both loops.
					if( NED.Options.LoadSettings() == false )
						goto cleanup_plugins;

					NED.Options.SaveSettings(false);
				}

				// A loop to showup the splash screen again if requested initially
				do
				{
					// With the splash, each session comes back here and the splash shows again
					// until it is cancelled or Quit is set; without it the body runs once.
					if(Quit)
						break;

					if( useSplashScreen )
					{
						using( StartupSplash splash = new StartupSplash() )
						{
							if( splash.ShowDialog() != DialogResult.OK )
								break;

							valvilio = splash.valvilio;
							ned = splash.ned;
						}
					}

					if( ned )
						RunNed(Environment.GetCommandLineArgs());
					else
						RunValvilio(null, Environment.GetCommandLineArgs());
				} while (useSplashScreen == true);

// Shutdown runs on every exit path, including the goto taken when settings fail to load.
cleanup_plugins:
				PluginManager.Shutdown();
				if( VR )
					VRSys.Shutdown();
				Audio.Shutdown();
				TextGenerator.Shutdown();
				cp.Shutdown();

				// Unless -vr forced VR on this launch (or a save is forced), the timestamp records
				// now if VR ended on without -novr, and otherwise is reset to the default value
				// that the startup check treats as no session.
				if( !Environment.CommandLine.Contains("-vr") || ForceUpdateVRRequest)
					Settings.Default.VRRequestTimestamp = ( ForceUpdateVRRequest || (VR && !Environment.CommandLine.Contains("-novr")) ) ? DateTime.Now : new DateTime();
				Settings.Default.Save();
				
				// Disposed last, after the settings are saved.
				valvilioAssetsGOB.Dispose();
			}
		}
	}
}
