/*
 * Holds the loaded plugins in one shared static list and passes each engine event to every plugin
 * in list order. At startup, plugins are found by scanning the executable's directory for DLLs,
 * filtering them, and querying each one. Each plugin is then initialized, and any that refuse or
 * throw are dropped. Before each plugin callback, ActivePlugin is set to that plugin and cleared
 * afterwards. The per-frame and level hooks also wrap their loops in a PerfTrack Start and Push,
 * with a Pop in a finally block.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

namespace Valvilio
{
	public static class PluginManager
	{
		public static List<Plugin>  Plugins       = new List<Plugin>();
		public static Plugin        ActivePlugin  = null;
		
		/// <summary>
		/// Returns the first plugin in load order whose purpose flags contain every bit of the
		/// requested purpose, or null if none does. A purpose of zero matches the first plugin,
		/// since x &amp; 0 == 0.
		/// </summary>
		public static Plugin FindByPurpose( Plugin.PluginPurpose purpose )
		{
			foreach ( Plugin p in Plugins )
			{
				if ( (p.info.purpose & purpose) == purpose )
				    return (p);
            }
            return (null);
        }

		/// <summary>
		/// Offers the verb to each plugin in turn. The first plugin that returns true has handled
		/// it and has set ret, and later plugins are not asked. Returns false when no plugin claims
		/// the verb.
		/// </summary>
		public static bool OnExecuteCOGVerb( string name, Flex[] parms, ref Flex ret )
		{
			foreach ( Plugin p in Plugins )
			{
				bool result;
				ActivePlugin  = p;
				result        = (p.OnExecuteCOGVerb(name, parms, ref ret));
                ActivePlugin  = null;
                if ( result )
					return (true);
			}
            return (false);
        }
		
		/// <summary>
		/// Loops over a snapshot array rather than Plugins itself, so the loop stays valid if
		/// disposing a plugin changes the list.
		/// </summary>
		public static void Shutdown()
		{
			/* shut down all the plugins: */
			foreach ( Plugin p in Plugins.ToArray() )
			{
				ActivePlugin = p;
				p.Dispose();
                ActivePlugin = null;
            }
			
			/* clear out the plugin list: */
			Plugins.Clear();
        }
        
        public static void OnMainLoop( double dt, double truedt )
        {
			PerfTrack.Start("Plugins: OnMainLoop");
			PerfTrack.Push();
			
			// The Pop in finally keeps PerfTrack's Push and Pop balanced even when a plugin
			// callback throws.
			try
			{
				foreach ( Plugin p in Plugins )
				{
					ActivePlugin = p;
					p.OnMainLoop( dt, truedt );
	                ActivePlugin = null;
				}
			}
			finally
			{
				PerfTrack.Pop();
			}
        }
        
        public static void OnPrepareMainRender( double dt, double truedt )
        {
			PerfTrack.Start("Plugins: OnPrepareMainRender");
			PerfTrack.Push();
			
			try
			{
				foreach ( Plugin p in Plugins )
				{
					ActivePlugin = p;
					p.OnPrepareMainRender( dt, truedt );
	                ActivePlugin = null;
				}
			}
			finally
			{
				PerfTrack.Pop();
			}
        }

		public static void OnStartLevelPre()
		{
			PerfTrack.Start("Plugins: OnStartLevelPre");
			PerfTrack.Push();

			try
			{
				foreach ( Plugin p in Plugins )
				{
					ActivePlugin = p;
					p.OnStartLevelPre();
	                ActivePlugin = null;
				}
			}
			finally
			{
				PerfTrack.Pop();
			}
		}
		
		public static void OnStartLevelPost()
		{
			PerfTrack.Start("Plugins: OnStartLevelPost");
			PerfTrack.Push();

			try
			{
				foreach ( Plugin p in Plugins )
				{
					ActivePlugin = p;
					p.OnStartLevelPost();
	                ActivePlugin = null;
				}
			}
			finally
			{
				PerfTrack.Pop();
			}
		}
		
		public static void OnShutdownLevelPre()
		{
			PerfTrack.Start("Plugins: OnShutdownLevelPre");
			PerfTrack.Push();

			try
			{
				foreach ( Plugin p in Plugins )
				{
					ActivePlugin = p;
					p.OnShutdownLevelPre();
	                ActivePlugin = null;
				}
			}
			finally
			{
				PerfTrack.Pop();
			}
		}
		
		public static void OnShutdownLevelPost()
		{
			PerfTrack.Start("Plugins: OnShutdownLevelPost");
			PerfTrack.Push();

			try
			{
				foreach ( Plugin p in Plugins )
				{
					ActivePlugin = p;
					p.OnShutdownLevelPost();
	                ActivePlugin = null;
				}
			}
			finally
			{
				PerfTrack.Pop();
			}
		}

		/* dllsToIgnore is a list of dlls to not autoload. */
		public static void AutoLoadPlugins( List<string> dllsToIgnore )
		{
			/* filter the list of dlls in the exe's directory and attempt to load all of them as plugins: */
			List<string> dllsToTest = new List<string>(Directory.GetFiles(Program.ExecutableDirectory, "*.dll"));

			/* ignore dlls specified by the caller: */
			foreach ( string dllName in dllsToIgnore )
			{
				// Each ignored name removes at most one path, matched on file name alone and
				// ignoring case.
				foreach ( string dllNameToTest in dllsToTest )
				{
					if ( Path.GetFileName(dllNameToTest).Equals(dllName, StringComparison.InvariantCultureIgnoreCase) )
					{
						// Removing from the list being enumerated would break the next MoveNext,
						// so the loop breaks straight after Remove.
						dllsToTest.Remove(dllNameToTest);
						break;
					}
				}
			}

			/* go through the list of dlls, load them, and see if they're valid plugins: */
			foreach ( string dll in dllsToTest )
			{
				try
				{
					FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(dll);
					// Only DLLs whose file description mentions VALVILIO, in any case, are queried as
					// plugins.
					if ( String.IsNullOrEmpty(versionInfo.FileDescription) ) continue;
					if ( versionInfo.FileDescription.IndexOf("VALVILIO", StringComparison.InvariantCultureIgnoreCase) == -1 )
					    continue;
					
					Plugin.Info info;
					IntPtr pAddr;
					// Only NotAPluginDLL is skipped here; every other query result is kept and
					// passed into the Plugin with the returned address.
					Plugin.QueryResult queryResult = Plugin.QueryDLL(dll, true, out info, out pAddr);
					if ( queryResult == Plugin.QueryResult.NotAPluginDLL )
						continue;
					
					Plugin p = new Plugin(dll, pAddr, info, queryResult);
                    Plugins.Add(p);
				}
				catch ( Exception e )
				{
					// A failure on one DLL is logged and the scan moves on to the next file.
					Log.Error("Could not load plugin " + dll + " due to exception " + e.Message);
				}
			}

			/* once all the plugins are loaded, issue a Plugin.Initialize to allow them to do additional setup as necessary: */
			for ( int index = 0; index < Plugins.Count; index++ )
			{
				Plugin p = Plugins[index];
				try
				{
					/* they can refuse to initialize: */
					if ( p.Initialize() != true )
					{
						// Stepping index back after RemoveAt makes the loop's increment land on
						// the element that shifted into this slot. For example, removing index 2
						// of 4 means the old index 3, now at 2, is checked next.
						Plugins.RemoveAt(index--);
					}
				}
				catch ( Exception e )
				{
					Log.Error("Could not initialize plugin " + p.info.name + " due to exception " + e.Message);
					Plugins.RemoveAt(index--);
				}
			}
		}
	}
}
