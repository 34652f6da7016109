/*
 * Probes a native DLL for a query export that fills a fixed-layout Info block, grades it as bad,
 * self-signed, or passing or failing a challenge check, and then wraps its optional exports as
 * delegates. QueryDLL can keep the module loaded and hand back the handle and Info. The
 * constructor then takes them over and binds each known export by name. Initialize passes the
 * plugin a block of native-callable function pointers, which route back through
 * PluginManager.ActivePlugin into the level and renderer. The expected order is QueryDLL,
 * constructor, Initialize, the event and smush wrappers, and finally Dispose, which shuts down and
 * frees the library.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Valvilio
{
    /// <summary>
    /// Wrapper class for Spew plugins
    /// </summary>
    public class Plugin : IDisposable
    {
        #region INTEROP Declarations

        /// <summary>
        /// The field order, the Pack value and every SizeConst together form the binary layout
        /// shared with the native ValvilioQueryPlugin export. Reordering or resizing any field shifts
        /// every field after it on the native side.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class Info
        {
            /// <summary>
            /// The query delegate marshals Info as [In, Out], so these defaults are what the plugin
            /// sees on entry, and anything it writes back replaces them after the call.
            /// </summary>
            public int valvilioRequiredVer = 200;

            /// <summary>
            /// Each ByValTStr field is an inline fixed-size character buffer of SizeConst elements,
            /// not a pointer. A longer managed string is cut short so that it still fits with its
            /// terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string name = string.Empty;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string author = string.Empty;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string authorEmail = string.Empty;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
            public string attributions = string.Empty;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string desc = string.Empty;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string homepageURL = string.Empty;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string autoupdateURL = string.Empty;

            public int ver = 100;

            /// <summary>
            /// QueryDLL writes a random challenge here before the second query call and reads the
            /// plugin's answer back from the same field.
            /// </summary>
            public int authoritykey = 0;

            /// <summary>
            /// Holds PluginPurpose bit flags as a 32-bit unsigned value, the same width as the
            /// surrounding int fields.
            /// </summary>
            public PluginPurpose purpose = 0;
        }

        /// <summary>
        /// Only QueryDLL uses these two delegates, to hold the challenge generator and checker
        /// chosen for a recognised name and author pair.
        /// </summary>
        public delegate int GenerateAuthorityKey();
        public delegate bool ConfirmAuthorityKey(int original, int modified);

        /// <summary>
        /// These static fields keep the callback delegates reachable for the whole process. A
        /// pointer from GetFunctionPointerForDelegate stops working once its delegate is collected,
        /// and native code may call these pointers at any time after Initialize.
        /// </summary>
        private static dExecuteCOG DelExecuteCOG = new dExecuteCOG(Plugin._ExecuteCOG);
        private static dIsInGame DelIsInGame = new dIsInGame(Plugin._IsInGame);
        private static dGenerateMaterial DelGenerateMaterial = new dGenerateMaterial(Plugin._GenerateMaterial);
        private static dGenerateMaterialBitmap DelGenerateMaterialBitmap = new dGenerateMaterialBitmap(Plugin._GenerateMaterialBitmap);
        private static dLocateDiskFile DelLocateDiskFile = new dLocateDiskFile(Plugin._LocateDiskFile);

        /// <summary>
        /// Five pointer-sized fields in a fixed order make up the table passed to InitializePlugin.
        /// The native side reads them by position, so new entries belong at the end.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class ValvilioCalls
        {
            public IntPtr pExecuteCOG = IntPtr.Zero;

            public IntPtr pIsInGame = IntPtr.Zero;

            public IntPtr pGenerateMaterial = IntPtr.Zero;
            public IntPtr pGenerateMaterialBitmap = IntPtr.Zero;

            public IntPtr pLocateDiskFile = IntPtr.Zero;

            /// <summary>
            /// Because the constructor is private, every instance comes from CreateInstance with
            /// all five pointers filled.
            /// </summary>
            private ValvilioCalls() {}
            public static ValvilioCalls CreateInstance()
            {
                return new ValvilioCalls()
                    {
                        pExecuteCOG = Marshal.GetFunctionPointerForDelegate(DelExecuteCOG),
                        pIsInGame = Marshal.GetFunctionPointerForDelegate(DelIsInGame),

                        pGenerateMaterial = Marshal.GetFunctionPointerForDelegate(DelGenerateMaterial),
                        pGenerateMaterialBitmap = Marshal.GetFunctionPointerForDelegate(DelGenerateMaterialBitmap),

                        pLocateDiskFile = Marshal.GetFunctionPointerForDelegate(DelLocateDiskFile)
                    };
            }
        }

        // DLL imports
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string filename);

        [DllImport("kernel32.dll")]
        public static extern uint FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procname);

        // Prototypes of Spew calls
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dExecuteCOG(string szCOGScript, string szSourceRef,
            string szSenderRef, string szSenderID, string szParam0, string szParam1, string szParam2, string szParam3, IntPtr szReturn);
        /// <summary>
        /// Native entry point: runs the script, then copies the result into the caller's buffer as
        /// single-byte text in the system default code page, followed by a zero byte. No length is
        /// passed in, so the buffer must hold the encoded text plus one byte.
        /// </summary>
        private static void _ExecuteCOG(string szCOGScript, string szSourceRef,
            string szSenderRef, string szSenderID, string szParam0, string szParam1, string szParam2, string szParam3, IntPtr szReturn)
        {
            string ret = string.Empty;
            ExecuteCOG(szCOGScript, szSourceRef, szSenderRef, szSenderID, szParam0, szParam1, szParam2, szParam3, ref ret);
            if (szReturn == IntPtr.Zero)
                return;
            // A null result becomes an empty string, so the native side then gets a single zero
            // byte. For example, "ok" writes 'o' and 'k' at offsets 0 and 1 and the terminator at
            // offset 2.
            byte[] retBytes = Encoding.Default.GetBytes(ret ?? string.Empty);
            Marshal.Copy(retBytes, 0, szReturn, retBytes.Length);
            Marshal.WriteByte(szReturn, retBytes.Length, 0);
        }

        public static void ExecuteCOG(string szCOGScript, string szSourceRef,
            string szSenderRef, string szSenderID, string szParam0, string szParam1, string szParam2, string szParam3, ref string szReturn)
        {
            // The caller passes only a statement body. For example, "x=1;" becomes "executecog:
            // x=1; return;", a one-message script whose message name matches the one sent below.
            string script = "executecog: " + szCOGScript + " return;";

            COG pseudo = null;
            // The wrapped text is encoded as UTF-8 and tokenized, then turned into pseudocode by
            // TurdBlaster.BlastAway and built into a fresh COG on every call, so nothing is cached
            // between executions.
            using (Stream ms = new MemoryStream(Encoding.UTF8.GetBytes(script)))
            {
                using (Tokenizer tk = new Tokenizer(ms))
                {
                    string pseudocode = TurdBlaster.BlastAway("ExecuteCOG", tk);

                    pseudo = new COG("ExecuteCOG");
                    pseudo.BuildCode("ExecuteCOG", pseudocode);
                }
            }

            // The source and sender references go in as System-typed message parameters, and the
            // four free parameters are converted with automatic type detection.
            Flex response = pseudo.Message(
                    "executecog",
                    Flex.From(szSourceRef, Flex.NativeType.Auto), COG.MessageParamType.System,
                    Flex.From(szSenderRef, Flex.NativeType.Auto), COG.MessageParamType.System,
                    Flex.From(szParam0, Flex.NativeType.Auto),
                    Flex.From(szParam1, Flex.NativeType.Auto),
                    Flex.From(szParam2, Flex.NativeType.Auto),
                    Flex.From(szParam3, Flex.NativeType.Auto),
                    true);

            szReturn = response.Text;
        }

        #region ABI

        /// <summary>
        /// The [In, Out] attribute copies Info to native memory before the call and back
        /// afterwards, which is how the plugin's fields and the authority key answer reach
        /// QueryDLL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int dValvilioQueryPlugin([In, Out] Info info);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint dGenerateMaterial(string matname, string cmpname, int cel, int width, int height, int depth, int stride, IntPtr pBitmap, IntPtr pEmissive);
        private static uint _GenerateMaterial(
            string matname,
            string cmpname,
            int cel,
            int width,
            int height,
            int depth,
            int stride,
            IntPtr pBitmap,
            IntPtr pEmissive)
        {
            // Every static callback follows this pattern: forward to the currently active plugin,
            // or report 0 when none is active.
            return PluginManager.ActivePlugin?.GenerateMaterial(matname, cmpname, cel, width, height, depth, stride, pBitmap, pEmissive) ?? 0U;
        }

        /// <summary>
        /// The instance is only a route here; the work is done by the static raw-pixel
        /// GenerateTexture overload.
        /// </summary>
        public uint GenerateMaterial(string matname, string cmpname, int cel, int width, int height, int depth, int stride,
            IntPtr pBitmap, IntPtr pEmissive)
        {
            return GenerateTexture(matname, cmpname, cel, width, height, depth, stride, pBitmap, pEmissive);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint dGenerateMaterialBitmap(string matname, string cmpname, int cel, int allowUpscale, IntPtr hbmp, IntPtr hemissive);
        private static uint _GenerateMaterialBitmap(
            string matname,
            string cmpname,
            int cel,
            int allowUpscale,
            IntPtr hbmp,
            IntPtr hemissive)
        {
            return PluginManager.ActivePlugin?.GenerateMaterialBitmap(matname, cmpname, cel, allowUpscale, hbmp, hemissive) ?? 0U;
        }

        public uint GenerateMaterialBitmap(string matname, string cmpname, int cel, int allowUpscale, IntPtr hbmp, IntPtr hemissive)
        {
            // The colour bitmap handle is required, while a zero emissive handle means no emissive
            // layer, passed on as null.
            Bitmap bmp = Image.FromHbitmap(hbmp);
            Bitmap emissive = hemissive == IntPtr.Zero ? null : Image.FromHbitmap(hemissive);
            // Matched without regard to case, so "wall.MAT" sets requireExist and "wall.bmp" does
            // not. The raw-pixel overload applies the same rule.
            bool requireExist = matname.EndsWith(".mat", StringComparison.InvariantCultureIgnoreCase);
            uint textureId = GenerateTexture(matname, cmpname, cel, requireExist, allowUpscale != 0, bmp, emissive);

            return textureId;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int dLocateDiskFile(string filename, IntPtr fullpath);
        private static int _LocateDiskFile(
            string filename,
            IntPtr fullpath)
        {
            return PluginManager.ActivePlugin?.LocateDiskFile(filename, fullpath) ?? 0;
        }
        /// <summary>
        /// Returns 1 and writes the path as UTF-8 plus a terminating zero when Resource finds the
        /// file, and returns 0 with the buffer untouched otherwise. This path is UTF-8, while
        /// _ExecuteCOG writes in the default code page.
        /// </summary>
        public unsafe int LocateDiskFile(string filename, IntPtr fullpath)
        {
            string foundPath = Resource.LocateDiskFile(filename);

            if (string.IsNullOrEmpty(foundPath))
                return 0;

            byte[] pathBytes = Encoding.UTF8.GetBytes(foundPath);
            Marshal.Copy(pathBytes, 0, fullpath, pathBytes.Length);
            // set nul at the end of the string
            ((byte*)fullpath)[pathBytes.Length] = 0;

            return 1;
        }


        /// <summary>
        /// Returns 0 when no level is loaded or when the renderer produces no texture, and
        /// otherwise returns the texture instance ID.
        /// </summary>
        public static uint GenerateTexture(string matname, string cmpname, int cel,
            int width, int height, int depth, int stride,
            IntPtr pBitmap, IntPtr pEmissive)
        {
            if (Game.Level == null)
                return 0;

            // The Contains check keeps MaterialNames free of duplicates when the same material is
            // generated repeatedly, for example once per cel.
            if (!Game.Level.MaterialNames.Contains(matname))
                Game.Level.MaterialNames.Add(matname);

            bool requireExist = matname.EndsWith(".mat", StringComparison.InvariantCultureIgnoreCase);
            var texinst = Program.MainForm.worldRenderer1.renderer.GenerateTexture(matname, cmpname, cel,
                requireExist, null, width, height, depth, stride, pBitmap, pEmissive);
            return (uint)(texinst?.ID ?? 0);
        }
        /// <summary>
        /// Same steps as the raw-pixel overload, but it takes managed bitmaps and an explicit
        /// requireExist and allowUpscale instead of deriving them.
        /// </summary>
        public static uint GenerateTexture(string matname, string cmpname, int cel, bool requireExist, bool allowUpscale,
            Bitmap bmp, Bitmap emissive)
        {
            if (Game.Level == null)
                return 0;

            if (!Game.Level.MaterialNames.Contains(matname))
                Game.Level.MaterialNames.Add(matname);

            var texinst = Program.MainForm.worldRenderer1.renderer.GenerateTexture(matname, cmpname, cel,
                requireExist, null, bmp, emissive, null, allowUpscale);
            return (uint)(texinst?.ID ?? 0);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int dIsInGame();
        private static int _IsInGame()
        {
            return PluginManager.ActivePlugin?.IsInGame() ?? 0;
        }
        public int IsInGame()
        {
            // Reports 1 only when a world renderer exists, has finished initializing and a level
            // is loaded; the int result matches the native prototype.
            return (Game.WorldRenderer != null && Game.WorldRenderer.Initialized && Game.Level != null) ? 1 : 0;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int dInitializePlugin(IntPtr pValvilioCalls);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dShutdownPlugin();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dOnMainLoop(double dt, double truedt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dOnPrepareMainRender(double dt, double truedt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dOnLevelShutdownPreObject();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dOnLevelShutdownPostObject();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dOnLevelStartPreObject();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dOnLevelStartPostObject();

        /// <summary>
        /// The parameter strings are marshalled into the plugin as an array, and the plugin writes
        /// its result into the caller-sized StringBuilder.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int dOnExecuteCOGVerb(string szName, int nNumParams, [In] string[] pszParams, [Out] StringBuilder szReturn);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int dOnProcessTexture(IntPtr input, int inWidth, int inHeight, int inStride, IntPtr output, int outStride);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dOnGenerateNormalMap(IntPtr input, IntPtr output, int inWidth, int inHeight, bool clampToEdge);



        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr dsmushLoad(IntPtr pBuffer, int len);

        /// <summary>
        /// All four out values are filled by the plugin; the wrapper below zeroes them itself when
        /// it cannot call the export.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dsmushGetInfo(IntPtr pSmush, out int width, out int height, out int numframes, out double fps);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int dsmushFrame(IntPtr pSmush);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dsmushGetFrame(IntPtr pSmush, IntPtr scan0, int stride);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dsmushGetAudio(IntPtr pSmush, IntPtr buffer, int len);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int dsmushGetCutsceneStringId(IntPtr pSmush);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void dsmushDestroy(IntPtr pSmush);

        #endregion

        #endregion



        // Function pointers to functions in the Plugin
        private dInitializePlugin pInitializePlugin;
        /// <summary>
        /// Each of these fields stays null when the DLL lacks that export, because LinkCall leaves
        /// it untouched. ShutdownPlugin is also invoked by Initialize when InitializePlugin reports
        /// failure.
        /// </summary>
        private dShutdownPlugin pShutdownPlugin;
        private dOnMainLoop pOnMainLoop;
        private dOnLevelShutdownPreObject pOnLevelShutdownPreObject;
        private dOnLevelShutdownPostObject pOnLevelShutdownPostObject;
        private dOnLevelStartPreObject pOnLevelStartPreObject;
        private dOnLevelStartPostObject pOnLevelStartPostObject;
        private dOnExecuteCOGVerb pOnExecuteCOGVerb;
        private dOnPrepareMainRender pOnPrepareMainRender;

        // image processing
        private dOnProcessTexture pOnProcessTexture;
        private dOnGenerateNormalMap pOnGenerateNormalMap;

        // smush video
        private dsmushLoad psmushLoad;
        private dsmushGetInfo psmushGetInfo;
        private dsmushFrame psmushFrame;
        private dsmushGetFrame psmushGetFrame;
        private dsmushGetAudio psmushGetAudio;
        private dsmushGetCutsceneStringId psmushGetCutsceneStringId;
        private dsmushDestroy psmushDestroy;


        public readonly string FullPath;
        /// <summary>
        /// After construction this instance owns the module handle and frees it in Dispose, so the
        /// handle QueryDLL returned must not be freed elsewhere.
        /// </summary>
        protected IntPtr hDLL = IntPtr.Zero;
        public readonly Info info = null;
        public readonly QueryResult validation = QueryResult.BadPlugin;
        /// <summary>
        /// Makes a second Dispose, or the finalizer after an explicit Dispose, do nothing.
        /// </summary>
        bool disposed = false;

        private bool _Initialized = false;

        /// <summary>
        /// Each purpose is a separate bit, so a plugin can declare several at once: TextureUpscale
        /// | GenerateNormal is 1 + 8 = 9.
        /// </summary>
        [Flags]
        public enum PluginPurpose : UInt32
        {
            TextureUpscale = 1U << 0,
            SmackerCutscene = 1U << 1,
            SmushCutscene = 1U << 2,
            GenerateNormal = 1U << 3,
        }

        /// <summary>
        /// Expects a handle that QueryDLL kept loaded. Every export is looked up by its exact name,
        /// and any that are absent simply leave the matching wrapper inert.
        /// </summary>
        public Plugin(string _FullPath, IntPtr _hDLL, Info _info, QueryResult _validation)
        {
            FullPath = _FullPath;
            hDLL = _hDLL;
            info = _info;
            validation = _validation;

            LinkCall("InitializePlugin", ref pInitializePlugin);
            LinkCall("ShutdownPlugin", ref pShutdownPlugin);
            LinkCall("OnMainLoop", ref pOnMainLoop);
            LinkCall("OnLevelShutdownPreObject", ref pOnLevelShutdownPreObject);
            LinkCall("OnLevelShutdownPostObject", ref pOnLevelShutdownPostObject);
            LinkCall("OnLevelStartPreObject", ref pOnLevelStartPreObject);
            LinkCall("OnLevelStartPostObject", ref pOnLevelStartPostObject);
            LinkCall("OnExecuteCOGVerb", ref pOnExecuteCOGVerb);
            LinkCall("OnPrepareMainRender", ref pOnPrepareMainRender);
            LinkCall("OnProcessTexture", ref pOnProcessTexture);
            LinkCall("OnGenerateNormalMap", ref pOnGenerateNormalMap);
            LinkCall("smushLoad", ref psmushLoad);
            LinkCall("smushGetInfo", ref psmushGetInfo);
            LinkCall("smushFrame", ref psmushFrame);
            LinkCall("smushGetFrame", ref psmushGetFrame);
            LinkCall("smushGetAudio", ref psmushGetAudio);
            LinkCall("smushGetCutsceneStringId", ref psmushGetCutsceneStringId);
            LinkCall("smushDestroy", ref psmushDestroy);
        }

        /// <summary>
        /// DLL is queried to see if it is a Valvilio plugin, then if it is, it is shut down
        /// </summary>
        public unsafe static QueryResult QueryDLL(string dllpath, bool wantkeeploaded, out Info info, out IntPtr hDLL)
        {
            // The handle is reset first so that the finally block can tell whether LoadLibrary
            // succeeded. On every path except a kept-loaded success, the handle is zero again on
            // return.
            hDLL = IntPtr.Zero;
            info = null;

            bool success = false;

            try
            {
                if (!File.Exists(dllpath))
                    return QueryResult.BadPlugin;

                hDLL = LoadLibrary(dllpath);
                if (hDLL == IntPtr.Zero)
                    return QueryResult.BadPlugin;

                // get the query info proc
                IntPtr pQueryInfo = GetProcAddress(hDLL, "ValvilioQueryPlugin");
                if (pQueryInfo == IntPtr.Zero)
                    return QueryResult.BadPlugin;

                dValvilioQueryPlugin queryInfo = Marshal.GetDelegateForFunctionPointer<dValvilioQueryPlugin>(pQueryInfo);
                if (queryInfo == null)
                    return QueryResult.BadPlugin;

                // get the info about the plugin
                info = new Info();
                // The export must return exactly 1337; any other value rejects the DLL even though
                // it loaded and exposed the right name.
                if (queryInfo(info) != 1337)
                    return QueryResult.BadPlugin;

                // Any DLL whose name and author do not match one of the pairs below stops at
                // SelfSigned.
                QueryResult result = QueryResult.SelfSigned;

                // simple validation
                GenerateAuthorityKey authorityKeyBuilder = null;
                ConfirmAuthorityKey authorityKeyValidator = null;

                // Name and author are both compared without regard to case, and each recognised
                // pair gets its own XOR constant and added offset for the challenge check.
                if (info.name.Equals("Texture Upscale", StringComparison.InvariantCultureIgnoreCase) &&
                    info.author.Equals("nortenex", StringComparison.InvariantCultureIgnoreCase ))
                {
                    authorityKeyBuilder = () => Program.random.Next();
                    authorityKeyValidator = (original, modified) => (((original ^ 0x13374A22) + 0x1A4) == modified);
                }
                else if (info.name.Equals("Smush Cutscene", StringComparison.InvariantCultureIgnoreCase) &&
                    info.author.Equals("nortenex", StringComparison.InvariantCultureIgnoreCase ))
                {
                    authorityKeyBuilder = () => Program.random.Next();
                    authorityKeyValidator = (original, modified) => (((original ^ 0x63330A24) + 0xFB) == modified);
                }
                else if (info.name.Equals("Bumpmap Generator", StringComparison.InvariantCultureIgnoreCase) &&
                    info.author.Equals("nortenex", StringComparison.InvariantCultureIgnoreCase))
                {
                    authorityKeyBuilder = () => Program.random.Next();
                    authorityKeyValidator = (original, modified) => (((original ^ 0x613B4F33) + 0xC) == modified);
                }

                if (authorityKeyBuilder != null && authorityKeyValidator != null)
                {
                    // The challenge is a fresh random int placed in authoritykey, followed by a
                    // second query call. The plugin must replace it with (challenge XOR constant)
                    // + offset. With a challenge of 0, for example, the expected answer is just
                    // the constant plus the offset.
                    int original = authorityKeyBuilder();
                    info.authoritykey = original;
                    // A plugin that passed the first query but fails this second one is rejected
                    // outright, not marked ValidateFail.
                    if (queryInfo(info) != 1337)
                        return QueryResult.BadPlugin;

                    if (authorityKeyValidator(original, info.authoritykey))
                        result = QueryResult.ValidateSuccess;
                    else
                        result = QueryResult.ValidateFail;
                }

                // everything succeeded to here
                if (wantkeeploaded)
                    success = true;
                return result;
            }
            catch
            {
                // Any exception during probing, including marshalling errors, becomes BadPlugin,
                // and the finally block still unloads the module.
                return QueryResult.BadPlugin;
            }
            finally
            {
                if (hDLL != IntPtr.Zero && !success)
                {
                    FreeLibrary(hDLL);
                    hDLL = IntPtr.Zero;
                }
            }
        }


        #region Valvilio Calls


        /// <summary>
        /// Unmanaged copy of the callback table, allocated the first time pValvilioCalls is read
        /// and released in Shutdown.
        /// </summary>
        private IntPtr _pValvilioCalls = IntPtr.Zero;

        ValvilioCalls valvilioCallsInstance = null;


        #endregion Valvilio Calls

        /// <summary>
        /// Get external interface to pass to plugin
        /// </summary>
        private IntPtr pValvilioCalls
        {
            get
            {
                // The block is allocated lazily and filled once; StructureToPtr is called with
                // fDeleteOld false because the memory is newly allocated and holds nothing to
                // release.
                if (_pValvilioCalls == IntPtr.Zero)
                {
                    _pValvilioCalls = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ValvilioCalls)));
                    valvilioCallsInstance = ValvilioCalls.CreateInstance();
                    Marshal.StructureToPtr(valvilioCallsInstance, _pValvilioCalls, false);
                }
                return _pValvilioCalls;
            }
        }

        /// <summary>
        /// Calls into the DLL are bound
        /// </summary>
        private void LinkCall<ProcDelegate>(string procname, ref ProcDelegate func)
        {
            // A missing export leaves func as it was, which is null for the fields bound in the
            // constructor. ProcDelegate must be a delegate type, or GetDelegateForFunctionPointer
            // throws.
            IntPtr pGate = Plugin.GetProcAddress(this.hDLL, procname);
            if (pGate == IntPtr.Zero)
                return;

            func = Marshal.GetDelegateForFunctionPointer<ProcDelegate>(pGate);
        }


        /// <summary>
        /// Enable Plug-In
        /// </summary>
        /// <returns>TRUE if enabled</returns>
        public bool Initialize()
        {
            // Calling Initialize again is harmless, and a plugin with no InitializePlugin export
            // counts as initialized straight away.
            if (Initialized)
                return true;

            if (pInitializePlugin != null)
            {
                // A zero return means the plugin refused. It is given its ShutdownPlugin call and
                // stays uninitialized, so every wrapper keeps returning early.
                if (pInitializePlugin(pValvilioCalls) == 0)
                {
                    if (pShutdownPlugin        != null) pShutdownPlugin();
                    return false;
                }
            }
            _Initialized = true;
            return true;
        }

        /// <summary>
        /// Disable Plug-In
        /// </summary>
        public void Shutdown()
        {
            if (!Initialized)
                return;

            // The plugin is told to shut down before the callback table is freed, so native code
            // does not hold the table past its release. A later Initialize builds a fresh one.
            if (pShutdownPlugin       != null) pShutdownPlugin();

            if (_pValvilioCalls != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_pValvilioCalls);
                _pValvilioCalls = IntPtr.Zero;
            }
            valvilioCallsInstance = null;
            _Initialized = false;
        }

        /// <summary>
        /// Is the plugin currently enabled?
        /// </summary>
        public bool Initialized
        {
            get { return _Initialized; }
        }


        /// <summary>
        /// One timer per client machine main loop
        /// </summary>
        public void OnMainLoop(double dt, double truedt)
        {
            // Like every event wrapper below, this does nothing unless the plugin is initialized
            // and exports the call.
            if (!Initialized)
                return;

            if (pOnMainLoop != null)
                pOnMainLoop(dt, truedt);
        }
        public void OnPrepareMainRender(double dt, double truedt)
        {
            if (!Initialized)
                return;

            if (pOnPrepareMainRender != null)
                pOnPrepareMainRender(dt, truedt);
        }

        /// <summary>
        /// Called after a level has been loaded and before the initialization of special level objects (AIs, etc)
        /// </summary>
        public void OnStartLevelPre()
        {
            if (!Initialized)
                return;

            if (pOnLevelStartPreObject != null)
                pOnLevelStartPreObject();
        }
        /// <summary>
        /// Called after a level has been loaded and after the initialization of special level objects (AIs, etc)
        /// </summary>
        public void OnStartLevelPost()
        {
            if (!Initialized)
                return;

            if (pOnLevelStartPostObject != null)
                pOnLevelStartPostObject();
        }
        /// <summary>
        /// Called before a level is shut down, and before special level objects (AIs, etc) are released
        /// </summary>
        public void OnShutdownLevelPre()
        {
            if (!Initialized)
                return;

            if (pOnLevelShutdownPreObject != null)
                pOnLevelShutdownPreObject();
        }
        /// <summary>
        /// Called when a level is shutdown, after special level objects are released
        /// </summary>
        public void OnShutdownLevelPost()
        {
            if (!Initialized)
                return;

            if (pOnLevelShutdownPostObject != null)
                pOnLevelShutdownPostObject();
        }

        public bool OnExecuteCOGVerb(string name, Flex[] parms, ref Flex ret)
        {
            if (!Initialized)
                return false;

            if (pOnExecuteCOGVerb == null)
                return false;

            // Each Flex is passed as its Text form, in the same order as the verb's parameters.
            string[] pass = new string[parms.Length];
            for (int i=0; i < parms.Length; i++)
            {
                pass[i] = parms[i].Text;
            }
            // The plugin writes its return text into this buffer.
            StringBuilder rettxt = new StringBuilder(1024);

            // A zero result means the plugin did not handle the verb; ret is left unchanged and
            // false tells the caller to look elsewhere.
            if (pOnExecuteCOGVerb(name, pass.Length, pass, rettxt) == 0)
                return false;

            ret = Flex.From(rettxt.ToString(), Flex.NativeType.Auto);
            return true;
        }

        /// <summary>
        /// Reports only whether the export exists, whatever the initialization state;
        /// OnProcessTexture itself also requires Initialize to have succeeded.
        /// </summary>
        public bool HasOnProcessTexture { get { return pOnProcessTexture != null; } }
        public bool OnProcessTexture(
            IntPtr input, int inWidth, int inHeight, int inStride,
            IntPtr output, int outStride)
        {
            if (!Initialized)
                return false;

            if (pOnProcessTexture == null)
                return false;

            // The native result is turned into a bool, with any non-zero value meaning the output
            // buffer was written.
            return pOnProcessTexture(
                input, inWidth, inHeight, inStride,
                output, outStride) != 0;
        }

        public bool HasOnGenerateNormalMap { get { return pOnGenerateNormalMap != null; } }
        public void OnGenerateNormalMap(IntPtr input, IntPtr output, int inWidth, int inHeight, bool clampToEdge)
        {
            if (!Initialized)
                return;

            if (pOnGenerateNormalMap == null)
                return;

            pOnGenerateNormalMap(input, output, inWidth, inHeight, clampToEdge);
        }



        public IntPtr smushLoad(IntPtr pBuffer, int len)
        {
            // Each smush wrapper returns a neutral value when it cannot call the plugin:
            // IntPtr.Zero here, 0 for counts and IDs, and zeroed out parameters.
            if (!Initialized || psmushLoad == null)
                return IntPtr.Zero;

            return psmushLoad(pBuffer, len);
        }
        public void smushGetInfo(IntPtr pSmush, out int width, out int height, out int numframes, out double fps)
        {
            if (!Initialized || psmushGetInfo == null)
            {
                // Out parameters must be assigned on every path, so the fallback reports a
                // zero-sized, zero-frame, zero-fps video.
                width = height = numframes = 0;
                fps = 0;
                return;
            }
            psmushGetInfo(pSmush, out width, out height, out numframes, out fps);
        }
        public int smushFrame(IntPtr pSmush)
        {
            if (!Initialized || psmushFrame == null)
                return 0;

            return psmushFrame(pSmush);
        }
        public void smushGetFrame(IntPtr pSmush, IntPtr scan0, int stride)
        {
            if (!Initialized || psmushGetFrame == null)
                return;

            psmushGetFrame(pSmush, scan0, stride);
        }
        public void smushGetAudio(IntPtr pSmush, IntPtr buffer, int len)
        {
            if (!Initialized || psmushGetAudio == null)
                return;

            psmushGetAudio(pSmush, buffer, len);
        }
        public int smushGetCutsceneStringId(IntPtr pSmush)
        {
            if (!Initialized || psmushGetCutsceneStringId == null)
                return 0;

            return psmushGetCutsceneStringId(pSmush);
        }
        public void smushDestroy(IntPtr pSmush)
        {
            if (!Initialized || psmushDestroy == null)
                return;

            psmushDestroy(pSmush);
        }

        /// <summary>
        /// The finalizer runs the same teardown as Dispose, because Dispose(bool) ignores its flag.
        /// </summary>
        ~Plugin() { this.Dispose(false); }
        public void Dispose() { this.Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            // Shutdown runs before FreeLibrary because the bound delegates point into the module's
            // code, and ShutdownPlugin must be called while that code is still mapped.
            Shutdown();
            
            if (hDLL != IntPtr.Zero)
            {
                FreeLibrary(hDLL);
                hDLL = IntPtr.Zero;
            }
            
            disposed = true;
        }

        /// <summary>
        /// The values rise with how much the DLL proved. QueryDLL never returns NotAPluginDLL on
        /// its own, since it shares the value 0 with BadPlugin.
        /// </summary>
        public enum QueryResult : int
        {
            BadPlugin = 0,
            // QueryDLL reports every rejected DLL as BadPlugin, so "not a plug-in" is the same value
            NotAPluginDLL = BadPlugin,

            // probably ok, but not from a trusted author
            SelfSigned = 1,

            // they attempted to engage a checksum that is invalid (modified)
            ValidateFail = 2,

            // they engaged us with the proper key and confirmed their identity (probably... maybe.. at LEAST got the checksum right)
            ValidateSuccess = 3,
        }
    
    }
}
