/*
 * Exposes OpenGL 1.1, GLU and the WGL, GDI and user32 calls needed to set up a rendering context,
 * as static members of one class, with the GL and GLU enum tokens as uint constants. Core entry
 * points bind directly to opengl32.dll and glu32.dll through DllImport. Newer functions (shaders,
 * framebuffers, buffer and vertex array objects, swap interval, attribute-based context creation)
 * are looked up at run time by InitExtensions through wglGetProcAddress and kept in private static
 * delegate fields. That lookup needs a current context, so the working order is: choose and set a
 * pixel format, create a context and make it current, then call InitExtensions before any wrapper
 * from the extensions region. Most wrappers return early, or return 0, -1 or IntPtr.Zero, when
 * their delegate was not found, and SupportsShaders and SupportsMSAA let callers test for support
 * first. Buffer names made through GenBuffers are also recorded with an owner string in a shared,
 * lock-guarded list that DeleteBuffers prunes.
 */
using System;
using System.Runtime.InteropServices;

namespace Valvilio
{
    /// <summary>
    /// Static holder for every constant, import, delegate and helper, so callers write
    /// gl.Enable(gl.DEPTH_TEST) or gl.uPerspective(...); the GL and GLU prefixes are dropped from
    /// member names, and the GLU members carry a leading u instead.
    /// </summary>
    public static class gl
    {
        /// <summary>
        /// Library file name for the core GL imports; the WGL imports mix this constant with the
        /// literal "opengl32.dll", so changing the constant does not redirect those.
        /// </summary>
        private const string OPENLIB = "opengl32.dll";
        /// <summary>
        /// Library file name for every GLU import in the glu region.
        /// </summary>
        private const string GLU_LIB = "glu32.dll";
        /// <summary>
        /// Names for the GDI and user32 libraries; the GDI and user32 imports spell their library
        /// names as literals, so these constants do not control where those calls bind.
        /// </summary>
        private const string GDI_LIB = "gdi32.dll";
        private const string USER_LIB = "user32.dll";

        #region constants

        // extension enums
        public const uint EXT_vertex_array = 1;
        /// <summary>
        /// These extension-name constants hold 1 as presence markers, in the same way as C header
        /// macros; they are not tokens to pass to GL calls.
        /// </summary>
        public const uint EXT_bgra = 1;
        public const uint EXT_paletted_texture = 1;
        public const uint WIN_swap_hint = 1;
        public const uint WIN_draw_range_elements = 1;

        /// <summary>
        /// Pixel formats for BGR and BGRA byte order, accepted as the format argument of
        /// TexImage2D, DrawPixels or ReadPixels where the extension or core support exists.
        /// </summary>
        public const uint BGR_EXT = 32992;
        public const uint BGRA_EXT = 32993;
        /// <summary>
        /// Unsuffixed aliases with the same values, so callers can write gl.BGRA instead of
        /// gl.BGRA_EXT.
        /// </summary>
        public const uint BGR = BGR_EXT, BGRA = BGRA_EXT;
        // GL_-prefixed names used by some callers; each equals the unprefixed constant.
        public const uint GL_ONE = ONE, GL_SRC_COLOR = SRC_COLOR, GL_ONE_MINUS_SRC_COLOR = ONE_MINUS_SRC_COLOR, GL_SRC_ALPHA = SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA = ONE_MINUS_SRC_ALPHA;
        /// <summary>
        /// Constant initializers may refer to constants declared further down; the compiler
        /// resolves them, so each alias has exactly the value of the constant it names, whatever
        /// the order of declaration.
        /// </summary>
        public const uint GL_TEXTURE_2D = TEXTURE_2D, GL_DEPTH_TEST = DEPTH_TEST, GL_LINE_SMOOTH = LINE_SMOOTH, GL_POINT_SMOOTH = POINT_SMOOTH, GL_POLYGON_SMOOTH = POLYGON_SMOOTH;
        public const uint GL_COLOR_BUFFER_BIT = COLOR_BUFFER_BIT, GL_DEPTH_BUFFER_BIT = DEPTH_BUFFER_BIT, GL_PROJECTION = PROJECTION, GL_MODELVIEW = MODELVIEW;

        /// <summary>
        /// Query names for the paletted-texture extension's color table properties, read back
        /// through the extension's own get functions.
        /// </summary>
        public const uint COLOR_TABLE_FORMAT_EXT = 32984;
        public const uint COLOR_TABLE_WIDTH_EXT = 32985;
        public const uint COLOR_TABLE_RED_SIZE_EXT = 32986;
        public const uint COLOR_TABLE_GREEN_SIZE_EXT = 32987;
        public const uint COLOR_TABLE_BLUE_SIZE_EXT = 32988;
        public const uint COLOR_TABLE_ALPHA_SIZE_EXT = 32989;
        public const uint COLOR_TABLE_LUMINANCE_SIZE_EXT = 32990;
        public const uint COLOR_TABLE_INTENSITY_SIZE_EXT = 32991;

        /// <summary>
        /// Internal formats for paletted textures holding 1 to 16 bits per texel index.
        /// </summary>
        public const uint COLOR_INDEX1_EXT = 32994;
        public const uint COLOR_INDEX2_EXT = 32995;
        public const uint COLOR_INDEX4_EXT = 32996;
        public const uint COLOR_INDEX8_EXT = 32997;
        public const uint COLOR_INDEX12_EXT = 32998;
        public const uint COLOR_INDEX16_EXT = 32999;

        /// <summary>
        /// Values for the Windows extensions WIN_draw_range_elements, WIN_phong_shading and
        /// WIN_specular_fog; the first two are GetIntegerv queries for the limits on vertex and
        /// index counts.
        /// </summary>
        public const uint MAX_ELEMENTS_VERTICES_WIN = 33000;
        public const uint MAX_ELEMENTS_INDICES_WIN = 33001;
        public const uint PHONG_WIN = 33002;
        public const uint PHONG_HINT_WIN = 33003;
        public const uint FOG_SPECULAR_TEXTURE_WIN = 33004;

        /// <summary>
        /// Attribute keys for the list handed to wglCreateContextAttribsARB; the list alternates
        /// key and value and ends with a 0 key, e.g. {CONTEXT_MAJOR_VERSION_ARB, 3,
        /// CONTEXT_MINOR_VERSION_ARB, 2, 0}.
        /// </summary>
        public const uint CONTEXT_MAJOR_VERSION_ARB = 0x2091;
        public const uint CONTEXT_MINOR_VERSION_ARB = 0x2092;
        public const uint CONTEXT_LAYER_PLANE_ARB = 0x2093;
        public const uint CONTEXT_FLAGS_ARB = 0x2094;

        /// <summary>
        /// GetIntegerv queries for the context version, and a GetString query for the shading
        /// language version text.
        /// </summary>
        public const uint MAJOR_VERSION = 0x821B;
        public const uint MINOR_VERSION = 0x821C;
        public const uint SHADING_LANGUAGE_VERSION = 0x8B8C;
        /// <summary>
        /// Shader stage types passed as the type argument of CreateShader(type, txt).
        /// </summary>
        public const uint FRAGMENT_SHADER = 0x8B30;
        public const uint VERTEX_SHADER = 0x8B31;
        public const uint GEOMETRY_SHADER = 0x8DD9;

        /// <summary>
        /// Binding targets for BindBuffer: vertex attribute data and index data respectively.
        /// </summary>
        public const uint ARRAY_BUFFER = 0x8892;
        public const uint ELEMENT_ARRAY_BUFFER = 0x8893;

        /// <summary>
        /// Usage hints for BufferData: STATIC_DRAW for data uploaded once, DYNAMIC_DRAW for data
        /// rewritten often, e.g. through BufferSubData.
        /// </summary>
        public const uint STATIC_DRAW = 0x88E4;
        public const uint DYNAMIC_DRAW = 0x88E8;

        /// <summary>
        /// Queries used by CreateShader and CreateProgram to read the compile or link result and
        /// the size of the info log, including its terminating null.
        /// </summary>
        public const uint COMPILE_STATUS = 0x8B81;
        public const uint LINK_STATUS = 0x8B82;
        public const uint INFO_LOG_LENGTH = 0x8B84;

        /// <summary>
        /// Texture environment mode and parameters for the combiner path, set with TexEnvi on
        /// TEXTURE_ENV.
        /// </summary>
        public const uint COMBINE = 0x8570;

        public const uint COMBINE_RGB = 0x8571;
        public const uint COMBINE_ALPHA = 0x8572;

        public const uint SOURCE0_RGB = 0x8580;
        public const uint SOURCE0_ALPHA = 0x8588;

        public const uint PRIMARY_COLOR = 0x8577;

        /// <summary>
        /// Target for TexImage2DMultisample and for FramebufferTexture2D when attaching a
        /// multisampled texture.
        /// </summary>
        public const uint TEXTURE_2D_MULTISAMPLE = 0x9100;

        /// <summary>
        /// Cube map target and its six face targets, which are consecutive: POSITIVE_X + i gives
        /// face i in the order +X, -X, +Y, -Y, +Z, -Z, so i = 3 yields 34072, NEGATIVE_Y.
        /// </summary>
        public const uint TEXTURE_CUBE_MAP = 34067;
        public const uint TEXTURE_BINDING_CUBE_MAP = 34068;
        public const uint TEXTURE_CUBE_MAP_POSITIVE_X = 34069;
        public const uint TEXTURE_CUBE_MAP_NEGATIVE_X = 34070;
        public const uint TEXTURE_CUBE_MAP_POSITIVE_Y = 34071;
        public const uint TEXTURE_CUBE_MAP_NEGATIVE_Y = 34072;
        public const uint TEXTURE_CUBE_MAP_POSITIVE_Z = 34073;
        public const uint TEXTURE_CUBE_MAP_NEGATIVE_Z = 34074;


        /// <summary>
        /// Framebuffer and renderbuffer targets, plus internal formats often given to
        /// RenderbufferStorage or TexImage2D for render targets.
        /// </summary>
        public const uint FRAMEBUFFER = 0x8D40;
        public const uint RENDERBUFFER = 0x8D41;
        public const uint DEPTH_STENCIL = 0x84F9;
        public const uint RGBA32F = 0x8814;
        public const uint STENCIL_INDEX8 = 0x8D48;
        /// <summary>
        /// Hint target for GenerateMipmap quality, used with Hint and FASTEST, NICEST or DONT_CARE.
        /// </summary>
        public const uint GENERATE_MIPMAP_HINT = 0x8192;
        /// <summary>
        /// Attachment points for FramebufferTexture2D and FramebufferRenderbuffer; further color
        /// attachments follow COLOR_ATTACHMENT0 at consecutive values.
        /// </summary>
        public const uint COLOR_ATTACHMENT0 = 0x8CE0;
        public const uint DEPTH_ATTACHMENT = 0x8D00;
        public const uint STENCIL_ATTACHMENT = 0x8D20;
        public const uint DEPTH_STENCIL_ATTACHMENT = 0x821A;
        /// <summary>
        /// Separate read and draw bindings for BindFramebuffer; BlitFramebuffer copies from the
        /// read binding to the draw binding.
        /// </summary>
        public const uint DRAW_FRAMEBUFFER = 0x8CA9;
        public const uint READ_FRAMEBUFFER = 0x8CA8;

        /// <summary>
        /// Texture units for ActiveTexture; the values are consecutive, so unit n is TEXTURE0 + n,
        /// e.g. TEXTURE0 + 5 = 0x84C5 = TEXTURE5.
        /// </summary>
        public const uint TEXTURE0 = 0x84C0;
        public const uint TEXTURE1 = 0x84C1;
        public const uint TEXTURE2 = 0x84C2;
        public const uint TEXTURE3 = 0x84C3;
        public const uint TEXTURE4 = 0x84C4;
        public const uint TEXTURE5 = 0x84C5;
        public const uint TEXTURE6 = 0x84C6;
        public const uint TEXTURE7 = 0x84C7;
        public const uint TEXTURE8 = 0x84C8;
        public const uint TEXTURE9 = 0x84C9;
        public const uint TEXTURE10 = 0x84CA;
        public const uint TEXTURE11 = 0x84CB;
        public const uint TEXTURE12 = 0x84CC;
        public const uint TEXTURE13 = 0x84CD;
        public const uint TEXTURE14 = 0x84CE;
        public const uint TEXTURE15 = 0x84CF;
        public const uint TEXTURE16 = 0x84D0;
        public const uint TEXTURE17 = 0x84D1;
        public const uint TEXTURE18 = 0x84D2;
        public const uint TEXTURE19 = 0x84D3;
        public const uint TEXTURE20 = 0x84D4;
        public const uint TEXTURE21 = 0x84D5;
        public const uint TEXTURE22 = 0x84D6;
        public const uint TEXTURE23 = 0x84D7;
        public const uint TEXTURE24 = 0x84D8;
        public const uint TEXTURE25 = 0x84D9;
        public const uint TEXTURE26 = 0x84DA;
        public const uint TEXTURE27 = 0x84DB;
        public const uint TEXTURE28 = 0x84DC;
        public const uint TEXTURE29 = 0x84DD;
        public const uint TEXTURE30 = 0x84DE;
        public const uint TEXTURE31 = 0x84DF;
        /// <summary>
        /// GetIntegerv query returning the currently selected unit as a TEXTURE* value.
        /// </summary>
        public const uint ACTIVE_TEXTURE = 0x84E0;

        /// <summary>
        /// Enable/Disable capability for multisample rasterisation; it only has an effect with a
        /// multisampled pixel format or framebuffer.
        /// </summary>
        public const uint MULTISAMPLE = 0x809D;

        /// <summary>
        /// Anisotropic filtering: the per-texture parameter set with TexParameterf, and the
        /// GetFloatv query for the largest value it accepts.
        /// </summary>
        public const uint TEXTURE_MAX_ANISOTROPY_EXT = 0x84FE;
        public const uint MAX_TEXTURE_MAX_ANISOTROPY_EXT = 0x84FF;

        /// <summary>
        /// Return values of CheckFramebufferStatus; anything other than FRAMEBUFFER_COMPLETE means
        /// rendering into the bound framebuffer will fail.
        /// </summary>
        public const uint FRAMEBUFFER_COMPLETE = 0x8CD5;
        public const uint FRAMEBUFFER_INCOMPLETE_ATTACHMENT = 0x8CD6;
        public const uint FRAMEBUFFER_INCOMPLETE_MISSING_ATTACHMENT = 0x8CD7;
        public const uint FRAMEBUFFER_INCOMPLETE_DRAW_BUFFER = 0x8CDB;
        public const uint FRAMEBUFFER_INCOMPLETE_READ_BUFFER = 0x8CDC;
        public const uint FRAMEBUFFER_UNSUPPORTED = 0x8CDD;

        /// <summary>
        /// Highest mip level a texture may use, and the wrap mode that clamps sampling to edge
        /// texels without blending in the border color.
        /// </summary>
        public const uint TEXTURE_MAX_LEVEL = 0x813D;
        public const uint CLAMP_TO_EDGE = 0x812F;

        /// <summary>
        /// Shares its value with INDEX_LOGIC_OP below, so both names enable the same capability.
        /// </summary>
        public const uint LOGIC_OP = 0x0BF1;
        /// <summary>
        /// Shares its value with TEXTURE_INTERNAL_FORMAT below; either name can be passed to
        /// GetTexLevelParameteriv.
        /// </summary>
        public const uint TEXTURE_COMPONENTS = 0x1003;

        //constants
        public const uint U_EXT_object_space_tess = 1;
        /// <summary>
        /// GLU-side constants carry a U_ prefix, matching the u prefix of the GLU imports; these
        /// two are presence markers holding 1.
        /// </summary>
        public const uint U_EXT_nurbs_tessellator = 1;

        /// <summary>
        /// GLU boolean values; GLU parameters such as uQuadricTexture take a byte, so pass
        /// (byte)U_TRUE.
        /// </summary>
        public const uint U_FALSE = 0;
        public const uint U_TRUE = 1;

        /// <summary>
        /// Version presence markers holding 1, not values to compare against uGetString output.
        /// </summary>
        public const uint U_VERSION_1_1 = 1;
        public const uint U_VERSION_1_2 = 1;

        /// <summary>
        /// Names for uGetString: the GLU version text and the space-separated list of GLU
        /// extensions.
        /// </summary>
        public const uint U_VERSION = 100800;
        public const uint U_EXTENSIONS = 100801;

        /// <summary>
        /// GLU error codes; uErrorString turns any of them, or a GL error code, into text.
        /// </summary>
        public const uint U_INVALID_ENUM = 100900;
        public const uint U_INVALID_VALUE = 100901;
        public const uint U_OUT_OF_MEMORY = 100902;
        public const uint U_INCOMPATIBLE_VERSION = 100903;
        public const uint U_INVALID_OPERATION = 100904;

        /// <summary>
        /// Draw modes for trimmed NURBS surfaces, set through the display-mode property.
        /// </summary>
        public const uint U_OUTLINE_POLYGON = 100240;
        public const uint U_OUTLINE_PATCH = 100241;

        /// <summary>
        /// Callback selector for error callbacks in uNurbsCallback and uQuadricCallback; it has the
        /// same value as U_TESS_ERROR.
        /// </summary>
        public const uint U_ERROR = 100103;

        /// <summary>
        /// NURBS error codes delivered to the NURBS error callback; they are consecutive, so error
        /// k is 100250 + k, e.g. error 5 is 100255.
        /// </summary>
        public const uint U_NURBS_ERROR1 = 100251;
        public const uint U_NURBS_ERROR2 = 100252;
        public const uint U_NURBS_ERROR3 = 100253;
        public const uint U_NURBS_ERROR4 = 100254;
        public const uint U_NURBS_ERROR5 = 100255;
        public const uint U_NURBS_ERROR6 = 100256;
        public const uint U_NURBS_ERROR7 = 100257;
        public const uint U_NURBS_ERROR8 = 100258;
        public const uint U_NURBS_ERROR9 = 100259;
        public const uint U_NURBS_ERROR10 = 100260;
        public const uint U_NURBS_ERROR11 = 100261;
        public const uint U_NURBS_ERROR12 = 100262;
        public const uint U_NURBS_ERROR13 = 100263;
        public const uint U_NURBS_ERROR14 = 100264;
        public const uint U_NURBS_ERROR15 = 100265;
        public const uint U_NURBS_ERROR16 = 100266;
        public const uint U_NURBS_ERROR17 = 100267;
        public const uint U_NURBS_ERROR18 = 100268;
        public const uint U_NURBS_ERROR19 = 100269;
        public const uint U_NURBS_ERROR20 = 100270;
        public const uint U_NURBS_ERROR21 = 100271;
        public const uint U_NURBS_ERROR22 = 100272;
        public const uint U_NURBS_ERROR23 = 100273;
        public const uint U_NURBS_ERROR24 = 100274;
        public const uint U_NURBS_ERROR25 = 100275;
        public const uint U_NURBS_ERROR26 = 100276;
        public const uint U_NURBS_ERROR27 = 100277;
        public const uint U_NURBS_ERROR28 = 100278;
        public const uint U_NURBS_ERROR29 = 100279;
        public const uint U_NURBS_ERROR30 = 100280;
        public const uint U_NURBS_ERROR31 = 100281;
        public const uint U_NURBS_ERROR32 = 100282;
        public const uint U_NURBS_ERROR33 = 100283;
        public const uint U_NURBS_ERROR34 = 100284;
        public const uint U_NURBS_ERROR35 = 100285;
        public const uint U_NURBS_ERROR36 = 100286;
        public const uint U_NURBS_ERROR37 = 100287;

        /// <summary>
        /// Property names for uNurbsProperty and uGetNurbsProperty, e.g. U_SAMPLING_TOLERANCE with
        /// a value in pixels.
        /// </summary>
        public const uint U_AUTO_LOAD_MATRIX = 100200;
        public const uint U_CULLING = 100201;
        public const uint U_SAMPLING_TOLERANCE = 100203;
        public const uint U_DISPLAY_MODE = 100204;
        public const uint U_PARAMETRIC_TOLERANCE = 100202;
        public const uint U_SAMPLING_METHOD = 100205;
        public const uint U_U_STEP = 100206;
        public const uint U_V_STEP = 100207;
        public const uint U_OBJECT_PARAMETRIC_ERROR_EXT = 100208;
        public const uint U_OBJECT_PATH_LENGTH_EXT = 100209;
        public const uint U_PATH_LENGTH = 100215;
        public const uint U_PARAMETRIC_ERROR = 100216;
        public const uint U_DOMAIN_DISTANCE = 100217;


        /// <summary>
        /// Trim curve types for uPwlCurve and uNurbsCurve inside uBeginTrim/uEndTrim, for 2D and
        /// for homogeneous 3D trim points.
        /// </summary>
        public const uint U_MAP1_TRIM_2 = 100210;
        public const uint U_MAP1_TRIM_3 = 100211;

        /// <summary>
        /// Draw styles for uQuadricDrawStyle, also usable as NURBS display modes.
        /// </summary>
        public const uint U_POINT = 100010;
        public const uint U_LINE = 100011;
        public const uint U_FILL = 100012;
        public const uint U_SILHOUETTE = 100013;

        /// <summary>
        /// Normal modes for uQuadricNormals: per vertex, per face, or none.
        /// </summary>
        public const uint U_SMOOTH = 100000;
        public const uint U_FLAT = 100001;
        public const uint U_NONE = 100002;

        /// <summary>
        /// Orientation for uQuadricOrientation, choosing which way generated normals point.
        /// </summary>
        public const uint U_OUTSIDE = 100020;
        public const uint U_INSIDE = 100021;


        /// <summary>
        /// Callback selectors for uTessCallback; each short name equals its TESS_ form. The _DATA
        /// forms receive, as an extra argument, the pointer that was passed to uTessBeginPolygon.
        /// </summary>
        public const uint U_TESS_BEGIN = 100100;
        public const uint U_BEGIN = 100100;
        public const uint U_TESS_VERTEX = 100101;
        public const uint U_VERTEX = 100101;
        public const uint U_TESS_END = 100102;
        public const uint U_END = 100102;
        public const uint U_TESS_ERROR = 100103;
        public const uint U_TESS_EDGE_FLAG = 100104;
        public const uint U_EDGE_FLAG = 100104;
        public const uint U_TESS_COMBINE = 100105;
        public const uint U_TESS_BEGIN_DATA = 100106;
        public const uint U_TESS_VERTEX_DATA = 100107;
        public const uint U_TESS_END_DATA = 100108;
        public const uint U_TESS_ERROR_DATA = 100109;
        public const uint U_TESS_EDGE_FLAG_DATA = 100110;
        public const uint U_TESS_COMBINE_DATA = 100111;

        /// <summary>
        /// Selectors and properties for NURBS tessellation callbacks, where GLU hands generated
        /// geometry back to the caller instead of drawing it.
        /// </summary>
        public const uint U_NURBS_MODE_EXT = 100160;
        public const uint U_NURBS_TESSELLATOR_EXT = 100161;
        public const uint U_NURBS_RENDERER_EXT = 100162;
        public const uint U_NURBS_BEGIN_EXT = 100164;
        public const uint U_NURBS_VERTEX_EXT = 100165;
        public const uint U_NURBS_NORMAL_EXT = 100166;
        public const uint U_NURBS_COLOR_EXT = 100167;
        public const uint U_NURBS_TEX_COORD_EXT = 100168;
        public const uint U_NURBS_END_EXT = 100169;
        public const uint U_NURBS_BEGIN_DATA_EXT = 100170;
        public const uint U_NURBS_VERTEX_DATA_EXT = 100171;
        public const uint U_NURBS_NORMAL_DATA_EXT = 100172;
        public const uint U_NURBS_COLOR_DATA_EXT = 100173;
        public const uint U_NURBS_TEX_COORD_DATA_EXT = 100174;
        public const uint U_NURBS_END_DATA_EXT = 100175;


        /// <summary>
        /// Contour types for uNextContour in the older uBeginPolygon interface.
        /// </summary>
        public const uint U_CW = 100120;
        public const uint U_CCW = 100121;
        public const uint U_INTERIOR = 100122;
        public const uint U_EXTERIOR = 100123;
        public const uint U_UNKNOWN = 100124;

        /// <summary>
        /// Property names for uTessProperty and uGetTessProperty: winding rule, boundary-only
        /// output, and merge tolerance.
        /// </summary>
        public const uint U_TESS_WINDING_RULE = 100140;
        public const uint U_TESS_BOUNDARY_ONLY = 100141;
        public const uint U_TESS_TOLERANCE = 100142;

        /// <summary>
        /// Tessellator error codes; the first six share values with the descriptive
        /// U_TESS_MISSING_* and U_TESS_COORD_TOO_LARGE / NEED_COMBINE names below.
        /// </summary>
        public const uint U_TESS_ERROR1 = 100151;
        public const uint U_TESS_ERROR2 = 100152;
        public const uint U_TESS_ERROR3 = 100153;
        public const uint U_TESS_ERROR4 = 100154;
        public const uint U_TESS_ERROR5 = 100155;
        public const uint U_TESS_ERROR6 = 100156;
        public const uint U_TESS_ERROR7 = 100157;
        public const uint U_TESS_ERROR8 = 100158;

        public const uint U_TESS_MISSING_BEGIN_POLYGON = 100151;
        public const uint U_TESS_MISSING_BEGIN_CONTOUR = 100152;
        public const uint U_TESS_MISSING_END_POLYGON = 100153;
        public const uint U_TESS_MISSING_END_CONTOUR = 100154;
        public const uint U_TESS_COORD_TOO_LARGE = 100155;
        public const uint U_TESS_NEED_COMBINE_CALLBACK = 100156;

        /// <summary>
        /// Winding rules, passed as the double value of uTessProperty(tess, U_TESS_WINDING_RULE,
        /// rule); with ODD, a region is interior when its winding number is odd, so a contour
        /// inside another with the same direction leaves a hole.
        /// </summary>
        public const uint U_TESS_WINDING_ODD = 100130;
        public const uint U_TESS_WINDING_NONZERO = 100131;
        public const uint U_TESS_WINDING_POSITIVE = 100132;
        public const uint U_TESS_WINDING_NEGATIVE = 100133;
        public const uint U_TESS_WINDING_ABS_GEQ_TWO = 100134;

        /// <summary>
        /// Largest coordinate magnitude the tessellator accepts; larger values raise
        /// U_TESS_COORD_TOO_LARGE.
        /// </summary>
        public const double U_TESS_MAX_COORD = 1.0e150;

        // opengl consts
        public const uint ACCUM = 0x0100;
        /// <summary>
        /// Operations for Accum, applied between the color buffer and the accumulation buffer with
        /// the given float value.
        /// </summary>
        public const uint LOAD = 0x0101;
        public const uint RETURN = 0x0102;
        public const uint MULT = 0x0103;
        public const uint ADD = 0x0104;

        /// <summary>
        /// Comparison functions shared by DepthFunc, AlphaFunc and StencilFunc; LEQUAL lets a
        /// fragment at equal depth pass, which redrawing the same geometry depends on.
        /// </summary>
        public const uint NEVER = 0x0200;
        public const uint LESS = 0x0201;
        public const uint EQUAL = 0x0202;
        public const uint LEQUAL = 0x0203;
        public const uint GREATER = 0x0204;
        public const uint NOTEQUAL = 0x0205;
        public const uint GEQUAL = 0x0206;
        public const uint ALWAYS = 0x0207;

        /// <summary>
        /// Attribute-group bits for PushAttrib; combine with |, e.g. ENABLE_BIT | TEXTURE_BIT =
        /// 0x42000. The buffer bits double as Clear masks.
        /// </summary>
        public const uint CURRENT_BIT = 0x00000001;
        public const uint POINT_BIT = 0x00000002;
        public const uint LINE_BIT = 0x00000004;
        public const uint POLYGON_BIT = 0x00000008;
        public const uint POLYGON_STIPPLE_BIT = 0x00000010;
        public const uint PIXEL_MODE_BIT = 0x00000020;
        public const uint LIGHTING_BIT = 0x00000040;
        public const uint FOG_BIT = 0x00000080;
        public const uint DEPTH_BUFFER_BIT = 0x00000100;
        public const uint ACCUM_BUFFER_BIT = 0x00000200;
        public const uint STENCIL_BUFFER_BIT = 0x00000400;
        public const uint VIEWPORT_BIT = 0x00000800;
        public const uint TRANSFORM_BIT = 0x00001000;
        public const uint ENABLE_BIT = 0x00002000;
        public const uint COLOR_BUFFER_BIT = 0x00004000;
        public const uint HINT_BIT = 0x00008000;
        public const uint EVAL_BIT = 0x00010000;
        public const uint LIST_BIT = 0x00020000;
        public const uint TEXTURE_BIT = 0x00040000;
        public const uint SCISSOR_BIT = 0x00080000;
        /// <summary>
        /// Covers the twenty group bits above: CURRENT_BIT is bit 0 and SCISSOR_BIT is bit 19, so
        /// setting bits 0 to 19 gives 0x000FFFFF.
        /// </summary>
        public const uint ALL_ATTRIB_BITS = 0x000FFFFF;

        /// <summary>
        /// Primitive modes for Begin, DrawArrays and DrawElements; TRIANGLES takes vertices in
        /// groups of three, so 7 vertices draw 2 triangles and the last vertex is ignored.
        /// </summary>
        public const uint POINTS = 0x0000;
        public const uint LINES = 0x0001;
        public const uint LINE_LOOP = 0x0002;
        public const uint LINE_STRIP = 0x0003;
        public const uint TRIANGLES = 0x0004;
        public const uint TRIANGLE_STRIP = 0x0005;
        public const uint TRIANGLE_FAN = 0x0006;
        public const uint QUADS = 0x0007;
        public const uint QUAD_STRIP = 0x0008;
        public const uint POLYGON = 0x0009;
        /// <summary>
        /// Blend factors for BlendFunc; SRC_ALPHA with ONE_MINUS_SRC_ALPHA gives ordinary
        /// transparency, e.g. alpha 0.25 keeps 75% of the destination color.
        /// </summary>
        public const uint ZERO = 0;
        public const uint ONE = 1;
        public const uint SRC_COLOR = 0x0300;
        public const uint ONE_MINUS_SRC_COLOR = 0x0301;
        public const uint SRC_ALPHA = 0x0302;
        public const uint ONE_MINUS_SRC_ALPHA = 0x0303;
        public const uint DST_ALPHA = 0x0304;
        public const uint ONE_MINUS_DST_ALPHA = 0x0305;
        public const uint DST_COLOR = 0x0306;
        public const uint ONE_MINUS_DST_COLOR = 0x0307;
        public const uint SRC_ALPHA_SATURATE = 0x0308;
        /// <summary>
        /// GL boolean values; parameters typed as byte, such as DepthMask and ColorMask, need a
        /// cast like (byte)gl.FALSE.
        /// </summary>
        public const uint TRUE = 1;
        public const uint FALSE = 0;

        /// <summary>
        /// User clip planes are consecutive, so plane i is CLIP_PLANE0 + i; each one is set with
        /// ClipPlane and switched on with Enable.
        /// </summary>
        public const uint CLIP_PLANE0 = 0x3000;
        public const uint CLIP_PLANE1 = 0x3001;
        public const uint CLIP_PLANE2 = 0x3002;
        public const uint CLIP_PLANE3 = 0x3003;
        public const uint CLIP_PLANE4 = 0x3004;
        public const uint CLIP_PLANE5 = 0x3005;

        /// <summary>
        /// Data type tokens for pointer, pixel and index arguments; the type tells GL how to read
        /// the memory behind an IntPtr, e.g. FLOAT means 4 bytes per component.
        /// </summary>
        public const uint BYTE = 0x1400;
        public const uint UNSIGNED_BYTE = 0x1401;
        public const uint SHORT = 0x1402;
        public const uint UNSIGNED_SHORT = 0x1403;
        public const uint INT = 0x1404;
        public const uint UNSIGNED_INT = 0x1405;
        public const uint FLOAT = 0x1406;
        public const uint _2_BYTES = 0x1407;
        public const uint _3_BYTES = 0x1408;
        public const uint _4_BYTES = 0x1409;
        public const uint DOUBLE = 0x140A;
        /// <summary>
        /// Buffer names for DrawBuffer and ReadBuffer, and faces for CullFace, PolygonMode and
        /// Materialf.
        /// </summary>
        public const uint NONE = 0;
        public const uint FRONT_LEFT = 0x0400;
        public const uint FRONT_RIGHT = 0x0401;
        public const uint BACK_LEFT = 0x0402;
        public const uint BACK_RIGHT = 0x0403;
        public const uint FRONT = 0x0404;
        public const uint BACK = 0x0405;
        public const uint LEFT = 0x0406;
        public const uint RIGHT = 0x0407;
        public const uint FRONT_AND_BACK = 0x0408;
        public const uint AUX0 = 0x0409;
        public const uint AUX1 = 0x040A;
        public const uint AUX2 = 0x040B;
        public const uint AUX3 = 0x040C;
        /// <summary>
        /// Codes returned by GetError; ReportError logs any of them.
        /// </summary>
        public const uint NO_ERROR = 0;
        public const uint INVALID_ENUM = 0x0500;
        public const uint INVALID_VALUE = 0x0501;
        public const uint INVALID_OPERATION = 0x0502;
        public const uint STACK_OVERFLOW = 0x0503;
        public const uint STACK_UNDERFLOW = 0x0504;
        public const uint OUT_OF_MEMORY = 0x0505;
        /// <summary>
        /// Feedback buffer formats for FeedbackBuffer, from 2D positions only up to 4D positions
        /// with color and texture data.
        /// </summary>
        public const uint _2D = 0x0600;
        public const uint _3D = 0x0601;
        public const uint _3D_COLOR = 0x0602;
        public const uint _3D_COLOR_TEXTURE = 0x0603;
        public const uint _4D_COLOR_TEXTURE = 0x0604;
        /// <summary>
        /// Tokens written into the feedback buffer to mark each primitive record.
        /// </summary>
        public const uint PASS_THROUGH_TOKEN = 0x0700;
        public const uint POINT_TOKEN = 0x0701;
        public const uint LINE_TOKEN = 0x0702;
        public const uint POLYGON_TOKEN = 0x0703;
        public const uint BITMAP_TOKEN = 0x0704;
        public const uint DRAW_PIXEL_TOKEN = 0x0705;
        public const uint COPY_PIXEL_TOKEN = 0x0706;
        public const uint LINE_RESET_TOKEN = 0x0707;
        /// <summary>
        /// Fog modes for Fogi with FOG_MODE; LINEAR, also valid here, is declared with the filter
        /// constants.
        /// </summary>
        public const uint EXP = 0x0800;
        public const uint EXP2 = 0x0801;
        /// <summary>
        /// Front-face winding for FrontFace: counter-clockwise is the GL default.
        /// </summary>
        public const uint CW = 0x0900;
        public const uint CCW = 0x0901;
        /// <summary>
        /// Queries for GetMapdv/GetMapfv/GetMapiv: control points, order, or domain of an evaluator
        /// map.
        /// </summary>
        public const uint COEFF = 0x0A00;
        public const uint ORDER = 0x0A01;
        public const uint DOMAIN = 0x0A02;
        /// <summary>
        /// Queries for the current vertex attributes and raster position, read with GetFloatv or
        /// GetIntegerv.
        /// </summary>
        public const uint CURRENT_COLOR = 0x0B00;
        public const uint CURRENT_INDEX = 0x0B01;
        public const uint CURRENT_NORMAL = 0x0B02;
        public const uint CURRENT_TEXTURE_COORDS = 0x0B03;
        public const uint CURRENT_RASTER_COLOR = 0x0B04;
        public const uint CURRENT_RASTER_INDEX = 0x0B05;
        public const uint CURRENT_RASTER_TEXTURE_COORDS = 0x0B06;
        public const uint CURRENT_RASTER_POSITION = 0x0B07;
        public const uint CURRENT_RASTER_POSITION_VALID = 0x0B08;
        public const uint CURRENT_RASTER_DISTANCE = 0x0B09;
        /// <summary>
        /// Point and line state; the _RANGE and _GRANULARITY queries return the sizes the
        /// implementation supports.
        /// </summary>
        public const uint POINT_SMOOTH = 0x0B10;
        public const uint POINT_SIZE = 0x0B11;
        public const uint POINT_SIZE_RANGE = 0x0B12;
        public const uint POINT_SIZE_GRANULARITY = 0x0B13;
        public const uint LINE_SMOOTH = 0x0B20;
        public const uint LINE_WIDTH = 0x0B21;
        public const uint LINE_WIDTH_RANGE = 0x0B22;
        public const uint LINE_WIDTH_GRANULARITY = 0x0B23;
        public const uint LINE_STIPPLE = 0x0B24;
        public const uint LINE_STIPPLE_PATTERN = 0x0B25;
        public const uint LINE_STIPPLE_REPEAT = 0x0B26;
        /// <summary>
        /// Display list queries: whether a list is being built, nesting limit, base set by
        /// ListBase, and the list being compiled.
        /// </summary>
        public const uint LIST_MODE = 0x0B30;
        public const uint MAX_LIST_NESTING = 0x0B31;
        public const uint LIST_BASE = 0x0B32;
        public const uint LIST_INDEX = 0x0B33;
        /// <summary>
        /// Polygon state: fill mode, smoothing, stippling, edge flag, face culling and front face.
        /// </summary>
        public const uint POLYGON_MODE = 0x0B40;
        public const uint POLYGON_SMOOTH = 0x0B41;
        public const uint POLYGON_STIPPLE = 0x0B42;
        public const uint EDGE_FLAG = 0x0B43;
        public const uint CULL_FACE = 0x0B44;
        public const uint CULL_FACE_MODE = 0x0B45;
        public const uint FRONT_FACE = 0x0B46;
        /// <summary>
        /// Lighting state; LIGHTING must be enabled before the per-light settings have any visible
        /// effect.
        /// </summary>
        public const uint LIGHTING = 0x0B50;
        public const uint LIGHT_MODEL_LOCAL_VIEWER = 0x0B51;
        public const uint LIGHT_MODEL_TWO_SIDE = 0x0B52;
        public const uint LIGHT_MODEL_AMBIENT = 0x0B53;
        public const uint SHADE_MODEL = 0x0B54;
        public const uint COLOR_MATERIAL_FACE = 0x0B55;
        public const uint COLOR_MATERIAL_PARAMETER = 0x0B56;
        public const uint COLOR_MATERIAL = 0x0B57;
        /// <summary>
        /// Fog parameters for Fogf/Fogfv and the fog enable capability.
        /// </summary>
        public const uint FOG = 0x0B60;
        public const uint FOG_INDEX = 0x0B61;
        public const uint FOG_DENSITY = 0x0B62;
        public const uint FOG_START = 0x0B63;
        public const uint FOG_END = 0x0B64;
        public const uint FOG_MODE = 0x0B65;
        public const uint FOG_COLOR = 0x0B66;
        /// <summary>
        /// Depth buffer state: range, test enable, write mask, clear value and comparison function.
        /// </summary>
        public const uint DEPTH_RANGE = 0x0B70;
        public const uint DEPTH_TEST = 0x0B71;
        public const uint DEPTH_WRITEMASK = 0x0B72;
        public const uint DEPTH_CLEAR_VALUE = 0x0B73;
        public const uint DEPTH_FUNC = 0x0B74;
        public const uint ACCUM_CLEAR_VALUE = 0x0B80;
        /// <summary>
        /// Stencil state: test enable, clear value, function, masks and the three operations set by
        /// StencilOp.
        /// </summary>
        public const uint STENCIL_TEST = 0x0B90;
        public const uint STENCIL_CLEAR_VALUE = 0x0B91;
        public const uint STENCIL_FUNC = 0x0B92;
        public const uint STENCIL_VALUE_MASK = 0x0B93;
        public const uint STENCIL_FAIL = 0x0B94;
        public const uint STENCIL_PASS_DEPTH_FAIL = 0x0B95;
        public const uint STENCIL_PASS_DEPTH_PASS = 0x0B96;
        public const uint STENCIL_REF = 0x0B97;
        public const uint STENCIL_WRITEMASK = 0x0B98;
        /// <summary>
        /// Matrix state: current mode, normalization, viewport, and stack depths and matrices for
        /// GetDoublev.
        /// </summary>
        public const uint MATRIX_MODE = 0x0BA0;
        public const uint NORMALIZE = 0x0BA1;
        public const uint VIEWPORT = 0x0BA2;
        public const uint MODELVIEW_STACK_DEPTH = 0x0BA3;
        public const uint PROJECTION_STACK_DEPTH = 0x0BA4;
        public const uint TEXTURE_STACK_DEPTH = 0x0BA5;
        public const uint MODELVIEW_MATRIX = 0x0BA6;
        public const uint PROJECTION_MATRIX = 0x0BA7;
        public const uint TEXTURE_MATRIX = 0x0BA8;
        public const uint ATTRIB_STACK_DEPTH = 0x0BB0;
        public const uint CLIENT_ATTRIB_STACK_DEPTH = 0x0BB1;
        /// <summary>
        /// Alpha test state; AlphaFunc discards fragments whose alpha fails the comparison.
        /// </summary>
        public const uint ALPHA_TEST = 0x0BC0;
        public const uint ALPHA_TEST_FUNC = 0x0BC1;
        public const uint ALPHA_TEST_REF = 0x0BC2;
        /// <summary>
        /// Dithering and blending state; BLEND must be enabled for BlendFunc to take effect.
        /// </summary>
        public const uint DITHER = 0x0BD0;
        public const uint BLEND_DST = 0x0BE0;
        public const uint BLEND_SRC = 0x0BE1;
        public const uint BLEND = 0x0BE2;
        /// <summary>
        /// Logic op mode query; INDEX_LOGIC_OP and COLOR_LOGIC_OP are the capabilities, for index
        /// and RGBA mode.
        /// </summary>
        public const uint LOGIC_OP_MODE = 0x0BF0;
        public const uint INDEX_LOGIC_OP = 0x0BF1;
        public const uint COLOR_LOGIC_OP = 0x0BF2;
        /// <summary>
        /// Buffer selection and scissor state; SCISSOR_TEST must be enabled for Scissor to restrict
        /// drawing.
        /// </summary>
        public const uint AUX_BUFFERS = 0x0C00;
        public const uint DRAW_BUFFER = 0x0C01;
        public const uint READ_BUFFER = 0x0C02;
        public const uint SCISSOR_BOX = 0x0C10;
        public const uint SCISSOR_TEST = 0x0C11;
        /// <summary>
        /// Clear values and write masks for the index and color buffers.
        /// </summary>
        public const uint INDEX_CLEAR_VALUE = 0x0C20;
        public const uint INDEX_WRITEMASK = 0x0C21;
        public const uint COLOR_CLEAR_VALUE = 0x0C22;
        public const uint COLOR_WRITEMASK = 0x0C23;
        /// <summary>
        /// Framebuffer properties of the current pixel format, queried with GetBooleanv.
        /// </summary>
        public const uint INDEX_MODE = 0x0C30;
        public const uint RGBA_MODE = 0x0C31;
        public const uint DOUBLEBUFFER = 0x0C32;
        public const uint STEREO = 0x0C33;
        /// <summary>
        /// Render mode query and hint targets for Hint.
        /// </summary>
        public const uint RENDER_MODE = 0x0C40;
        public const uint PERSPECTIVE_CORRECTION_HINT = 0x0C50;
        public const uint POINT_SMOOTH_HINT = 0x0C51;
        public const uint LINE_SMOOTH_HINT = 0x0C52;
        public const uint POLYGON_SMOOTH_HINT = 0x0C53;
        public const uint FOG_HINT = 0x0C54;
        /// <summary>
        /// Capabilities enabling automatic generation of texture coordinates s, t, r and q.
        /// </summary>
        public const uint TEXTURE_GEN_S = 0x0C60;
        public const uint TEXTURE_GEN_T = 0x0C61;
        public const uint TEXTURE_GEN_R = 0x0C62;
        public const uint TEXTURE_GEN_Q = 0x0C63;
        /// <summary>
        /// Pixel map names for PixelMapfv/uiv/usv; each _SIZE constant below queries the length of
        /// the map with the same suffix.
        /// </summary>
        public const uint PIXEL_MAP_I_TO_I = 0x0C70;
        public const uint PIXEL_MAP_S_TO_S = 0x0C71;
        public const uint PIXEL_MAP_I_TO_R = 0x0C72;
        public const uint PIXEL_MAP_I_TO_G = 0x0C73;
        public const uint PIXEL_MAP_I_TO_B = 0x0C74;
        public const uint PIXEL_MAP_I_TO_A = 0x0C75;
        public const uint PIXEL_MAP_R_TO_R = 0x0C76;
        public const uint PIXEL_MAP_G_TO_G = 0x0C77;
        public const uint PIXEL_MAP_B_TO_B = 0x0C78;
        public const uint PIXEL_MAP_A_TO_A = 0x0C79;
        public const uint PIXEL_MAP_I_TO_I_SIZE = 0x0CB0;
        public const uint PIXEL_MAP_S_TO_S_SIZE = 0x0CB1;
        public const uint PIXEL_MAP_I_TO_R_SIZE = 0x0CB2;
        public const uint PIXEL_MAP_I_TO_G_SIZE = 0x0CB3;
        public const uint PIXEL_MAP_I_TO_B_SIZE = 0x0CB4;
        public const uint PIXEL_MAP_I_TO_A_SIZE = 0x0CB5;
        public const uint PIXEL_MAP_R_TO_R_SIZE = 0x0CB6;
        public const uint PIXEL_MAP_G_TO_G_SIZE = 0x0CB7;
        public const uint PIXEL_MAP_B_TO_B_SIZE = 0x0CB8;
        public const uint PIXEL_MAP_A_TO_A_SIZE = 0x0CB9;
        /// <summary>
        /// Unpack parameters for PixelStorei, applied when GL reads client memory; with
        /// UNPACK_ALIGNMENT 4, a row of 3 RGB bytes per pixel (9 bytes) is taken to occupy 12.
        /// </summary>
        public const uint UNPACK_SWAP_BYTES = 0x0CF0;
        public const uint UNPACK_LSB_FIRST = 0x0CF1;
        public const uint UNPACK_ROW_LENGTH = 0x0CF2;
        public const uint UNPACK_SKIP_ROWS = 0x0CF3;
        public const uint UNPACK_SKIP_PIXELS = 0x0CF4;
        public const uint UNPACK_ALIGNMENT = 0x0CF5;
        /// <summary>
        /// Pack parameters for PixelStorei, applied when GL writes client memory, e.g. in
        /// ReadPixels and GetTexImage.
        /// </summary>
        public const uint PACK_SWAP_BYTES = 0x0D00;
        public const uint PACK_LSB_FIRST = 0x0D01;
        public const uint PACK_ROW_LENGTH = 0x0D02;
        public const uint PACK_SKIP_ROWS = 0x0D03;
        public const uint PACK_SKIP_PIXELS = 0x0D04;
        public const uint PACK_ALIGNMENT = 0x0D05;
        /// <summary>
        /// Pixel transfer parameters for PixelTransferf/i, applied when pixels move between client
        /// memory and GL.
        /// </summary>
        public const uint MAP_COLOR = 0x0D10;
        public const uint MAP_STENCIL = 0x0D11;
        public const uint INDEX_SHIFT = 0x0D12;
        public const uint INDEX_OFFSET = 0x0D13;
        public const uint RED_SCALE = 0x0D14;
        public const uint RED_BIAS = 0x0D15;
        public const uint ZOOM_X = 0x0D16;
        public const uint ZOOM_Y = 0x0D17;
        public const uint GREEN_SCALE = 0x0D18;
        public const uint GREEN_BIAS = 0x0D19;
        public const uint BLUE_SCALE = 0x0D1A;
        public const uint BLUE_BIAS = 0x0D1B;
        public const uint ALPHA_SCALE = 0x0D1C;
        public const uint ALPHA_BIAS = 0x0D1D;
        public const uint DEPTH_SCALE = 0x0D1E;
        public const uint DEPTH_BIAS = 0x0D1F;
        /// <summary>
        /// Implementation limits, read with GetIntegerv; MAX_VIEWPORT_DIMS returns two values, so
        /// the buffer needs room for two ints.
        /// </summary>
        public const uint MAX_EVAL_ORDER = 0x0D30;
        public const uint MAX_LIGHTS = 0x0D31;
        public const uint MAX_CLIP_PLANES = 0x0D32;
        public const uint MAX_TEXTURE_SIZE = 0x0D33;
        public const uint MAX_PIXEL_MAP_TABLE = 0x0D34;
        public const uint MAX_ATTRIB_STACK_DEPTH = 0x0D35;
        public const uint MAX_MODELVIEW_STACK_DEPTH = 0x0D36;
        public const uint MAX_NAME_STACK_DEPTH = 0x0D37;
        public const uint MAX_PROJECTION_STACK_DEPTH = 0x0D38;
        public const uint MAX_TEXTURE_STACK_DEPTH = 0x0D39;
        public const uint MAX_VIEWPORT_DIMS = 0x0D3A;
        public const uint MAX_CLIENT_ATTRIB_STACK_DEPTH = 0x0D3B;
        /// <summary>
        /// Bit depths of the current framebuffer buffers.
        /// </summary>
        public const uint SUBPIXEL_BITS = 0x0D50;
        public const uint INDEX_BITS = 0x0D51;
        public const uint RED_BITS = 0x0D52;
        public const uint GREEN_BITS = 0x0D53;
        public const uint BLUE_BITS = 0x0D54;
        public const uint ALPHA_BITS = 0x0D55;
        public const uint DEPTH_BITS = 0x0D56;
        public const uint STENCIL_BITS = 0x0D57;
        public const uint ACCUM_RED_BITS = 0x0D58;
        public const uint ACCUM_GREEN_BITS = 0x0D59;
        public const uint ACCUM_BLUE_BITS = 0x0D5A;
        public const uint ACCUM_ALPHA_BITS = 0x0D5B;
        /// <summary>
        /// Name stack query for selection mode, and automatic normal generation for evaluators.
        /// </summary>
        public const uint NAME_STACK_DEPTH = 0x0D70;
        public const uint AUTO_NORMAL = 0x0D80;
        /// <summary>
        /// One-dimensional evaluator targets for Map1d/Map1f, each enabled with Enable before
        /// EvalCoord1 or EvalMesh1 uses it.
        /// </summary>
        public const uint MAP1_COLOR_4 = 0x0D90;
        public const uint MAP1_INDEX = 0x0D91;
        public const uint MAP1_NORMAL = 0x0D92;
        public const uint MAP1_TEXTURE_COORD_1 = 0x0D93;
        public const uint MAP1_TEXTURE_COORD_2 = 0x0D94;
        public const uint MAP1_TEXTURE_COORD_3 = 0x0D95;
        public const uint MAP1_TEXTURE_COORD_4 = 0x0D96;
        public const uint MAP1_VERTEX_3 = 0x0D97;
        public const uint MAP1_VERTEX_4 = 0x0D98;
        /// <summary>
        /// Two-dimensional evaluator targets for Map2d/Map2f.
        /// </summary>
        public const uint MAP2_COLOR_4 = 0x0DB0;
        public const uint MAP2_INDEX = 0x0DB1;
        public const uint MAP2_NORMAL = 0x0DB2;
        public const uint MAP2_TEXTURE_COORD_1 = 0x0DB3;
        public const uint MAP2_TEXTURE_COORD_2 = 0x0DB4;
        public const uint MAP2_TEXTURE_COORD_3 = 0x0DB5;
        public const uint MAP2_TEXTURE_COORD_4 = 0x0DB6;
        public const uint MAP2_VERTEX_3 = 0x0DB7;
        public const uint MAP2_VERTEX_4 = 0x0DB8;
        /// <summary>
        /// Grid queries for MapGrid1/MapGrid2 settings.
        /// </summary>
        public const uint MAP1_GRID_DOMAIN = 0x0DD0;
        public const uint MAP1_GRID_SEGMENTS = 0x0DD1;
        public const uint MAP2_GRID_DOMAIN = 0x0DD2;
        public const uint MAP2_GRID_SEGMENTS = 0x0DD3;
        /// <summary>
        /// 1D and 2D texture targets and capabilities; the 2D one is what BindTexture, TexImage2D
        /// and Enable mostly take.
        /// </summary>
        public const uint TEXTURE_1D = 0x0DE0;
        public const uint TEXTURE_2D = 0x0DE1;
        /// <summary>
        /// Feedback and selection buffer queries.
        /// </summary>
        public const uint FEEDBACK_BUFFER_POINTER = 0x0DF0;
        public const uint FEEDBACK_BUFFER_SIZE = 0x0DF1;
        public const uint FEEDBACK_BUFFER_TYPE = 0x0DF2;
        public const uint SELECTION_BUFFER_POINTER = 0x0DF3;
        public const uint SELECTION_BUFFER_SIZE = 0x0DF4;
        /// <summary>
        /// Per-level texture queries for GetTexLevelParameteriv.
        /// </summary>
        public const uint TEXTURE_WIDTH = 0x1000;
        public const uint TEXTURE_HEIGHT = 0x1001;
        public const uint TEXTURE_INTERNAL_FORMAT = 0x1003;
        public const uint TEXTURE_BORDER_COLOR = 0x1004;
        public const uint TEXTURE_BORDER = 0x1005;
        /// <summary>
        /// Hint modes for Hint.
        /// </summary>
        public const uint DONT_CARE = 0x1100;
        public const uint FASTEST = 0x1101;
        public const uint NICEST = 0x1102;
        /// <summary>
        /// Lights are consecutive, so light i is LIGHT0 + i for i from 0 to 7.
        /// </summary>
        public const uint LIGHT0 = 0x4000;
        public const uint LIGHT1 = 0x4001;
        public const uint LIGHT2 = 0x4002;
        public const uint LIGHT3 = 0x4003;
        public const uint LIGHT4 = 0x4004;
        public const uint LIGHT5 = 0x4005;
        public const uint LIGHT6 = 0x4006;
        public const uint LIGHT7 = 0x4007;
        /// <summary>
        /// Light parameters for Lightf/Lightfv; POSITION takes 4 floats, and a w of 0 makes the
        /// light directional.
        /// </summary>
        public const uint AMBIENT = 0x1200;
        public const uint DIFFUSE = 0x1201;
        public const uint SPECULAR = 0x1202;
        public const uint POSITION = 0x1203;
        public const uint SPOT_DIRECTION = 0x1204;
        public const uint SPOT_EXPONENT = 0x1205;
        public const uint SPOT_CUTOFF = 0x1206;
        public const uint CONSTANT_ATTENUATION = 0x1207;
        public const uint LINEAR_ATTENUATION = 0x1208;
        public const uint QUADRATIC_ATTENUATION = 0x1209;
        /// <summary>
        /// Display list modes for NewList: compile only, or compile and run at the same time.
        /// </summary>
        public const uint COMPILE = 0x1300;
        public const uint COMPILE_AND_EXECUTE = 0x1301;
        /// <summary>
        /// Logic op codes for LogicOp.
        /// </summary>
        public const uint CLEAR = 0x1500;
        public const uint AND = 0x1501;
        public const uint AND_REVERSE = 0x1502;
        public const uint COPY = 0x1503;
        public const uint AND_INVERTED = 0x1504;
        public const uint NOOP = 0x1505;
        public const uint XOR = 0x1506;
        public const uint OR = 0x1507;
        public const uint NOR = 0x1508;
        public const uint EQUIV = 0x1509;
        public const uint INVERT = 0x150A;
        public const uint OR_REVERSE = 0x150B;
        public const uint COPY_INVERTED = 0x150C;
        public const uint OR_INVERTED = 0x150D;
        public const uint NAND = 0x150E;
        public const uint SET = 0x150F;
        /// <summary>
        /// Material parameters for Materialf/Materialfv and modes for ColorMaterial.
        /// </summary>
        public const uint EMISSION = 0x1600;
        public const uint SHININESS = 0x1601;
        public const uint AMBIENT_AND_DIFFUSE = 0x1602;
        public const uint COLOR_INDEXES = 0x1603;
        /// <summary>
        /// Matrix stacks for MatrixMode.
        /// </summary>
        public const uint MODELVIEW = 0x1700;
        public const uint PROJECTION = 0x1701;
        public const uint TEXTURE = 0x1702;
        /// <summary>
        /// Buffer types for CopyPixels.
        /// </summary>
        public const uint COLOR = 0x1800;
        public const uint DEPTH = 0x1801;
        public const uint STENCIL = 0x1802;
        /// <summary>
        /// Pixel formats for DrawPixels, ReadPixels and texture uploads; RGBA means four components
        /// per pixel.
        /// </summary>
        public const uint COLOR_INDEX = 0x1900;
        public const uint STENCIL_INDEX = 0x1901;
        public const uint DEPTH_COMPONENT = 0x1902;
        public const uint RED = 0x1903;
        public const uint GREEN = 0x1904;
        public const uint BLUE = 0x1905;
        public const uint ALPHA = 0x1906;
        public const uint RGB = 0x1907;
        public const uint RGBA = 0x1908;
        public const uint LUMINANCE = 0x1909;
        public const uint LUMINANCE_ALPHA = 0x190A;
        /// <summary>
        /// Bitmap pixel type for DrawPixels.
        /// </summary>
        public const uint BITMAP = 0x1A00;
        /// <summary>
        /// Polygon rasterisation modes for PolygonMode.
        /// </summary>
        public const uint POINT = 0x1B00;
        public const uint LINE = 0x1B01;
        public const uint FILL = 0x1B02;
        /// <summary>
        /// Render modes for RenderMode.
        /// </summary>
        public const uint RENDER = 0x1C00;
        public const uint FEEDBACK = 0x1C01;
        public const uint SELECT = 0x1C02;
        /// <summary>
        /// Shading models for ShadeModel: FLAT uses one vertex's color for the whole primitive.
        /// </summary>
        public const uint FLAT = 0x1D00;
        public const uint SMOOTH = 0x1D01;
        /// <summary>
        /// Stencil operations for StencilOp.
        /// </summary>
        public const uint KEEP = 0x1E00;
        public const uint REPLACE = 0x1E01;
        public const uint INCR = 0x1E02;
        public const uint DECR = 0x1E03;
        /// <summary>
        /// Names for GetString; EXTENSIONS returns one space-separated string.
        /// </summary>
        public const uint VENDOR = 0x1F00;
        public const uint RENDERER = 0x1F01;
        public const uint VERSION = 0x1F02;
        public const uint EXTENSIONS = 0x1F03;
        /// <summary>
        /// Texture coordinate names for TexGen calls.
        /// </summary>
        public const uint S = 0x2000;
        public const uint T = 0x2001;
        public const uint R = 0x2002;
        public const uint Q = 0x2003;
        /// <summary>
        /// Texture environment modes, set with TexEnvi on TEXTURE_ENV and TEXTURE_ENV_MODE.
        /// </summary>
        public const uint MODULATE = 0x2100;
        public const uint DECAL = 0x2101;
        public const uint TEXTURE_ENV_MODE = 0x2200;
        public const uint TEXTURE_ENV_COLOR = 0x2201;
        public const uint TEXTURE_ENV = 0x2300;
        /// <summary>
        /// Texture coordinate generation modes and planes for TexGen calls.
        /// </summary>
        public const uint EYE_LINEAR = 0x2400;
        public const uint OBJECT_LINEAR = 0x2401;
        public const uint SPHERE_MAP = 0x2402;
        public const uint TEXTURE_GEN_MODE = 0x2500;
        public const uint OBJECT_PLANE = 0x2501;
        public const uint EYE_PLANE = 0x2502;
        /// <summary>
        /// Filter modes; the _MIPMAP_ forms apply only to TEXTURE_MIN_FILTER and need a complete
        /// set of mip levels, or the texture is not sampled correctly.
        /// </summary>
        public const uint NEAREST = 0x2600;
        public const uint LINEAR = 0x2601;
        public const uint NEAREST_MIPMAP_NEAREST = 0x2700;
        public const uint LINEAR_MIPMAP_NEAREST = 0x2701;
        public const uint NEAREST_MIPMAP_LINEAR = 0x2702;
        public const uint LINEAR_MIPMAP_LINEAR = 0x2703;
        /// <summary>
        /// Texture parameters for TexParameteri.
        /// </summary>
        public const uint TEXTURE_MAG_FILTER = 0x2800;
        public const uint TEXTURE_MIN_FILTER = 0x2801;
        public const uint TEXTURE_WRAP_S = 0x2802;
        public const uint TEXTURE_WRAP_T = 0x2803;
        /// <summary>
        /// Extra wrap and depth-comparison parameters and values for TexParameteri.
        /// </summary>
        public const uint CLAMP_TO_BORDER = 0x812D;
        public const uint TEXTURE_WRAP_R = 0x8072;
        public const uint TEXTURE_COMPARE_MODE = 0x884C;
        public const uint TEXTURE_COMPARE_FUNC = 0x884D;
        public const uint COMPARE_REF_TO_TEXTURE = 0x884E;
        /// <summary>
        /// Classic wrap modes for TEXTURE_WRAP_S/T.
        /// </summary>
        public const uint CLAMP = 0x2900;
        public const uint REPEAT = 0x2901;
        /// <summary>
        /// Client attribute bits for PushClientAttrib.
        /// </summary>
        public const uint CLIENT_PIXEL_STORE_BIT = 0x00000001;
        public const uint CLIENT_VERTEX_ARRAY_BIT = 0x00000002;
        public const uint CLIENT_ALL_ATTRIB_BITS = 0xFFFFFFFF;
        /// <summary>
        /// Polygon offset queries and capabilities; POLYGON_OFFSET_FILL must be enabled for
        /// PolygonOffset to shift filled polygons.
        /// </summary>
        public const uint POLYGON_OFFSET_FACTOR = 0x8038;
        public const uint POLYGON_OFFSET_UNITS = 0x2A00;
        public const uint POLYGON_OFFSET_POINT = 0x2A01;
        public const uint POLYGON_OFFSET_LINE = 0x2A02;
        public const uint POLYGON_OFFSET_FILL = 0x8037;
        /// <summary>
        /// Sized internal formats for TexImage and CopyTexImage; the digits are bits per component.
        /// </summary>
        public const uint ALPHA4 = 0x803B;
        public const uint ALPHA8 = 0x803C;
        public const uint ALPHA12 = 0x803D;
        public const uint ALPHA16 = 0x803E;
        public const uint LUMINANCE4 = 0x803F;
        public const uint LUMINANCE8 = 0x8040;
        public const uint LUMINANCE12 = 0x8041;
        public const uint LUMINANCE16 = 0x8042;
        public const uint LUMINANCE4_ALPHA4 = 0x8043;
        public const uint LUMINANCE6_ALPHA2 = 0x8044;
        public const uint LUMINANCE8_ALPHA8 = 0x8045;
        public const uint LUMINANCE12_ALPHA4 = 0x8046;
        public const uint LUMINANCE12_ALPHA12 = 0x8047;
        public const uint LUMINANCE16_ALPHA16 = 0x8048;
        public const uint INTENSITY = 0x8049;
        public const uint INTENSITY4 = 0x804A;
        public const uint INTENSITY8 = 0x804B;
        public const uint INTENSITY12 = 0x804C;
        public const uint INTENSITY16 = 0x804D;
        /// <summary>
        /// Sized RGB and RGBA internal formats; RGBA8 gives 8 bits for each of four components, 32
        /// bits per texel.
        /// </summary>
        public const uint R3_G3_B2 = 0x2A10;
        public const uint RGB4 = 0x804F;
        public const uint RGB5 = 0x8050;
        public const uint RGB8 = 0x8051;
        public const uint RGB10 = 0x8052;
        public const uint RGB12 = 0x8053;
        public const uint RGB16 = 0x8054;
        public const uint RGBA2 = 0x8055;
        public const uint RGBA4 = 0x8056;
        public const uint RGB5_A1 = 0x8057;
        public const uint RGBA8 = 0x8058;
        public const uint RGB10_A2 = 0x8059;
        public const uint RGBA12 = 0x805A;
        public const uint RGBA16 = 0x805B;
        /// <summary>
        /// Per-level queries for the actual component sizes the implementation chose.
        /// </summary>
        public const uint TEXTURE_RED_SIZE = 0x805C;
        public const uint TEXTURE_GREEN_SIZE = 0x805D;
        public const uint TEXTURE_BLUE_SIZE = 0x805E;
        public const uint TEXTURE_ALPHA_SIZE = 0x805F;
        public const uint TEXTURE_LUMINANCE_SIZE = 0x8060;
        public const uint TEXTURE_INTENSITY_SIZE = 0x8061;
        /// <summary>
        /// Proxy targets for testing whether a texture of a given size and format would fit,
        /// without allocating it.
        /// </summary>
        public const uint PROXY_TEXTURE_1D = 0x8063;
        public const uint PROXY_TEXTURE_2D = 0x8064;
        /// <summary>
        /// Texture object parameters and binding queries.
        /// </summary>
        public const uint TEXTURE_PRIORITY = 0x8066;
        public const uint TEXTURE_RESIDENT = 0x8067;
        public const uint TEXTURE_BINDING_1D = 0x8068;
        public const uint TEXTURE_BINDING_2D = 0x8069;
        /// <summary>
        /// Client-side array names for EnableClientState and DisableClientState.
        /// </summary>
        public const uint VERTEX_ARRAY = 0x8074;
        public const uint NORMAL_ARRAY = 0x8075;
        public const uint COLOR_ARRAY = 0x8076;
        public const uint INDEX_ARRAY = 0x8077;
        public const uint TEXTURE_COORD_ARRAY = 0x8078;
        public const uint EDGE_FLAG_ARRAY = 0x8079;
        /// <summary>
        /// Queries for the settings of each client array.
        /// </summary>
        public const uint VERTEX_ARRAY_SIZE = 0x807A;
        public const uint VERTEX_ARRAY_TYPE = 0x807B;
        public const uint VERTEX_ARRAY_STRIDE = 0x807C;
        public const uint NORMAL_ARRAY_TYPE = 0x807E;
        public const uint NORMAL_ARRAY_STRIDE = 0x807F;
        public const uint COLOR_ARRAY_SIZE = 0x8081;
        public const uint COLOR_ARRAY_TYPE = 0x8082;
        public const uint COLOR_ARRAY_STRIDE = 0x8083;
        public const uint INDEX_ARRAY_TYPE = 0x8085;
        public const uint INDEX_ARRAY_STRIDE = 0x8086;
        public const uint TEXTURE_COORD_ARRAY_SIZE = 0x8088;
        public const uint TEXTURE_COORD_ARRAY_TYPE = 0x8089;
        public const uint TEXTURE_COORD_ARRAY_STRIDE = 0x808A;
        public const uint EDGE_FLAG_ARRAY_STRIDE = 0x808C;
        /// <summary>
        /// Queries for the stored array pointers, read with GetPointerv.
        /// </summary>
        public const uint VERTEX_ARRAY_POINTER = 0x808E;
        public const uint NORMAL_ARRAY_POINTER = 0x808F;
        public const uint COLOR_ARRAY_POINTER = 0x8090;
        public const uint INDEX_ARRAY_POINTER = 0x8091;
        public const uint TEXTURE_COORD_ARRAY_POINTER = 0x8092;
        public const uint EDGE_FLAG_ARRAY_POINTER = 0x8093;
        /// <summary>
        /// Formats for InterleavedArrays; T2F_V3F means 2 texture floats then 3 position floats, 20
        /// bytes per vertex when stride is 0.
        /// </summary>
        public const uint V2F = 0x2A20;
        public const uint V3F = 0x2A21;
        public const uint C4UB_V2F = 0x2A22;
        public const uint C4UB_V3F = 0x2A23;
        public const uint C3F_V3F = 0x2A24;
        public const uint N3F_V3F = 0x2A25;
        public const uint C4F_N3F_V3F = 0x2A26;
        public const uint T2F_V3F = 0x2A27;
        public const uint T4F_V4F = 0x2A28;
        public const uint T2F_C4UB_V3F = 0x2A29;
        public const uint T2F_C3F_V3F = 0x2A2A;
        public const uint T2F_N3F_V3F = 0x2A2B;
        public const uint T2F_C4F_N3F_V3F = 0x2A2C;
        public const uint T4F_C4F_N3F_V4F = 0x2A2D;

        #endregion

        #region imports
        /// <summary>
        /// Returns the device context of a window, used for pixel format setup, context creation
        /// and SwapBuffers; each DC obtained here is to be returned with ReleaseDC for the same
        /// window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);
        /// <summary>
        /// Releases a DC obtained through GetDC; returns 1 when the DC was released.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        /// <summary>
        /// Nonzero when the handle identifies an existing window, usable before working with a
        /// handle that may already be destroyed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint IsWindow(IntPtr hWnd);
        /// <summary>
        /// Creates a rendering context for a DC whose pixel format is already set; it returns
        /// IntPtr.Zero on failure, and SetLastError lets Marshal.GetLastWin32Error report why.
        /// </summary>
        [DllImport("opengl32.dll", EntryPoint = "wglCreateContext", SetLastError = true)]
        public static extern IntPtr wCreateContext(IntPtr hDC);
        /// <summary>
        /// Deletes a rendering context; a context that is current on another thread cannot be
        /// deleted.
        /// </summary>
        [DllImport("opengl32.dll", EntryPoint = "wglDeleteContext")]
        public static extern uint wDeleteContext(IntPtr hGLRC);
        /// <summary>
        /// Makes a context current on the calling thread; GL calls on that thread then act on it.
        /// Passing IntPtr.Zero for hGLRC releases the current context.
        /// </summary>
        [DllImport("opengl32.dll", EntryPoint = "wglMakeCurrent")]
        public static extern uint wMakeCurrent(IntPtr hDC, IntPtr hGLRC);
        /// <summary>
        /// Looks up a GL extension or post-1.1 entry point in the current context; GetFunction and
        /// InitExtensions use it, and without a current context it finds nothing.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "wglGetProcAddress")]
        public static extern IntPtr wGetProcAddress(string str);
        /// <summary>
        /// Presents the back buffer of a double-buffered pixel format; returns nonzero on success.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern uint SwapBuffers(IntPtr hDC);
        /// <summary>
        /// Sets a pixel format, chosen by index, on a DC; a window's pixel format can be set only
        /// once.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern uint SetPixelFormat(IntPtr hDC, int iPixelFormat, ref PIXELFORMATDESCRIPTOR ppfd);
        /// <summary>
        /// Returns the index of the pixel format already set on the DC, or 0 when none is set.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int GetPixelFormat(IntPtr hDC);
        /// <summary>
        /// Fills ppfd with the description of format iPixelFormat and returns the highest format
        /// index; nBytes is the size of the struct, 40.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int DescribePixelFormat(IntPtr hDC, int iPixelFormat, uint nBytes, ref PIXELFORMATDESCRIPTOR ppfd);
        /// <summary>
        /// Returns the 1-based index of the format closest to the request in ppfd, or 0 when none
        /// fits; the request's nSize and nVersion have to be filled in.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int ChoosePixelFormat(IntPtr hDC, ref PIXELFORMATDESCRIPTOR ppfd);

        // opengl imports

        [DllImport(OPENLIB, EntryPoint = "glAccum")]
        public static extern void Accum(uint op, float value);
        /// <summary>
        /// Sets the alpha test comparison; it has an effect only after Enable(ALPHA_TEST).
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glAlphaFunc")]
        public static extern void AlphaFunc(uint func, float aRef);
        /// <summary>
        /// Checks residency for n texture names; textures and residences point at n uints and n
        /// bytes.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glAreTexturesResident")]
        public static extern byte AreTexturesResident(int n, IntPtr textures, IntPtr residences);
        /// <summary>
        /// Draws vertex i from each enabled client array; only valid between Begin and End.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glArrayElement")]
        public static extern void ArrayElement(int i);
        /// <summary>
        /// Starts a primitive of the given mode; only vertex-attribute calls are valid until End,
        /// and GetError is one of the calls not allowed in between.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glBegin")]
        public static extern void Begin(uint mode);
        /// <summary>
        /// Binds a texture object; name 0 selects the default texture of that target.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glBindTexture")]
        public static extern void BindTexture(uint target, uint texture);
        /// <summary>
        /// Draws a 1-bit-per-pixel bitmap at the raster position, then moves the raster position by
        /// xmove, ymove; rows follow UNPACK_ALIGNMENT padding.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glBitmap")]
        public static extern void Bitmap(int width, int height, float xorig, float yorig, float xmove, float ymove, IntPtr bitmap);
        /// <summary>
        /// Sets blend factors; e.g. BlendFunc(SRC_ALPHA, ONE_MINUS_SRC_ALPHA) with BLEND enabled.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glBlendFunc")]
        public static extern void BlendFunc(uint sfactor, uint dfactor);
        /// <summary>
        /// Runs one display list.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glCallList")]
        public static extern void CallList(uint list);
        /// <summary>
        /// Runs n display lists whose names, read from lists in the given data type, are each added
        /// to the ListBase value.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glCallLists")]
        public static extern void CallLists(int n, uint type, IntPtr lists);
        /// <summary>
        /// Clears the buffers selected in mask, e.g. COLOR_BUFFER_BIT | DEPTH_BUFFER_BIT = 0x4100,
        /// using the values set by ClearColor, ClearDepth and the like.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glClear")]
        public static extern void Clear(uint mask);
        [DllImport(OPENLIB, EntryPoint = "glClearAccum")]
        public static extern void ClearAccum(float red, float green, float blue, float alpha);
        [DllImport(OPENLIB, EntryPoint = "glClearColor")]
        public static extern void ClearColor(float red, float green, float blue, float alpha);
        /// <summary>
        /// Value written by Clear into the depth buffer; it is clamped to [0, 1].
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glClearDepth")]
        public static extern void ClearDepth(double depth);
        [DllImport(OPENLIB, EntryPoint = "glClearIndex")]
        public static extern void ClearIndex(float c);
        /// <summary>
        /// Value written by Clear into the stencil buffer.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glClearStencil")]
        public static extern void ClearStencil(int s);
        /// <summary>
        /// Sets a user clip plane from 4 doubles at equation, the plane coefficients a, b, c, d;
        /// the ClipPlane(plane, Plane3) overload builds that array.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glClipPlane")]
        public static extern void ClipPlane(uint plane, IntPtr equation);
        /// <summary>
        /// Color3b and the other integer color forms map their range onto [-1, 1] or [0, 1]; e.g.
        /// Color3ub(255, 128, 0) becomes about (1.0, 0.502, 0.0).
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glColor3b")]
        public static extern void Color3b(sbyte red, sbyte green, sbyte blue);
        [DllImport(OPENLIB, EntryPoint = "glColor3bv")]
        public static extern void Color3bv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor3d")]
        public static extern void Color3d(double red, double green, double blue);
        [DllImport(OPENLIB, EntryPoint = "glColor3dv")]
        public static extern void Color3dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor3f")]
        public static extern void Color3f(float red, float green, float blue);
        [DllImport(OPENLIB, EntryPoint = "glColor3fv")]
        public static extern void Color3fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor3i")]
        public static extern void Color3i(int red, int green, int blue);
        [DllImport(OPENLIB, EntryPoint = "glColor3iv")]
        public static extern void Color3iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor3s")]
        public static extern void Color3s(short red, short green, short blue);
        [DllImport(OPENLIB, EntryPoint = "glColor3sv")]
        public static extern void Color3sv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor3ub")]
        public static extern void Color3ub(byte red, byte green, byte blue);
        [DllImport(OPENLIB, EntryPoint = "glColor3ubv")]
        public static extern void Color3ubv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor3ui")]
        public static extern void Color3ui(uint red, uint green, uint blue);
        [DllImport(OPENLIB, EntryPoint = "glColor3uiv")]
        public static extern void Color3uiv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor3us")]
        public static extern void Color3us(ushort red, ushort green, ushort blue);
        [DllImport(OPENLIB, EntryPoint = "glColor3usv")]
        public static extern void Color3usv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor4b")]
        public static extern void Color4b(sbyte red, sbyte green, sbyte blue, sbyte alpha);
        [DllImport(OPENLIB, EntryPoint = "glColor4bv")]
        public static extern void Color4bv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor4d")]
        public static extern void Color4d(double red, double green, double blue, double alpha);
        [DllImport(OPENLIB, EntryPoint = "glColor4dv")]
        public static extern void Color4dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor4f")]
        public static extern void Color4f(float red, float green, float blue, float alpha);
        [DllImport(OPENLIB, EntryPoint = "glColor4fv")]
        public static extern void Color4fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor4i")]
        public static extern void Color4i(int red, int green, int blue, int alpha);
        [DllImport(OPENLIB, EntryPoint = "glColor4iv")]
        public static extern void Color4iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor4s")]
        public static extern void Color4s(short red, short green, short blue, short alpha);
        [DllImport(OPENLIB, EntryPoint = "glColor4sv")]
        public static extern void Color4sv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor4ub")]
        public static extern void Color4ub(byte red, byte green, byte blue, byte alpha);
        [DllImport(OPENLIB, EntryPoint = "glColor4ubv")]
        public static extern void Color4ubv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor4ui")]
        public static extern void Color4ui(uint red, uint green, uint blue, uint alpha);
        [DllImport(OPENLIB, EntryPoint = "glColor4uiv")]
        public static extern void Color4uiv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glColor4us")]
        public static extern void Color4us(ushort red, ushort green, ushort blue, ushort alpha);
        [DllImport(OPENLIB, EntryPoint = "glColor4usv")]
        public static extern void Color4usv(IntPtr v);
        /// <summary>
        /// Enables or disables writing of each color component; pass (byte)TRUE or (byte)FALSE.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glColorMask")]
        public static extern void ColorMask(byte red, byte green, byte blue, byte alpha);
        /// <summary>
        /// Makes the current color track the given material parameter while COLOR_MATERIAL is
        /// enabled.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glColorMaterial")]
        public static extern void ColorMaterial(uint face, uint mode);
        /// <summary>
        /// Sets the color array; pointer is client memory, or a byte offset when an ARRAY_BUFFER is
        /// bound.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glColorPointer")]
        public static extern void ColorPointer(int size, uint type, int stride, IntPtr pointer);
        /// <summary>
        /// Copies a rectangle of the framebuffer to the raster position.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glCopyPixels")]
        public static extern void CopyPixels(int x, int y, int width, int height, uint type);
        /// <summary>
        /// Copies framebuffer pixels from the read buffer into a new texture image.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glCopyTexImage1D")]
        public static extern void CopyTexImage1D(uint target, int level, uint internalformat, int x, int y, int width, int border);
        [DllImport(OPENLIB, EntryPoint = "glCopyTexImage2D")]
        public static extern void CopyTexImage2D(uint target, int level, uint internalformat, int x, int y, int width, int height, int border);
        /// <summary>
        /// Copies framebuffer pixels into part of an existing texture image, without reallocating
        /// it.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glCopyTexSubImage1D")]
        public static extern void CopyTexSubImage1D(uint target, int level, int xoffset, int x, int y, int width);
        [DllImport(OPENLIB, EntryPoint = "glCopyTexSubImage2D")]
        public static extern void CopyTexSubImage2D(uint target, int level, int xoffset, int yoffset, int x, int y, int width, int height);
        /// <summary>
        /// Selects which faces are culled once CULL_FACE is enabled.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glCullFace")]
        public static extern void CullFace(uint mode);
        /// <summary>
        /// Deletes range consecutive display lists starting at list.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glDeleteLists")]
        public static extern void DeleteLists(uint list, int range);
        /// <summary>
        /// Deletes n textures whose names are read from the uint array at textures.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glDeleteTextures")]
        public static extern void DeleteTextures(int n, IntPtr textures);
        /// <summary>
        /// Sets the depth comparison used when DEPTH_TEST is enabled.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glDepthFunc")]
        public static extern void DepthFunc(uint func);
        /// <summary>
        /// Enables or disables depth writes; takes (byte)TRUE or (byte)FALSE.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glDepthMask")]
        public static extern void DepthMask(byte flag);
        /// <summary>
        /// Maps normalized depth to window depth; both values are clamped to [0, 1].
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glDepthRange")]
        public static extern void DepthRange(double zNear, double zFar);
        /// <summary>
        /// Disables a server-side capability; client arrays use DisableClientState instead.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glDisable")]
        public static extern void Disable(uint cap);
        [DllImport(OPENLIB, EntryPoint = "glDisableClientState")]
        public static extern void DisableClientState(uint array);
        /// <summary>
        /// Draws count vertices from the enabled arrays starting at index first.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glDrawArrays")]
        public static extern void DrawArrays(uint mode, int first, int count);
        /// <summary>
        /// Selects the color buffer for drawing, e.g. BACK for double-buffered rendering.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glDrawBuffer")]
        public static extern void DrawBuffer(uint mode);
        /// <summary>
        /// Draws count indices read in type, from client memory or from an offset into the bound
        /// ELEMENT_ARRAY_BUFFER.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glDrawElements")]
        public static extern void DrawElements(uint mode, int count, uint type, IntPtr indices);
        /// <summary>
        /// Writes a pixel rectangle at the raster position, reading pixels with the unpack
        /// settings.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glDrawPixels")]
        public static extern void DrawPixels(int width, int height, uint format, uint type, IntPtr pixels);
        /// <summary>
        /// Edge flag forms; the flag is a byte, so use (byte)TRUE or (byte)FALSE.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glEdgeFlag")]
        public static extern void EdgeFlag(byte flag);
        [DllImport(OPENLIB, EntryPoint = "glEdgeFlagPointer")]
        public static extern void EdgeFlagPointer(int stride, IntPtr pointer);
        [DllImport(OPENLIB, EntryPoint = "glEdgeFlagv")]
        public static extern void EdgeFlagv(IntPtr flag);
        /// <summary>
        /// Enables a server-side capability such as DEPTH_TEST, BLEND or TEXTURE_2D.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glEnable")]
        public static extern void Enable(uint cap);
        /// <summary>
        /// Enables a client array such as VERTEX_ARRAY, so draw calls read from the pointer set for
        /// it.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glEnableClientState")]
        public static extern void EnableClientState(uint array);
        /// <summary>
        /// Ends the primitive started by Begin.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glEnd")]
        public static extern void End();
        /// <summary>
        /// Ends the display list started by NewList.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glEndList")]
        public static extern void EndList();
        /// <summary>
        /// Evaluator calls act on maps that were set with Map1/Map2 and enabled with Enable.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glEvalCoord1d")]
        public static extern void EvalCoord1d(double u);
        [DllImport(OPENLIB, EntryPoint = "glEvalCoord1dv")]
        public static extern void EvalCoord1dv(IntPtr u);
        [DllImport(OPENLIB, EntryPoint = "glEvalCoord1f")]
        public static extern void EvalCoord1f(float u);
        [DllImport(OPENLIB, EntryPoint = "glEvalCoord1fv")]
        public static extern void EvalCoord1fv(IntPtr u);
        [DllImport(OPENLIB, EntryPoint = "glEvalCoord2d")]
        public static extern void EvalCoord2d(double u, double v);
        [DllImport(OPENLIB, EntryPoint = "glEvalCoord2dv")]
        public static extern void EvalCoord2dv(IntPtr u);
        [DllImport(OPENLIB, EntryPoint = "glEvalCoord2f")]
        public static extern void EvalCoord2f(float u, float v);
        [DllImport(OPENLIB, EntryPoint = "glEvalCoord2fv")]
        public static extern void EvalCoord2fv(IntPtr u);
        /// <summary>
        /// Evaluates the grid set by MapGrid over the index range and draws it in the given mode.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glEvalMesh1")]
        public static extern void EvalMesh1(uint mode, int i1, int i2);
        [DllImport(OPENLIB, EntryPoint = "glEvalMesh2")]
        public static extern void EvalMesh2(uint mode, int i1, int i2, int j1, int j2);
        [DllImport(OPENLIB, EntryPoint = "glEvalPoint1")]
        public static extern void EvalPoint1(int i);
        [DllImport(OPENLIB, EntryPoint = "glEvalPoint2")]
        public static extern void EvalPoint2(int i, int j);
        /// <summary>
        /// Sets the buffer for feedback output; it has to be set before RenderMode(FEEDBACK).
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glFeedbackBuffer")]
        public static extern void FeedbackBuffer(int size, uint type, IntPtr buffer);
        /// <summary>
        /// Blocks until every earlier GL command has finished.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glFinish")]
        public static extern void Finish();
        /// <summary>
        /// Submits queued commands without waiting for them to finish.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glFlush")]
        public static extern void Flush();
        /// <summary>
        /// Fog parameters; use Fogi for enum values such as FOG_MODE, and Fogf for numbers such as
        /// FOG_DENSITY.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glFogf")]
        public static extern void Fogf(uint pname, float param);
        [DllImport(OPENLIB, EntryPoint = "glFogfv")]
        public static extern void Fogfv(uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glFogi")]
        public static extern void Fogi(uint pname, int param);
        [DllImport(OPENLIB, EntryPoint = "glFogiv")]
        public static extern void Fogiv(uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glFrontFace")]
        public static extern void FrontFace(uint mode);
        /// <summary>
        /// Multiplies the current matrix by a perspective frustum; zNear and zFar must be positive.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glFrustum")]
        public static extern void Frustum(double left, double right, double bottom, double top, double zNear, double zFar);
        /// <summary>
        /// Reserves range consecutive unused display list names and returns the first, or 0 on
        /// failure.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glGenLists")]
        public static extern uint GenLists(int range);
        /// <summary>
        /// Writes n new texture names into the uint array at textures.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glGenTextures")]
        public static extern void GenTextures(int n, IntPtr textures);
         /// <summary>
         /// Get calls write as many values as pname has, so the buffer must have room for them,
         /// e.g. 4 ints for VIEWPORT or 16 doubles for MODELVIEW_MATRIX.
         /// </summary>
         [DllImport(OPENLIB, EntryPoint = "glGetBooleanv")]
        public static extern void GetBooleanv(uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetClipPlane")]
        public static extern void GetClipPlane(uint plane,IntPtr equation);
        [DllImport(OPENLIB, EntryPoint = "glGetDoublev")]
        public static extern void GetDoublev(uint pname, IntPtr someParams);
        /// <summary>
        /// Returns and clears one recorded error flag; NO_ERROR means none is pending.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glGetError")]
        public static extern uint GetError();
        [DllImport(OPENLIB, EntryPoint = "glGetFloatv")]
        public static extern void GetFloatv(uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetIntegerv")]
        public static extern void GetIntegerv(uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetLightfv")]
        public static extern void GetLightfv(uint light, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetLightiv")]
        public static extern void GetLightiv(uint light, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetMapdv")]
        public static extern void GetMapdv(uint target, uint query, IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glGetMapfv")]
        public static extern void GetMapfv(uint target, uint query, IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glGetMapiv")]
        public static extern void GetMapiv(uint target, uint query, IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glGetMaterialfv")]
        public static extern void GetMaterialfv(uint face, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetMaterialiv")]
        public static extern void GetMaterialiv(uint face, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetPixelMapfv")]
        public static extern void GetPixelMapfv(uint map, IntPtr values);
        [DllImport(OPENLIB, EntryPoint = "glGetPixelMapuiv")]
        public static extern void GetPixelMapuiv(uint map, IntPtr values);
        [DllImport(OPENLIB, EntryPoint = "glGetPixelMapusv")]
        public static extern void GetPixelMapusv(uint map, IntPtr values);
        /// <summary>
        /// Returns an array pointer through the ref argument.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glGetPointerv")]
        public static extern void GetPointerv(uint pname, ref IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetPolygonStipple")]
        public static extern void GetPolygonStipple(IntPtr mask);
        /// <summary>
        /// Private because the returned pointer refers to memory owned by GL; GetString converts it
        /// to a managed string.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glGetString")]
        private static extern IntPtr _GetString(uint name);
        [DllImport(OPENLIB, EntryPoint = "glGetTexEnvfv")]
        public static extern void GetTexEnvfv(uint target, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetTexEnviv")]
        public static extern void GetTexEnviv(uint target, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetTexGendv")]
        public static extern void GetTexGendv(uint coord, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetTexGenfv")]
        public static extern void GetTexGenfv(uint coord, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetTexGeniv")]
        public static extern void GetTexGeniv(uint coord, uint pname, IntPtr someParams);
        /// <summary>
        /// Reads a texture level into pixels using the pack settings; the buffer must hold the
        /// whole level.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glGetTexImage")]
        public static extern void GetTexImage(uint target, int level, uint format, uint type, IntPtr pixels);
        [DllImport(OPENLIB, EntryPoint = "glGetTexLevelParameterfv")]
        public static extern void GetTexLevelParameterfv(uint target, int level, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetTexLevelParameteriv")]
        public static extern void GetTexLevelParameteriv(uint target, int level, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetTexParameterfv")]
        public static extern void GetTexParameterfv(uint target, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glGetTexParameteriv")]
        public static extern void GetTexParameteriv(uint target, uint pname, IntPtr someParams);
        /// <summary>
        /// Sets an implementation hint; target is a *_HINT constant, mode FASTEST, NICEST or
        /// DONT_CARE.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glHint")]
        public static extern void Hint(uint target, uint mode);
        [DllImport(OPENLIB, EntryPoint = "glIndexMask")]
        public static extern void IndexMask(uint mask);
        [DllImport(OPENLIB, EntryPoint = "glIndexPointer")]
        public static extern void IndexPointer(uint type, int stride, IntPtr pointer);
        /// <summary>
        /// Color index forms, used only with a color-index pixel format.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glIndexd")]
        public static extern void Indexd(double c);
        [DllImport(OPENLIB, EntryPoint = "glIndexdv")]
        public static extern void Indexdv(IntPtr c);
        [DllImport(OPENLIB, EntryPoint = "glIndexf")]
        public static extern void Indexf(float c);
        [DllImport(OPENLIB, EntryPoint = "glIndexfv")]
        public static extern void Indexfv(IntPtr c);
        [DllImport(OPENLIB, EntryPoint = "glIndexi")]
        public static extern void Indexi(int c);
        [DllImport(OPENLIB, EntryPoint = "glIndexiv")]
        public static extern void Indexiv(IntPtr c);
        [DllImport(OPENLIB, EntryPoint = "glIndexs")]
        public static extern void Indexs(short c);
        [DllImport(OPENLIB, EntryPoint = "glIndexsv")]
        public static extern void Indexsv(IntPtr c);
        [DllImport(OPENLIB, EntryPoint = "glIndexub")]
        public static extern void Indexub(byte c);
        [DllImport(OPENLIB, EntryPoint = "glIndexubv")]
        public static extern void Indexubv(IntPtr c);
        /// <summary>
        /// Selection name stack calls, valid while RenderMode is SELECT.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glInitNames")]
        public static extern void InitNames();
        /// <summary>
        /// Sets up and enables several arrays in one call from a single interleaved buffer
        /// described by format.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glInterleavedArrays")]
        public static extern void InterleavedArrays(uint format, int stride, IntPtr pointer);
        /// <summary>
        /// Returns 1 or 0 in a byte.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glIsEnabled")]
        public static extern byte IsEnabled(uint cap);
        [DllImport(OPENLIB, EntryPoint = "glIsList")]
        public static extern byte IsList(uint list);
        [DllImport(OPENLIB, EntryPoint = "glIsTexture")]
        public static extern byte IsTexture(uint texture);
        /// <summary>
        /// Light model settings; LightModel(pname, float[]) wraps the vector form.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glLightModelf")]
        public static extern void LightModelf(uint pname, float param);
        [DllImport(OPENLIB, EntryPoint = "glLightModelfv")]
        public static extern void LightModelfv(uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glLightModeli")]
        public static extern void LightModeli(uint pname, int param);
        [DllImport(OPENLIB, EntryPoint = "glLightModeliv")]
        public static extern void LightModeliv(uint pname, IntPtr someParams);
        /// <summary>
        /// Per-light settings; the Lightf overloads taking a float array or Color4 wrap Lightfv.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glLightf")]
        public static extern void Lightf(uint light, uint pname, float param);
        [DllImport(OPENLIB, EntryPoint = "glLightfv")]
        public static extern void Lightfv(uint light, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glLighti")]
        public static extern void Lighti(uint light, uint pname, int param);
        [DllImport(OPENLIB, EntryPoint = "glLightiv")]
        public static extern void Lightiv(uint light, uint pname, IntPtr someParams);
        /// <summary>
        /// Sets the line stipple; each bit of pattern covers factor pixels, starting from the low
        /// bit, when LINE_STIPPLE is enabled.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glLineStipple")]
        public static extern void LineStipple(int factor, ushort pattern);
        /// <summary>
        /// Line width in pixels; the supported range is given by LINE_WIDTH_RANGE.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glLineWidth")]
        public static extern void LineWidth(float width);
        /// <summary>
        /// Offset added to the names given to CallLists.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glListBase")]
        public static extern void ListBase(uint aBase);
        /// <summary>
        /// Replaces the current matrix of the active MatrixMode stack with the identity.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glLoadIdentity")]
        public static extern void LoadIdentity();
        /// <summary>
        /// Replaces the current matrix with 16 doubles read in column-major order.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glLoadMatrixd")]
        public static extern void LoadMatrixd(IntPtr m);
        /// <summary>
        /// Array overload of the same entry point; [In] marshals the 16 doubles to GL without
        /// copying anything back.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glLoadMatrixd")]
        public static extern void LoadMatrixd([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]double[] m);
        /// <summary>
        /// Single-precision form of LoadMatrixd.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glLoadMatrixf")]
        public static extern void LoadMatrixf(IntPtr m);
        /// <summary>
        /// Replaces the name on top of the selection name stack.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glLoadName")]
        public static extern void LoadName(uint name);
        /// <summary>
        /// Sets the logic op used when COLOR_LOGIC_OP is enabled.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glLogicOp")]
        public static extern void LogicOp(uint opcode);
        /// <summary>
        /// Defines a 1D evaluator from order control points spaced stride values apart.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glMap1d")]
        public static extern void Map1d(uint target, double u1, double u2, int stride, int order, IntPtr points);
        [DllImport(OPENLIB, EntryPoint = "glMap1f")]
        public static extern void Map1f(uint target, float u1, float u2, int stride, int order, IntPtr points);
        [DllImport(OPENLIB, EntryPoint = "glMap2d")]
        public static extern void Map2d(uint target, double u1, double u2, int ustride, int uorder, double v1, double v2, int vstride, int vorder, IntPtr points);
        [DllImport(OPENLIB, EntryPoint = "glMap2f")]
        public static extern void Map2f(uint target, float u1, float u2, int ustride, int uorder, float v1, float v2, int vstride, int vorder, IntPtr points);
        /// <summary>
        /// Defines the evaluation grid used by EvalMesh and EvalPoint.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glMapGrid1d")]
        public static extern void MapGrid1d(int un, double u1, double u2);
        [DllImport(OPENLIB, EntryPoint = "glMapGrid1f")]
        public static extern void MapGrid1f(int un, float u1, float u2);
        [DllImport(OPENLIB, EntryPoint = "glMapGrid2d")]
        public static extern void MapGrid2d(int un, double u1, double u2, int vn, double v1, double v2);
        [DllImport(OPENLIB, EntryPoint = "glMapGrid2f")]
        public static extern void MapGrid2f(int un, float u1, float u2, int vn, float v1, float v2);
        /// <summary>
        /// Material parameters per face; Materialf(face, pname, Color4) wraps Materialfv.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glMaterialf")]
        public static extern void Materialf(uint face, uint pname, float param);
        [DllImport(OPENLIB, EntryPoint = "glMaterialfv")]
        public static extern void Materialfv(uint face, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glMateriali")]
        public static extern void Materiali(uint face, uint pname, int param);
        [DllImport(OPENLIB, EntryPoint = "glMaterialiv")]
        public static extern void Materialiv(uint face, uint pname, IntPtr someParams);
        /// <summary>
        /// Selects which matrix stack matrix calls act on: MODELVIEW, PROJECTION or TEXTURE.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glMatrixMode")]
        public static extern void MatrixMode(uint mode);
        /// <summary>
        /// Multiplies the current matrix by 16 column-major doubles; MultMatrix(Mat4) feeds the
        /// array overload below.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glMultMatrixd")]
        public static extern void MultMatrixd(IntPtr m);
        [DllImport(OPENLIB, EntryPoint = "glMultMatrixd")]
        public static extern void MultMatrixd([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]double[] m);
        [DllImport(OPENLIB, EntryPoint = "glMultMatrixf")]
        public static extern void MultMatrixf(IntPtr m);
        /// <summary>
        /// Starts compiling display list list; calls until EndList go into it.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glNewList")]
        public static extern void NewList(uint list, uint mode);
        /// <summary>
        /// Normal forms; integer types map onto [-1, 1].
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glNormal3b")]
        public static extern void Normal3b(sbyte nx, sbyte ny, sbyte nz);
        [DllImport(OPENLIB, EntryPoint = "glNormal3bv")]
        public static extern void Normal3bv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glNormal3d")]
        public static extern void Normal3d(double nx, double ny, double nz);
        [DllImport(OPENLIB, EntryPoint = "glNormal3dv")]
        public static extern void Normal3dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glNormal3f")]
        public static extern void Normal3f(float nx, float ny, float nz);
        [DllImport(OPENLIB, EntryPoint = "glNormal3fv")]
        public static extern void Normal3fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glNormal3i")]
        public static extern void Normal3i(int nx, int ny, int nz);
        [DllImport(OPENLIB, EntryPoint = "glNormal3iv")]
        public static extern void Normal3iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glNormal3s")]
        public static extern void Normal3s(short nx, short ny, short nz);
        [DllImport(OPENLIB, EntryPoint = "glNormal3sv")]
        public static extern void Normal3sv(IntPtr v);
        /// <summary>
        /// Sets the normal array; three components per element.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glNormalPointer")]
        public static extern void NormalPointer(uint type, int stride, IntPtr pointer);
        /// <summary>
        /// Multiplies the current matrix by an orthographic projection.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glOrtho")]
        public static extern void Ortho(double left, double right, double bottom, double top, double zNear, double zFar);
        [DllImport(OPENLIB, EntryPoint = "glPassThrough")]
        public static extern void PassThrough(float token);
        /// <summary>
        /// Sets pixel lookup tables; mapsize values are read from values.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPixelMapfv")]
        public static extern void PixelMapfv(uint map, int mapsize, IntPtr values);
        [DllImport(OPENLIB, EntryPoint = "glPixelMapuiv")]
        public static extern void PixelMapuiv(uint map, int mapsize, IntPtr values);
        [DllImport(OPENLIB, EntryPoint = "glPixelMapusv")]
        public static extern void PixelMapusv(uint map, int mapsize, IntPtr values);
        [DllImport(OPENLIB, EntryPoint = "glPixelStoref")]
        public static extern void PixelStoref(uint pname, float param);
        /// <summary>
        /// Sets pack and unpack layout; e.g. PixelStorei(UNPACK_ALIGNMENT, 1) stops row padding for
        /// tightly packed RGB data.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPixelStorei")]
        public static extern void PixelStorei(uint pname, int param);
        /// <summary>
        /// Pixel transfer settings applied during pixel moves.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPixelTransferf")]
        public static extern void PixelTransferf(uint pname, float param);
        [DllImport(OPENLIB, EntryPoint = "glPixelTransferi")]
        public static extern void PixelTransferi(uint pname, int param);
        /// <summary>
        /// Zoom factors for DrawPixels and CopyPixels.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPixelZoom")]
        public static extern void PixelZoom(float xfactor, float yfactor);
        /// <summary>
        /// Point size in pixels.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPointSize")]
        public static extern void PointSize(float size);
        /// <summary>
        /// Fill mode per face, e.g. LINE for wireframe.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPolygonMode")]
        public static extern void PolygonMode(uint face, uint mode);
        /// <summary>
        /// Depth offset for polygons, effective with the matching POLYGON_OFFSET_* capability
        /// enabled.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPolygonOffset")]
        public static extern void PolygonOffset(float factor, float units);
        /// <summary>
        /// Reads a 32x32 bit stipple pattern from mask.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPolygonStipple")]
        public static extern void PolygonStipple(IntPtr mask);
        /// <summary>
        /// Pops and restores the state groups pushed by the matching PushAttrib.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPopAttrib")]
        public static extern void PopAttrib();
        /// <summary>
        /// Pops client state pushed by PushClientAttrib.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPopClientAttrib")]
        public static extern void PopClientAttrib();
        /// <summary>
        /// Pops the current matrix stack; an underflow raises STACK_UNDERFLOW.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPopMatrix")]
        public static extern void PopMatrix();
        /// <summary>
        /// Pops the selection name stack.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPopName")]
        public static extern void PopName();
        /// <summary>
        /// Sets priorities in [0, 1] for n textures.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPrioritizeTextures")]
        public static extern void PrioritizeTextures(int n, IntPtr textures, IntPtr priorities);
        /// <summary>
        /// Saves the state groups in mask, a combination of the *_BIT constants; each push needs a
        /// matching PopAttrib.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPushAttrib")]
        public static extern void PushAttrib(uint mask);
        /// <summary>
        /// Saves client state such as array settings, using the CLIENT_* bits.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPushClientAttrib")]
        public static extern void PushClientAttrib(uint mask);
        /// <summary>
        /// Duplicates the top of the current matrix stack; pair it with PopMatrix.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPushMatrix")]
        public static extern void PushMatrix();
        /// <summary>
        /// Pushes a name onto the selection name stack.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glPushName")]
        public static extern void PushName(uint name);
        /// <summary>
        /// Raster position forms; the position is transformed like a vertex and may become invalid
        /// when clipped.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glRasterPos2d")]
        public static extern void RasterPos2d(double x, double y);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos2dv")]
        public static extern void RasterPos2dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos2f")]
        public static extern void RasterPos2f(float x, float y);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos2fv")]
        public static extern void RasterPos2fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos2i")]
        public static extern void RasterPos2i(int x, int y);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos2iv")]
        public static extern void RasterPos2iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos2s")]
        public static extern void RasterPos2s(short x, short y);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos2sv")]
        public static extern void RasterPos2sv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos3d")]
        public static extern void RasterPos3d(double x, double y, double z);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos3dv")]
        public static extern void RasterPos3dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos3f")]
        public static extern void RasterPos3f(float x, float y, float z);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos3fv")]
        public static extern void RasterPos3fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos3i")]
        public static extern void RasterPos3i(int x, int y, int z);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos3iv")]
        public static extern void RasterPos3iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos3s")]
        public static extern void RasterPos3s(short x, short y, short z);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos3sv")]
        public static extern void RasterPos3sv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos4d")]
        public static extern void RasterPos4d(double x, double y, double z, double w);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos4dv")]
        public static extern void RasterPos4dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos4f")]
        public static extern void RasterPos4f(float x, float y, float z, float w);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos4fv")]
        public static extern void RasterPos4fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos4i")]
        public static extern void RasterPos4i(int x, int y, int z, int w);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos4iv")]
        public static extern void RasterPos4iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos4s")]
        public static extern void RasterPos4s(short x, short y, short z, short w);
        [DllImport(OPENLIB, EntryPoint = "glRasterPos4sv")]
        public static extern void RasterPos4sv(IntPtr v);
        /// <summary>
        /// Selects the color buffer that ReadPixels and the copy calls read.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glReadBuffer")]
        public static extern void ReadBuffer(uint mode);
        /// <summary>
        /// Reads pixels from the bottom-left origin into pixels with the pack settings; 640x480 in
        /// RGBA and UNSIGNED_BYTE needs 1,228,800 bytes.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glReadPixels")]
        public static extern void ReadPixels(int x, int y, int width, int height, uint format, uint type, IntPtr pixels);
        /// <summary>
        /// Rectangle forms; each draws one axis-aligned filled rectangle at z = 0.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glRectd")]
        public static extern void Rectd(double x1, double y1, double x2, double y2);
        [DllImport(OPENLIB, EntryPoint = "glRectdv")]
        public static extern void Rectdv(IntPtr v1, IntPtr v2);
        [DllImport(OPENLIB, EntryPoint = "glRectf")]
        public static extern void Rectf(float x1, float y1, float x2, float y2);
        [DllImport(OPENLIB, EntryPoint = "glRectfv")]
        public static extern void Rectfv(IntPtr v1, IntPtr v2);
        [DllImport(OPENLIB, EntryPoint = "glRecti")]
        public static extern void Recti(int x1, int y1, int x2, int y2);
        [DllImport(OPENLIB, EntryPoint = "glRectiv")]
        public static extern void Rectiv(IntPtr v1, IntPtr v2);
        [DllImport(OPENLIB, EntryPoint = "glRects")]
        public static extern void Rects(short x1, short y1, short x2, short y2);
        [DllImport(OPENLIB, EntryPoint = "glRectsv")]
        public static extern void Rectsv(IntPtr v1, IntPtr v2);
        /// <summary>
        /// Switches render mode and returns a count for the mode being left, such as the number of
        /// hit records when leaving SELECT.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glRenderMode")]
        public static extern int RenderMode(uint mode);
        /// <summary>
        /// Rotation by angle in degrees about the axis x, y, z.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glRotated")]
        public static extern void Rotated(double angle, double x, double y, double z);
        [DllImport(OPENLIB, EntryPoint = "glRotatef")]
        public static extern void Rotatef(float angle, float x, float y, float z);
        /// <summary>
        /// Scales the current matrix.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glScaled")]
        public static extern void Scaled(double x, double y, double z);
        [DllImport(OPENLIB, EntryPoint = "glScalef")]
        public static extern void Scalef(float x, float y, float z);
        /// <summary>
        /// Sets the scissor box in window pixels; it has an effect only with SCISSOR_TEST enabled.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glScissor")]
        public static extern void Scissor(int x, int y, int width, int height);
        /// <summary>
        /// Sets the buffer for selection hit records; it has to be set before RenderMode(SELECT).
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glSelectBuffer")]
        public static extern void SelectBuffer(int size, IntPtr buffer);
        /// <summary>
        /// Selects FLAT or SMOOTH shading.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glShadeModel")]
        public static extern void ShadeModel(uint mode);
        /// <summary>
        /// Stencil test: compares (aRef &amp; mask) with (stored &amp; mask) using func.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glStencilFunc")]
        public static extern void StencilFunc(uint func, int aRef, uint mask);
        /// <summary>
        /// Bit mask for stencil writes.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glStencilMask")]
        public static extern void StencilMask(uint mask);
        /// <summary>
        /// Actions when the stencil test fails, when depth fails, and when both pass.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glStencilOp")]
        public static extern void StencilOp(uint fail, uint zfail, uint zpass);
        /// <summary>
        /// Texture coordinate forms for the current unit.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glTexCoord1d")]
        public static extern void TexCoord1d(double s);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord1dv")]
        public static extern void TexCoord1dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord1f")]
        public static extern void TexCoord1f(float s);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord1fv")]
        public static extern void TexCoord1fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord1i")]
        public static extern void TexCoord1i(int s);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord1iv")]
        public static extern void TexCoord1iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord1s")]
        public static extern void TexCoord1s(short s);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord1sv")]
        public static extern void TexCoord1sv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord2d")]
        public static extern void TexCoord2d(double s, double t);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord2dv")]
        public static extern void TexCoord2dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord2f")]
        public static extern void TexCoord2f(float s, float t);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord2fv")]
        public static extern void TexCoord2fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord2i")]
        public static extern void TexCoord2i(int s, int t);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord2iv")]
        public static extern void TexCoord2iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord2s")]
        public static extern void TexCoord2s(short s, short t);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord2sv")]
        public static extern void TexCoord2sv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord3d")]
        public static extern void TexCoord3d(double s, double t, double r);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord3dv")]
        public static extern void TexCoord3dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord3f")]
        public static extern void TexCoord3f(float s, float t, float r);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord3fv")]
        public static extern void TexCoord3fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord3i")]
        public static extern void TexCoord3i(int s, int t, int r);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord3iv")]
        public static extern void TexCoord3iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord3s")]
        public static extern void TexCoord3s(short s, short t, short r);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord3sv")]
        public static extern void TexCoord3sv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord4d")]
        public static extern void TexCoord4d(double s, double t, double r, double q);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord4dv")]
        public static extern void TexCoord4dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord4f")]
        public static extern void TexCoord4f(float s, float t, float r, float q);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord4fv")]
        public static extern void TexCoord4fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord4i")]
        public static extern void TexCoord4i(int s, int t, int r, int q);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord4iv")]
        public static extern void TexCoord4iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord4s")]
        public static extern void TexCoord4s(short s, short t, short r, short q);
        [DllImport(OPENLIB, EntryPoint = "glTexCoord4sv")]
        public static extern void TexCoord4sv(IntPtr v);
        /// <summary>
        /// Sets the texture coordinate array for the client active texture unit.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glTexCoordPointer")]
        public static extern void TexCoordPointer(int size, uint type, int stride, IntPtr pointer);
        /// <summary>
        /// Texture environment settings; the uint and float[] helper overloads below forward here.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glTexEnvf")]
        public static extern void TexEnvf(uint target, uint pname, float param);
        [DllImport(OPENLIB, EntryPoint = "glTexEnvfv")]
        public static extern void TexEnvfv(uint target, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glTexEnvi")]
        public static extern void TexEnvi(uint target, uint pname, int param);
        [DllImport(OPENLIB, EntryPoint = "glTexEnviv")]
        public static extern void TexEnviv(uint target, uint pname, IntPtr someParams);
        /// <summary>
        /// Texture coordinate generation settings.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glTexGend")]
        public static extern void TexGend(uint coord, uint pname, double param);
        [DllImport(OPENLIB, EntryPoint = "glTexGendv")]
        public static extern void TexGendv(uint coord, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glTexGenf")]
        public static extern void TexGenf(uint coord, uint pname, float param);
        [DllImport(OPENLIB, EntryPoint = "glTexGenfv")]
        public static extern void TexGenfv(uint coord, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glTexGeni")]
        public static extern void TexGeni(uint coord, uint pname, int param);
        [DllImport(OPENLIB, EntryPoint = "glTexGeniv")]
        public static extern void TexGeniv(uint coord, uint pname, IntPtr someParams);
        /// <summary>
        /// Uploads a 1D texture level; components is the internal format.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glTexImage1D")]
        public static extern void TexImage1D(uint target, int level, int components, int width, int border, uint format, uint type, IntPtr pixels);
        /// <summary>
        /// Uploads a 2D texture level; components is the internal format passed as int, e.g.
        /// (int)RGBA8, and pixels may be IntPtr.Zero to allocate storage without data.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glTexImage2D")]
        public static extern void TexImage2D(uint target, int level, int components, int width, int height, int border, uint format, uint type, IntPtr pixels);
        /// <summary>
        /// Texture parameters for the bound texture of target; the uint helper overload lets enum
        /// constants be passed without a cast.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glTexParameterf")]
        public static extern void TexParameterf(uint target, uint pname, float param);
        [DllImport(OPENLIB, EntryPoint = "glTexParameterfv")]
        public static extern void TexParameterfv(uint target, uint pname, IntPtr someParams);
        [DllImport(OPENLIB, EntryPoint = "glTexParameteri")]
        public static extern void TexParameteri(uint target, uint pname, int param);
        [DllImport(OPENLIB, EntryPoint = "glTexParameteriv")]
        public static extern void TexParameteriv(uint target, uint pname, IntPtr someParams);
        /// <summary>
        /// Replaces part of an existing texture level without reallocating it.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glTexSubImage1D")]
        public static extern void TexSubImage1D(uint target, int level, int xoffset, int width, uint format, uint type, IntPtr pixels);
        [DllImport(OPENLIB, EntryPoint = "glTexSubImage2D")]
        public static extern void TexSubImage2D(uint target, int level, int xoffset, int yoffset, int width, int height, uint format, uint type, IntPtr pixels);
        /// <summary>
        /// Translates the current matrix.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glTranslated")]
        public static extern void Translated(double x, double y, double z);
        [DllImport(OPENLIB, EntryPoint = "glTranslatef")]
        public static extern void Translatef(float x, float y, float z);
        /// <summary>
        /// Vertex forms; inside Begin/End each call emits a vertex with the current attributes,
        /// missing z defaults to 0 and w to 1.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glVertex2d")]
        public static extern void Vertex2d(double x, double y);
        [DllImport(OPENLIB, EntryPoint = "glVertex2dv")]
        public static extern void Vertex2dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex2f")]
        public static extern void Vertex2f(float x, float y);
        [DllImport(OPENLIB, EntryPoint = "glVertex2fv")]
        public static extern void Vertex2fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex2i")]
        public static extern void Vertex2i(int x, int y);
        [DllImport(OPENLIB, EntryPoint = "glVertex2iv")]
        public static extern void Vertex2iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex2s")]
        public static extern void Vertex2s(short x, short y);
        [DllImport(OPENLIB, EntryPoint = "glVertex2sv")]
        public static extern void Vertex2sv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex3d")]
        public static extern void Vertex3d(double x, double y, double z);
        [DllImport(OPENLIB, EntryPoint = "glVertex3dv")]
        public static extern void Vertex3dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex3f")]
        public static extern void Vertex3f(float x, float y, float z);
        [DllImport(OPENLIB, EntryPoint = "glVertex3fv")]
        public static extern void Vertex3fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex3i")]
        public static extern void Vertex3i(int x, int y, int z);
        [DllImport(OPENLIB, EntryPoint = "glVertex3iv")]
        public static extern void Vertex3iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex3s")]
        public static extern void Vertex3s(short x, short y, short z);
        [DllImport(OPENLIB, EntryPoint = "glVertex3sv")]
        public static extern void Vertex3sv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex4d")]
        public static extern void Vertex4d(double x, double y, double z, double w);
        [DllImport(OPENLIB, EntryPoint = "glVertex4dv")]
        public static extern void Vertex4dv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex4f")]
        public static extern void Vertex4f(float x, float y, float z, float w);
        [DllImport(OPENLIB, EntryPoint = "glVertex4fv")]
        public static extern void Vertex4fv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex4i")]
        public static extern void Vertex4i(int x, int y, int z, int w);
        [DllImport(OPENLIB, EntryPoint = "glVertex4iv")]
        public static extern void Vertex4iv(IntPtr v);
        [DllImport(OPENLIB, EntryPoint = "glVertex4s")]
        public static extern void Vertex4s(short x, short y, short z, short w);
        [DllImport(OPENLIB, EntryPoint = "glVertex4sv")]
        public static extern void Vertex4sv(IntPtr v);
        /// <summary>
        /// Sets the vertex position array; size is 2, 3 or 4 components.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glVertexPointer")]
        public static extern void VertexPointer(int size, uint type, int stride, IntPtr pointer);
        /// <summary>
        /// Sets the viewport in window pixels, usually after a resize.
        /// </summary>
        [DllImport(OPENLIB, EntryPoint = "glViewport")]
        public static extern void Viewport(int x, int y, int width, int height);

        // glu imports
        [DllImport(GLU_LIB, EntryPoint = "gluBeginCurve")]
        public static extern void uBeginCurve(GLUnurbs nurb);
        /// <summary>
        /// Starts a polygon in the older tessellator interface; its contours are separated with
        /// uNextContour.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluBeginPolygon")]
        public static extern void uBeginPolygon(GLUtesselator tess);
        [DllImport(GLU_LIB, EntryPoint = "gluBeginSurface")]
        public static extern void uBeginSurface(GLUnurbs nurb);
        [DllImport(GLU_LIB, EntryPoint = "gluBeginTrim")]
        public static extern void uBeginTrim(GLUnurbs nurb);
        /// <summary>
        /// Scales the image to power-of-two sizes if needed and uploads every mip level; returns 0
        /// on success or a GLU error code for uErrorString.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluBuild1DMipmaps")]
        public static extern int uBuild1DMipmaps(uint target, int component, int width, uint format, uint type, IntPtr data);
        /// <summary>
        /// 2D form of the same; data is read with the current unpack settings.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluBuild2DMipmaps")]
        public static extern int uBuild2DMipmaps(uint target, int component, int width, int height, uint format, uint type, IntPtr data);
        /// <summary>
        /// Draws a cylinder along +z with the given base and top radii; a top of 0 gives a cone.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluCylinder")]
        public static extern void uCylinder(GLUquadric quad, double myBase, double top, double height, int slices, int stacks);
        /// <summary>
        /// Frees a NURBS object made by uNewNurbsRenderer.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluDeleteNurbsRenderer")]
        public static extern void uDeleteNurbsRenderer(GLUnurbs nurb);
        [DllImport(GLU_LIB, EntryPoint = "gluDeleteNurbsTessellatorEXT")]
        public static extern void uDeleteNurbsTessellatorEXT(GLUnurbs nurb);
        /// <summary>
        /// Frees a tessellator made by uNewTess.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluDeleteTess")]
        public static extern void uDeleteTess(GLUtesselator tess);
        /// <summary>
        /// Draws a flat ring in the z = 0 plane; an inner radius of 0 gives a full disk.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluDisk")]
        public static extern void uDisk(GLUquadric quad, double inner, double outer, int slices, int loops);
        [DllImport(GLU_LIB, EntryPoint = "gluEndCurve")]
        public static extern void uEndCurve(GLUnurbs nurb);
        [DllImport(GLU_LIB, EntryPoint = "gluEndPolygon")]
        public static extern void uEndPolygon(GLUtesselator tess);
        [DllImport(GLU_LIB, EntryPoint = "gluEndSurface")]
        public static extern void uEndSurface(GLUnurbs nurb);
        [DllImport(GLU_LIB, EntryPoint = "gluEndTrim")]
        public static extern void uEndTrim(GLUnurbs nurb);
        /// <summary>
        /// Returns a pointer to static text for a GL or GLU error code; ReportError converts it
        /// with PtrToStringAnsi.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluErrorString")]
        public static extern IntPtr uErrorString(uint error);
        [DllImport(GLU_LIB, EntryPoint = "gluGetNurbsProperty")]
        public static extern void uGetNurbsProperty(GLUnurbs nurb, uint property, IntPtr data);
        /// <summary>
        /// Returns a pointer to the GLU version or extension text for U_VERSION or U_EXTENSIONS.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluGetString")]
        public static extern IntPtr uGetString(uint name);
        [DllImport(GLU_LIB, EntryPoint = "gluGetTessProperty")]
        public static extern void uGetTessProperty(GLUtesselator tess, uint which, IntPtr data);
        [DllImport(GLU_LIB, EntryPoint = "gluLoadSamplingMatrices")]
        public static extern void uLoadSamplingMatrices(GLUnurbs nurb, IntPtr model, IntPtr perspective, IntPtr view);
        /// <summary>
        /// Multiplies the current matrix by a view matrix that places the eye at eye, looking at
        /// center, with up giving the vertical direction.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluLookAt")]
        public static extern void uLookAt(double eyeX, double eyeY, double eyeZ, double centerX, double centerY, double centerZ, double upX, double upY, double upZ);
        /// <summary>
        /// Creates a NURBS object; keep the returned handle for the NURBS calls and free it with
        /// uDeleteNurbsRenderer.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluNewNurbsRenderer")]
        public static extern GLUnurbs uNewNurbsRenderer();
        /// <summary>
        /// Creates a quadric; its data field is zero when creation fails, and it is freed with
        /// uDeleteQuadric.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluNewQuadric")]
        public static extern GLUquadric uNewQuadric();
        [DllImport(GLU_LIB, EntryPoint = "gluDeleteQuadric")]
        public static extern void uDeleteQuadric(GLUquadric quad);

        /// <summary>
        /// Creates a tessellator; free it with uDeleteTess.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluNewTess")]
        public static extern GLUtesselator uNewTess();
        /// <summary>
        /// Starts a new contour of the given U_CW/U_CCW/U_INTERIOR/U_EXTERIOR/U_UNKNOWN type.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluNextContour")]
        public static extern void uNextContour(GLUtesselator tess, uint type);
        /// <summary>
        /// Registers a raw native function pointer as a NURBS callback.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluNurbsCallback")]
        public static extern void uNurbsCallback(GLUnurbs nurb, uint which, IntPtr CallBackFunc);
        /// <summary>
        /// Delegate form; the delegate has to stay referenced from managed code while GLU may call
        /// it, or the garbage collector can free the thunk GLU holds.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluNurbsCallback")]
        public static extern void uNurbsCallback(GLUnurbs nurb, uint which, GLUnurbsErrorProc CallBackFunc);
        /// <summary>
        /// Defines a NURBS curve; knotCount is the number of control points plus order.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluNurbsCurve")]
        public static extern void uNurbsCurve(GLUnurbs nurb, int knotCount, IntPtr knots, int stride, IntPtr control, int order, uint type);
        /// <summary>
        /// Sets a NURBS property such as U_SAMPLING_TOLERANCE or U_DISPLAY_MODE.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluNurbsProperty")]
        public static extern void uNurbsProperty(GLUnurbs nurb, uint property, float val);
        [DllImport(GLU_LIB, EntryPoint = "gluNurbsSurface")]
        public static extern void uNurbsSurface(GLUnurbs nurb, int sKnotCount, IntPtr sKnots, int tKnotCount, IntPtr tKnots, int sStride, int tStride, IntPtr control, int sOrder, int tOrder, uint type);
        /// <summary>
        /// Orthographic projection with zNear -1 and zFar 1.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluOrtho2D")]
        public static extern void uOrtho2D(double left, double right, double bottom, double top);
        [DllImport(GLU_LIB, EntryPoint = "gluPartialDisk")]
        public static extern void uPartialDisk(GLUquadric quad, double inner, double outer, int slices, int loops, double start, double sweep);
        /// <summary>
        /// Perspective projection; fovy is the vertical angle in degrees and zNear must be greater
        /// than 0.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluPerspective")]
        public static extern void uPerspective(double fovy, double aspect, double zNear, double zFar);
        /// <summary>
        /// Restricts drawing to a small region around x, y for picking; viewport points at 4 ints.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluPickMatrix")]
        public static extern void uPickMatrix(double x, double y, double delX, double delY, IntPtr viewport);
        /// <summary>
        /// Maps object coordinates to window coordinates using 16-double matrices and a 4-int
        /// viewport; returns U_TRUE on success.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluProject")]
        public static extern int uProject(double objX, double objY, double objZ, IntPtr model, IntPtr proj, IntPtr view, IntPtr winX, IntPtr winY, IntPtr winZ);
        [DllImport(GLU_LIB, EntryPoint = "gluPwlCurve")]
        public static extern void uPwlCurve(GLUquadric nurb, int count, IntPtr data, int stride, uint type);
        /// <summary>
        /// Registers a raw native pointer as a quadric callback.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluQuadricCallback")]
        public static extern void uQuadricCallback(GLUquadric quad, uint which, IntPtr CallBackFunc);
        /// <summary>
        /// Delegate form; the same lifetime rule applies as for uNurbsCallback.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluQuadricCallback")]
        public static extern void uQuadricCallback(GLUquadric quad, uint which, GLUquadricErrorProc CallBackFunc);
        /// <summary>
        /// Sets how quadrics are drawn: U_POINT, U_LINE, U_FILL or U_SILHOUETTE.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluQuadricDrawStyle")]
        public static extern void uQuadricDrawStyle(GLUquadric quad, uint draw);
        [DllImport(GLU_LIB, EntryPoint = "gluQuadricNormals")]
        public static extern void uQuadricNormals(GLUquadric quad, uint normal);
        [DllImport(GLU_LIB, EntryPoint = "gluQuadricOrientation")]
        public static extern void uQuadricOrientation(GLUquadric quad, uint orientation);
        /// <summary>
        /// Turns texture coordinate generation for a quadric on or off; pass (byte)U_TRUE.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluQuadricTexture")]
        public static extern void uQuadricTexture(GLUquadric quad, byte texture);
        /// <summary>
        /// Rescales an image between sizes and types; returns 0 or a GLU error code.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluScaleImage")]
        public static extern int uScaleImage(uint format, int wIn, int hIn, uint typeIn, IntPtr dataIn, int wOut, int hOut, uint typeOut, IntPtr dataOut);
        /// <summary>
        /// Draws a sphere centred on the origin; more slices and stacks give a smoother surface.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluSphere")]
        public static extern void uSphere(GLUquadric quad, double radius, int slices, int stacks);
        /// <summary>
        /// Contours go between uTessBeginPolygon and uTessEndPolygon; each is bracketed by
        /// uTessBeginContour and uTessEndContour.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluTessBeginContour")]
        public static extern void uTessBeginContour(GLUtesselator tess);
        /// <summary>
        /// Starts a polygon; data is handed back unchanged to the _DATA callbacks.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluTessBeginPolygon")]
        public static extern void uTessBeginPolygon(GLUtesselator tess, IntPtr data);
        /// <summary>
        /// Raw pointer form of tessellator callback registration.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, IntPtr proc);
        /// <summary>
        /// Typed overloads; GLU calls the delegate with the argument list of the callback kind in
        /// which, so the delegate type has to match it, e.g. GLUtessVertexProc with U_TESS_VERTEX.
        /// The delegates have to stay referenced while the tessellator may call them.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, GLUtessBeginProc proc);
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, GLUtessEdgeFlagProc proc);
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, GLUtessVertexProc proc);
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, GLUtessEndProc proc);
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, GLUtessErrorProc proc);
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, GLUtessBeginDataProc proc);
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, GLUtessEdgeFlagDataProc proc);
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, GLUtessVertexDataProc proc);
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, GLUtessEndDataProc proc);
        [DllImport(GLU_LIB, EntryPoint = "gluTessCallback")]
        public static extern void uTessCallback(GLUtesselator tess, uint which, GLUtessErrorDataProc proc);
        [DllImport(GLU_LIB, EntryPoint = "gluTessEndContour")]
        public static extern void uTessEndContour(GLUtesselator tess);
        [DllImport(GLU_LIB, EntryPoint = "gluTessEndPolygon")]
        public static extern void uTessEndPolygon(GLUtesselator tess);
        /// <summary>
        /// Sets the polygon normal; all zeros lets GLU compute one.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluTessNormal")]
        public static extern void uTessNormal(GLUtesselator tess, double valueX, double valueY, double valueZ);
        /// <summary>
        /// Sets a tessellator property; the winding rule is passed as a double, e.g.
        /// (double)U_TESS_WINDING_ODD.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluTessProperty")]
        public static extern void uTessProperty(GLUtesselator tess, uint which, double data);
        /// <summary>
        /// Adds a vertex; location points at 3 doubles that GLU reads when the polygon ends, so the
        /// memory must stay valid until uTessEndPolygon.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluTessVertex")]
        public static extern void uTessVertex(GLUtesselator tess, IntPtr location, IntPtr data);
        /// <summary>
        /// Maps window coordinates back to object coordinates; winZ of 0 and 1 give points on the
        /// near and far planes.
        /// </summary>
        [DllImport(GLU_LIB, EntryPoint = "gluUnProject")]
        public static extern int uUnProject(double winX, double winY, double winZ, IntPtr model, IntPtr proj, IntPtr view, IntPtr objX, IntPtr objY, IntPtr objZ);

        #endregion imports

        // structs
        [Flags]
        public enum PFDFlags : uint
        {
            /// <summary>
            /// Pixel format flags for PIXELFORMATDESCRIPTOR.dwFlags, combined with |; a usual
            /// window request is DrawToWindow | SupportOpenGL | DoubleBuffer = 4 + 32 + 1 = 37.
            /// </summary>
            DoubleBuffer = 1,
            Stereo = 2,
            DrawToWindow = 4,
            DrawToBitmap = 8,
            SupportGDI = 16,
            SupportOpenGL = 32,
            GenericFormat = 64,
            NeedPalette = 128,
            NeedSystemPalette = 256,
            SwapExchange = 512,
            SwapCopy = 1024,
            SwapLayerBuffers = 2048,
            GenericAccelerated = 4096,
            SupportDirectDraw = 8192,
            Direct3DAccelerated = 16384,
            SupportComposition = 32768,

            /// <summary>
            /// Only ChoosePixelFormat honours these; they let it ignore depth, double buffering or
            /// stereo when matching.
            /// </summary>
            DepthDontCare = 536870912,
            DoubleBufferDontCare = 1073741824,
            StereoDontCare = 2147483648
        }

        /// <summary>
        /// Byte-sized so it takes the one byte of iPixelType in the native struct.
        /// </summary>
        public enum PFDPixelType : byte
        {
            RGBA = 0,
            ColorIndex = 1
        }

        /// <summary>
        /// Byte-sized layer type for iLayerType.
        /// </summary>
        public enum PFDLayerType : byte
        {
            MainPlane = 0,
            OverlayPlane = 1,
            /// <summary>
            /// -1 reinterpreted as a byte is 255; unchecked lets the constant conversion compile.
            /// </summary>
            UnderlayPlane = unchecked((byte)-1)
        }

        /// <summary>
        /// Managed copy of the Win32 pixel format descriptor, passed by ref to the GDI calls. C#
        /// structs use sequential layout by default, so the fields must stay in this order; they
        /// add up to 40 bytes (8, then 20 single bytes, then 12), and nSize must be set to that
        /// size and nVersion to 1.
        /// </summary>
        public struct PIXELFORMATDESCRIPTOR
        {
            /// <summary>
            /// Size of the struct in bytes; set it to 40, e.g.
            /// (ushort)Marshal.SizeOf(typeof(PIXELFORMATDESCRIPTOR)).
            /// </summary>
            public ushort nSize;
            public ushort nVersion;
            /// <summary>
            /// uint-based enum, so it fills the 4-byte flags field.
            /// </summary>
            public PFDFlags dwFlags;
            public PFDPixelType iPixelType;
            /// <summary>
            /// Color depth without alpha, e.g. 24 for 8 bits per RGB channel.
            /// </summary>
            public byte cColorBits;
            public byte cRedBits;
            public byte cRedShift;
            public byte cGreenBits;
            public byte cGreenShift;
            public byte cBlueBits;
            public byte cBlueShift;
            public byte cAlphaBits;
            public byte cAlphaShift;
            /// <summary>
            /// Accumulation, depth, stencil and auxiliary buffer sizes; a depth of 0 asks for no
            /// depth buffer.
            /// </summary>
            public byte cAccumBits;
            public byte cAccumRedBits;
            public byte cAccumGreenBits;
            public byte cAccumBlueBits;
            public byte cAccumAlphaBits;
            public byte cDepthBits;
            public byte cStencilBits;
            public byte cAuxBuffers;
            /// <summary>
            /// Byte-sized layer type; MainPlane is the usual choice.
            /// </summary>
            public PFDLayerType iLayerType;
            public byte bReserved;
            /// <summary>
            /// Layer and visibility masks, three uints that close the 40-byte layout.
            /// </summary>
            public uint dwLayerMask;
            public uint dwVisibleMask;
            public uint dwDamageMask;
        }


        /// <summary>
        /// Wraps the pointer returned by uNewNurbsRenderer; a single IntPtr field marshals as the
        /// bare pointer, and the distinct type keeps NURBS handles apart from quadric and
        /// tessellator handles at compile time.
        /// </summary>
        public struct GLUnurbs
        {
            public IntPtr data;
        }
        /// <summary>
        /// Error callback for uNurbsCallback with U_ERROR; type is a U_NURBS_ERROR* code.
        /// </summary>
        public delegate void GLUnurbsErrorProc(uint type);
        /// <summary>
        /// Wraps the pointer returned by uNewQuadric in the same way.
        /// </summary>
        public struct GLUquadric
        {
            public IntPtr data;
        }

        /// <summary>
        /// Error callback for quadrics; type is a GLU error code.
        /// </summary>
        public delegate void GLUquadricErrorProc(uint type);
        /// <summary>
        /// Tessellator callback signatures; the *DataProc forms get the pointer passed to
        /// uTessBeginPolygon as their last argument.
        /// </summary>
        public delegate void GLUtessBeginDataProc(uint type, IntPtr d);
        public delegate void GLUtessBeginProc(uint type);
        public delegate void GLUtessEdgeFlagDataProc(byte boolTest, IntPtr data);
        public delegate void GLUtessEdgeFlagProc(byte boolean);
        public delegate void GLUtessEndDataProc(IntPtr p);
        public delegate void GLUtessEndProc();
        public delegate void GLUtessErrorDataProc(uint type, IntPtr p);
        public delegate void GLUtessErrorProc(uint type);

        /// <summary>
        /// Vertex callback with polygon data: d1 is the data pointer given to uTessVertex for that
        /// vertex, and d2 is the polygon data.
        /// </summary>
        public delegate void GLUtessVertexDataProc(IntPtr d1, IntPtr d2);
        public delegate void GLUtessVertexProc(IntPtr data);
        /// <summary>
        /// Wraps the pointer returned by uNewTess in the same way.
        /// </summary>
        public struct GLUtesselator
        {
            public IntPtr data;
        }

        /// <summary>
        /// Logs the oldest pending GL error, if any, with its code and text; each call reads one
        /// flag, so errors still pending are left for later calls.
        /// </summary>
        public static void ReportError()
        {
            // The gl. prefix refers to the class's own GetError import.
            uint error = gl.GetError();
            // 0 is NO_ERROR; a code is logged in decimal, so INVALID_OPERATION (0x0502) appears as
            // 1282.
            if (error != 0)
                Log.Error("GL error (" + error + ") " + Marshal.PtrToStringAnsi(uErrorString(error)));
        }

        #region extensions
        /// <summary>
        /// Delegate signatures for entry points fetched through wglGetProcAddress; without an
        /// UnmanagedFunctionPointer attribute they use the default Winapi convention, which matches
        /// GL's stdcall entry points on 32-bit Windows.
        /// </summary>
        delegate void dglActiveTexture(uint texture);
        delegate void dglAttachShader(uint program, uint shader);
        /// <summary>
        /// Names are passed as IntPtr; the public wrappers copy the string to unmanaged ANSI memory
        /// and free it after the call.
        /// </summary>
        delegate void dglBindAttribLocation(uint program, uint index, IntPtr name);
        delegate void dglBindBuffer(uint target, uint buffer);
        delegate void dglBindFramebuffer(uint target, uint framebuffer);
        delegate void dglBindRenderbuffer(uint target, uint renderbuffer);
        delegate void dglBindVertexArray(uint array);
        delegate void dglBlitFramebuffer(int srcX0, int srcY0, int srcX1, int srcY1, int dstX0, int dstY0, int dstX1, int dstY1, uint mask, uint filter);
        /// <summary>
        /// size and offset are in bytes; data may be IntPtr.Zero to allocate storage without
        /// filling it.
        /// </summary>
        delegate void dglBufferData(uint target, int size, IntPtr data, uint usage);
        delegate void dglBufferSubData(uint target, int offset, int size, IntPtr data);
        delegate uint dglCheckFramebufferStatus(uint target);
        delegate void dglCompileShaderARB(uint shader);
        delegate uint dglCreateProgram();
        delegate uint dglCreateShader(uint type);
        delegate void dglDeleteBuffers(int n, IntPtr buffers);
        delegate void dglDeleteFramebuffers(int n, IntPtr framebuffers);
        delegate void dglDeleteProgram(uint program);
        delegate void dglDeleteRenderbuffers(int n, IntPtr renderbuffers);
        delegate void dglDeleteShader(uint shader);
        delegate void dglDeleteVertexArrays(int n, IntPtr arrays);
        delegate void dglDetachShader(uint program, uint shader);
        delegate void dglDisableVertexAttribArray(uint index);
        delegate void dglEnableVertexAttribArray(uint index);
        delegate void dglFramebufferRenderbuffer(uint target, uint attachment, uint renderbuffertarget, uint renderbuffer);
        delegate void dglFramebufferTexture(uint target, uint attachment, uint texture, int level);
        delegate void dglFramebufferTexture2D(uint target, uint attachment, uint textarget, uint texture, int level);
        delegate void dglGenBuffers(int n, IntPtr buffers);
        delegate void dglGenFramebuffers(int n, IntPtr framebuffers);
        delegate void dglGenRenderbuffers(int n, IntPtr renderbuffers);
        delegate void dglGenVertexArrays(int n, IntPtr arrays);
        delegate void dglGenerateMipmap(uint target);
        /// <summary>
        /// Returns -1 when the attribute is not an active one in the program.
        /// </summary>
        delegate int dglGetAttribLocation(uint program, IntPtr name);
        /// <summary>
        /// One signature shared by the ARB info log call and the core shader and program log calls,
        /// so a single delegate type serves all three fields below.
        /// </summary>
        delegate void dglGetInfoLogARB(uint obj, int maxLength, IntPtr len, IntPtr infoLog);
        delegate void dglGetObjectParameterivARB(uint obj, uint pname, IntPtr parms);
        delegate void dglGetProgramiv(uint program, uint pname, IntPtr parms);
        delegate void dglGetShaderiv(uint shader, uint pname, IntPtr parms);
        delegate int dglGetUniformLocation(uint program, IntPtr name);
        delegate void dglLinkProgram(uint program);
        delegate void dglRenderbufferStorage(uint target, uint internalformat, int width, int height);
        delegate void dglRenderbufferStorageMultisample(uint target, int samples, uint internalformat, int width, int height);
        /// <summary>
        /// count strings read from str, with lengths read from len; CreateShader passes one string
        /// and one length.
        /// </summary>
        delegate void dglShaderSourceARB(uint shader, int count, IntPtr str, IntPtr len);
        delegate void dglTexImage2DMultisample(uint target, int samples, uint internalformat, int width, int height, byte fixedsamplelocations);
        delegate void dglUniform1f(int location, float v0);
        delegate void dglUniform1i(int location, int v0);
        delegate void dglUniform2f(int location, float v0, float v1);
        delegate void dglUniform3f(int location, float v0, float v1, float v2);
        /// <summary>
        /// value points at count matrices of 16 floats; a transpose of 0 makes GL read them column
        /// by column.
        /// </summary>
        delegate void dglUniformMatrix4fv(int location, int count, byte transpose, IntPtr value);
        delegate void dglUseProgram(uint program);
        delegate void dglVertexAttribPointer(uint index, int size, uint type, byte normalized, int stride, IntPtr pointer);
        /// <summary>
        /// hShareContext may be IntPtr.Zero for no sharing; attribList points at the 0-terminated
        /// key/value list.
        /// </summary>
        delegate IntPtr dwglCreateContextAttribsARB(IntPtr hDC, IntPtr hShareContext, IntPtr attribList);
        /// <summary>
        /// Sets how many vertical retraces SwapBuffers waits for: 1 syncs to vblank, 0 does not
        /// wait.
        /// </summary>
        delegate uint dwglSwapIntervalEXT(int interval);

        /// <summary>
        /// Loaded entry points; each stays null until InitExtensions finds it, and the wrappers
        /// test for null before calling.
        /// </summary>
        static dwglCreateContextAttribsARB pwglCreateContextAttribsARB;
        static dwglSwapIntervalEXT pwglSwapIntervalEXT;
        static dglCreateShader pglCreateShader;
        static dglDeleteShader pglDeleteShader;
        static dglShaderSourceARB pglShaderSourceARB;
        static dglCompileShaderARB pglCompileShaderARB;
        static dglGetObjectParameterivARB pglGetObjectParameterivARB;
        static dglGetShaderiv pglGetShaderiv;
        static dglGetInfoLogARB pglGetInfoLogARB;
        /// <summary>
        /// Core fallbacks for the ARB info log function; CreateShader and CreateProgram use
        /// pglGetInfoLogARB when present, otherwise these.
        /// </summary>
        static dglGetInfoLogARB pglGetShaderInfoLog;
        static dglGetInfoLogARB pglGetProgramInfoLog;
        static dglCreateProgram pglCreateProgram;
        static dglDeleteProgram pglDeleteProgram;
        static dglAttachShader pglAttachShader;
        static dglDetachShader pglDetachShader;
        static dglLinkProgram pglLinkProgram;
        static dglGetProgramiv pglGetProgramiv;
        static dglUseProgram pglUseProgram;
        static dglGetUniformLocation pglGetUniformLocation;
        static dglUniform2f pglUniform2f;
        static dglUniform3f pglUniform3f;
        static dglUniform1f pglUniform1f;
        static dglUniform1i pglUniform1i;
        static dglUniformMatrix4fv pglUniformMatrix4fv;
        static dglActiveTexture pglActiveTexture;
        static dglTexImage2DMultisample pglTexImage2DMultisample;
        static dglGenFramebuffers pglGenFramebuffers;
        static dglBindFramebuffer pglBindFramebuffer;
        static dglFramebufferTexture2D pglFramebufferTexture2D;
        static dglFramebufferTexture pglFramebufferTexture;
        static dglBlitFramebuffer pglBlitFramebuffer;
        static dglBindRenderbuffer pglBindRenderbuffer;
        static dglDeleteRenderbuffers pglDeleteRenderbuffers;
        static dglGenRenderbuffers pglGenRenderbuffers;
        static dglRenderbufferStorage pglRenderbufferStorage;
        static dglDeleteFramebuffers pglDeleteFramebuffers;
        static dglFramebufferRenderbuffer pglFramebufferRenderbuffer;
        static dglCheckFramebufferStatus pglCheckFramebufferStatus;
        static dglRenderbufferStorageMultisample pglRenderbufferStorageMultisample;
        static dglGenerateMipmap pglGenerateMipmap;
        static dglBindAttribLocation pglBindAttribLocation;
        static dglGetAttribLocation pglGetAttribLocation;
        static dglDisableVertexAttribArray pglDisableVertexAttribArray;
        static dglEnableVertexAttribArray pglEnableVertexAttribArray;
        static dglBindBuffer pglBindBuffer;
        static dglDeleteBuffers pglDeleteBuffers;
        static dglGenBuffers pglGenBuffers;
        static dglBufferData pglBufferData;
        static dglBufferSubData pglBufferSubData;
        static dglBindVertexArray pglBindVertexArray;
        static dglDeleteVertexArrays pglDeleteVertexArrays;
        static dglGenVertexArrays pglGenVertexArrays;
        static dglVertexAttribPointer pglVertexAttribPointer;
        /// <summary>
        /// Pairs a buffer name with a free-form owner label supplied to GenBuffers.
        /// </summary>
        public struct bufferowner
        {
            public int id;
            public string who;
        }
        /// <summary>
        /// Lock guarding bufferIDs; GenBuffers and DeleteBuffers touch the list only inside using
        /// (bufferIDsCrit.Lock), and other code reading the list has to do the same.
        /// </summary>
        public static CritSect bufferIDsCrit = new CritSect();
        /// <summary>
        /// Buffer names currently created through GenBuffers and not yet deleted through
        /// DeleteBuffers, each with its owner label.
        /// </summary>
        public static System.Collections.Generic.List<bufferowner> bufferIDs = new System.Collections.Generic.List<bufferowner>();
        /// <summary>
        /// Turns an entry point name into a delegate of the given type, or returns null when the
        /// current context does not export it.
        /// </summary>
        static Delegate GetFunction(string name, Type type)
        {
            // Depends on a context being current on this thread; the pointer returned belongs to
            // that context's driver.
            IntPtr p = gl.wGetProcAddress(name);

            // A zero pointer means not available; returning null rather than throwing lets each
            // field simply stay null.
            if (p == IntPtr.Zero) return null;

            // The delegate type must match the native signature exactly, since no check is done on
            // the arguments.
            return Marshal.GetDelegateForFunctionPointer(p, type);

        }
        /// <summary>
        /// Fills every extension delegate field from the current context; call it once after
        /// wMakeCurrent succeeds and again after switching to a context with a different pixel
        /// format. Fields not found are set to null, overwriting earlier values.
        /// </summary>
        public static void InitExtensions()
        {
            // shader functions
            pglCreateShader = (dglCreateShader)GetFunction("glCreateShader", typeof(dglCreateShader));
            pglDeleteShader = (dglDeleteShader)GetFunction("glDeleteShader", typeof(dglDeleteShader));
            // Tries the ARB name first, then the core name with the same parameters; ?? runs the
            // second lookup only when the first returns null.
            pglShaderSourceARB = (dglShaderSourceARB)(GetFunction("glShaderSourceARB", typeof(dglShaderSourceARB)) ?? GetFunction("glShaderSource", typeof(dglShaderSourceARB)));
            pglCompileShaderARB = (dglCompileShaderARB)(GetFunction("glCompileShaderARB", typeof(dglCompileShaderARB)) ?? GetFunction("glCompileShader", typeof(dglCompileShaderARB)));
            // Looked up only under its ARB name, with no core fallback.
            pglGetObjectParameterivARB = (dglGetObjectParameterivARB)GetFunction("glGetObjectParameterivARB", typeof(dglGetObjectParameterivARB));
            pglGetShaderiv = (dglGetShaderiv)GetFunction("glGetShaderiv",typeof(dglGetShaderiv));
            // The ARB log function, preferred over the core shader and program log functions when
            // present.
            pglGetInfoLogARB = (dglGetInfoLogARB)GetFunction("glGetInfoLogARB", typeof(dglGetInfoLogARB));
            pglGetShaderInfoLog = (dglGetInfoLogARB)GetFunction("glGetShaderInfoLog", typeof(dglGetInfoLogARB));
            pglGetProgramInfoLog = (dglGetInfoLogARB)GetFunction("glGetProgramInfoLog", typeof(dglGetInfoLogARB));
            pglCreateProgram = (dglCreateProgram)GetFunction("glCreateProgram", typeof(dglCreateProgram));
            pglDeleteProgram = (dglDeleteProgram)GetFunction("glDeleteProgram", typeof(dglDeleteProgram));
            pglAttachShader = (dglAttachShader)GetFunction("glAttachShader", typeof(dglAttachShader));
            pglDetachShader = (dglDetachShader)GetFunction("glDetachShader", typeof(dglDetachShader));
            pglLinkProgram = (dglLinkProgram)GetFunction("glLinkProgram", typeof(dglLinkProgram));
            pglGetProgramiv = (dglGetProgramiv)GetFunction("glGetProgramiv", typeof(dglGetProgramiv));
            pglUseProgram = (dglUseProgram)GetFunction("glUseProgram", typeof(dglUseProgram));
            pglGetUniformLocation = (dglGetUniformLocation)GetFunction("glGetUniformLocation", typeof(dglGetUniformLocation));
            pglUniform2f = (dglUniform2f)GetFunction("glUniform2f", typeof(dglUniform2f));
            pglUniform3f = (dglUniform3f)GetFunction("glUniform3f", typeof(dglUniform3f));
            pglUniform1f = (dglUniform1f)GetFunction("glUniform1f", typeof(dglUniform1f));
            pglUniform1i = (dglUniform1i)GetFunction("glUniform1i", typeof(dglUniform1i));
            pglUniformMatrix4fv = (dglUniformMatrix4fv)GetFunction("glUniformMatrix4fv", typeof(dglUniformMatrix4fv));
            pglActiveTexture = (dglActiveTexture)GetFunction("glActiveTexture", typeof(dglActiveTexture));

            // samples
            pglTexImage2DMultisample = (dglTexImage2DMultisample)GetFunction("glTexImage2DMultisample", typeof(dglTexImage2DMultisample));

            // framebuffers
            pglGenFramebuffers = (dglGenFramebuffers)GetFunction("glGenFramebuffers", typeof(dglGenFramebuffers));
            pglBindFramebuffer = (dglBindFramebuffer)GetFunction("glBindFramebuffer", typeof(dglBindFramebuffer));
            pglFramebufferTexture2D = (dglFramebufferTexture2D)GetFunction("glFramebufferTexture2D", typeof(dglFramebufferTexture2D));
            // Attaches a texture without naming a texture target, needed for layered attachments
            // such as whole cube maps.
            pglFramebufferTexture = (dglFramebufferTexture)GetFunction("glFramebufferTexture", typeof(dglFramebufferTexture));
            pglBlitFramebuffer = (dglBlitFramebuffer)GetFunction("glBlitFramebuffer", typeof(dglBlitFramebuffer));
            pglBindRenderbuffer = (dglBindRenderbuffer)GetFunction("glBindRenderbuffer", typeof(dglBindRenderbuffer));
            pglDeleteRenderbuffers = (dglDeleteRenderbuffers)GetFunction("glDeleteRenderbuffers", typeof(dglDeleteRenderbuffers));
            pglGenRenderbuffers = (dglGenRenderbuffers)GetFunction("glGenRenderbuffers", typeof(dglGenRenderbuffers));
            pglRenderbufferStorage = (dglRenderbufferStorage)GetFunction("glRenderbufferStorage", typeof(dglRenderbufferStorage));
            pglDeleteFramebuffers = (dglDeleteFramebuffers)GetFunction("glDeleteFramebuffers", typeof(dglDeleteFramebuffers));
            pglFramebufferRenderbuffer = (dglFramebufferRenderbuffer)GetFunction("glFramebufferRenderbuffer", typeof(dglFramebufferRenderbuffer));
            pglCheckFramebufferStatus = (dglCheckFramebufferStatus)GetFunction("glCheckFramebufferStatus", typeof(dglCheckFramebufferStatus));
            pglRenderbufferStorageMultisample = (dglRenderbufferStorageMultisample)GetFunction("glRenderbufferStorageMultisample", typeof(dglRenderbufferStorageMultisample));
            pglGenerateMipmap = (dglGenerateMipmap)GetFunction("glGenerateMipmap", typeof(dglGenerateMipmap));

            // swap interval ext
            pwglSwapIntervalEXT = (dwglSwapIntervalEXT)GetFunction("wglSwapIntervalEXT", typeof(dwglSwapIntervalEXT));

            // wgl extensions
            pwglCreateContextAttribsARB = (dwglCreateContextAttribsARB)GetFunction("wglCreateContextAttribsARB", typeof(dwglCreateContextAttribsARB));


            // attrib location
            pglBindAttribLocation = (dglBindAttribLocation)GetFunction("glBindAttribLocation", typeof(dglBindAttribLocation));
            // Vertex attribute functions for shader inputs; BindAttribLocation applies only at the
            // next link of the program.
            pglGetAttribLocation = (dglGetAttribLocation)GetFunction("glGetAttribLocation", typeof(dglGetAttribLocation));
            pglDisableVertexAttribArray = (dglDisableVertexAttribArray)GetFunction("glDisableVertexAttribArray", typeof(dglDisableVertexAttribArray));
            pglEnableVertexAttribArray = (dglEnableVertexAttribArray)GetFunction("glEnableVertexAttribArray", typeof(dglEnableVertexAttribArray));

            // VBOs
            pglBindBuffer = (dglBindBuffer)GetFunction("glBindBuffer", typeof(dglBindBuffer));
            // Buffer object functions; GenBuffers and DeleteBuffers additionally maintain
            // bufferIDs.
            pglDeleteBuffers = (dglDeleteBuffers)GetFunction("glDeleteBuffers", typeof(dglDeleteBuffers));
            pglGenBuffers = (dglGenBuffers)GetFunction("glGenBuffers", typeof(dglGenBuffers));
            pglBufferData = (dglBufferData)GetFunction("glBufferData", typeof(dglBufferData));
            pglBufferSubData = (dglBufferSubData)GetFunction("glBufferSubData", typeof(dglBufferSubData));

            // VAOs
            pglBindVertexArray = (dglBindVertexArray)GetFunction("glBindVertexArray", typeof(dglBindVertexArray));
            // Vertex array objects record attribute pointers and the bound index buffer, so one
            // BindVertexArray call restores them.
            pglDeleteVertexArrays = (dglDeleteVertexArrays)GetFunction("glDeleteVertexArrays", typeof(dglDeleteVertexArrays));
            pglGenVertexArrays = (dglGenVertexArrays)GetFunction("glGenVertexArrays", typeof(dglGenVertexArrays));
            pglVertexAttribPointer = (dglVertexAttribPointer)GetFunction("glVertexAttribPointer", typeof(dglVertexAttribPointer));
        }

        /// <summary>
        /// Returns 0 when the extension is missing, the same value as a failed call, so 0 does not
        /// tell the two apart.
        /// </summary>
        public static UInt32 wglSwapIntervalEXT(int interval)
        {
            if (pwglSwapIntervalEXT == null)
                return 0;
            return pwglSwapIntervalEXT(interval);
        }
        /// <summary>
        /// Returns IntPtr.Zero when the extension is missing, letting callers fall back to
        /// wCreateContext.
        /// </summary>
        public static IntPtr wglCreateContextAttribsARB(IntPtr hDC, IntPtr hShareContext, IntPtr attribList)
        {
            if (pwglCreateContextAttribsARB == null)
                return IntPtr.Zero;
            return pwglCreateContextAttribsARB(hDC, hShareContext, attribList);
        }

        /// <summary>
        /// Builds all mip levels of the texture bound to target from level 0; it does nothing when
        /// the entry point is missing.
        /// </summary>
        public static void GenerateMipmap(uint target)
        {
            if (pglGenerateMipmap == null) return;
            pglGenerateMipmap(target);
        }
        /// <summary>
        /// Allocates multisampled storage for the bound renderbuffer; samples of 0 behaves like
        /// RenderbufferStorage.
        /// </summary>
        public static void RenderbufferStorageMultisample(uint target, int samples, uint internalformat, int width, int height)
        {
            if (pglRenderbufferStorageMultisample == null) return;
            pglRenderbufferStorageMultisample(target, samples, internalformat, width, height);
        }
        /// <summary>
        /// Returns 0 when the entry point is missing; 0 matches none of the FRAMEBUFFER_* status
        /// values, so a test for FRAMEBUFFER_COMPLETE fails.
        /// </summary>
        public static UInt32 CheckFramebufferStatus(uint target)
        {
            if (pglCheckFramebufferStatus == null) return 0;
            return pglCheckFramebufferStatus(target);
        }
        /// <summary>
        /// Attaches a renderbuffer to an attachment point of the bound framebuffer.
        /// </summary>
        public static void FramebufferRenderbuffer(uint target, uint attachment, uint renderbuffertarget, uint renderbuffer)
        {
            if (pglFramebufferRenderbuffer == null) return;
            pglFramebufferRenderbuffer(target, attachment, renderbuffertarget, renderbuffer);
        }
        /// <summary>
        /// Deletes n framebuffer names read from the uint array at framebuffers; a bound
        /// framebuffer that is deleted reverts to binding 0.
        /// </summary>
        public static void DeleteFramebuffers(int n, IntPtr framebuffers)
        {
            if (pglDeleteFramebuffers == null) return;
            pglDeleteFramebuffers(n, framebuffers);
        }
        /// <summary>
        /// Binds a renderbuffer for RenderbufferStorage calls; 0 unbinds.
        /// </summary>
        public static void BindRenderbuffer(uint target, uint renderbuffer)
        {
            if (pglBindRenderbuffer == null) return;
            pglBindRenderbuffer(target, renderbuffer);
        }
        /// <summary>
        /// Deletes n renderbuffer names read from the array.
        /// </summary>
        public static void DeleteRenderbuffers(int n, IntPtr renderbuffers)
        {
            if (pglDeleteRenderbuffers == null) return;
            pglDeleteRenderbuffers(n, renderbuffers);
        }
        /// <summary>
        /// Writes n new renderbuffer names into the array, which must hold n uints.
        /// </summary>
        public static void GenRenderbuffers(int n, IntPtr renderbuffers)
        {
            if (pglGenRenderbuffers == null) return;
            pglGenRenderbuffers(n, renderbuffers);
        }
        /// <summary>
        /// Allocates storage of the given format and size for the bound renderbuffer.
        /// </summary>
        public static void RenderbufferStorage(uint target, uint internalformat, int width, int height)
        {
            if (pglRenderbufferStorage == null) return;
            pglRenderbufferStorage(target, internalformat, width, height);
        }
        /// <summary>
        /// Copies a rectangle from the READ_FRAMEBUFFER binding to the DRAW_FRAMEBUFFER binding,
        /// scaling when the rectangles differ; mask selects buffers and filter is NEAREST or
        /// LINEAR, with NEAREST required for depth or stencil.
        /// </summary>
        public static void BlitFramebuffer(int srcX0, int srcY0, int srcX1, int srcY1, int dstX0, int dstY0, int dstX1, int dstY1, uint mask, uint filter)
        {
            if (pglBlitFramebuffer == null) return;
            pglBlitFramebuffer(srcX0, srcY0, srcX1, srcY1, dstX0, dstY0, dstX1, dstY1, mask, filter);
        }
        /// <summary>
        /// Attaches level level of a texture to the bound framebuffer; textarget names the texture
        /// type or cube face.
        /// </summary>
        public static void FramebufferTexture2D(uint target, uint attachment, uint textarget, uint texture, int level)
        {
            if (pglFramebufferTexture2D == null) return;
            pglFramebufferTexture2D(target, attachment, textarget, texture, level);
        }
        /// <summary>
        /// Attaches a whole texture, including every layer, at the given level.
        /// </summary>
        public static void FramebufferTexture(uint target, uint attachment, uint texture, int level)
        {
            if (pglFramebufferTexture == null) return;
            pglFramebufferTexture(target, attachment, texture, level);
        }
        /// <summary>
        /// Binds a framebuffer to FRAMEBUFFER, READ_FRAMEBUFFER or DRAW_FRAMEBUFFER; 0 returns to
        /// the window's default framebuffer.
        /// </summary>
        public static void BindFramebuffer(uint target, uint framebuffer)
        {
            if (pglBindFramebuffer == null) return;
            pglBindFramebuffer(target, framebuffer);
        }
        /// <summary>
        /// Writes n new framebuffer names into the array at framebuffers.
        /// </summary>
        public static void GenFramebuffers(int n, IntPtr framebuffers)
        {
            if (pglGenFramebuffers == null) return;
            pglGenFramebuffers(n, framebuffers);
        }

        /// <summary>
        /// Allocates a multisampled 2D texture; pass (byte)TRUE to fixedsamplelocations for
        /// identical sample positions across texels.
        /// </summary>
        public static void TexImage2DMultisample(uint target, int samples, uint internalformat, int width, int height, byte fixedsamplelocations)
        {
            if (pglTexImage2DMultisample == null) return;
            pglTexImage2DMultisample(target, samples, internalformat, width, height, fixedsamplelocations);
        }
        /// <summary>
        /// Private single-argument helper used by CreateShader(type, txt); returns 0 when the entry
        /// point is missing.
        /// </summary>
        private static uint CreateShader(uint type)
        {
            if (pglCreateShader == null)
                return 0;
            return pglCreateShader(type);
        }
        /// <summary>
        /// Deletes a shader object; a shader still attached to a program stays alive until it is
        /// detached.
        /// </summary>
        public static void DeleteShader(uint shader)
        {
            if (pglDeleteShader == null) return;
            pglDeleteShader(shader);
        }

        /// <summary>
        /// True only when the multisample texture entry point was found; the renderbuffer
        /// multisample function is not part of the test.
        /// </summary>
        public static bool SupportsMSAA { get { return pglTexImage2DMultisample != null; } }
        /// <summary>
        /// Tests only the create-shader entry point; CreateShader and CreateProgram use it as their
        /// gate before calling the other shader delegates directly.
        /// </summary>
        public static bool SupportsShaders { get { return pglCreateShader != null; } }

        /// <summary>
        /// Links the given compiled shaders into a new program, logs each line of the link log, and
        /// returns the program name, or 0 when shaders are unsupported or linking fails. The
        /// shaders stay attached and stay owned by the caller.
        /// </summary>
        public static unsafe uint CreateProgram(uint[] shaders)
        {
            // Only SupportsShaders is checked; the program delegates are then called directly.
            if (!SupportsShaders) return 0;
            // hObject is the new program name, used by every step below.
            uint hObject = pglCreateProgram();
            int linked;

            // Attach order does not matter; an empty array links a program with no shaders, which
            // normally fails and returns 0.
            foreach (uint shd in shaders)
                pglAttachShader(hObject, shd);
            // Linking must come before the status and log queries below, which report on this
            // link.
            pglLinkProgram(hObject);

            // print info log            
            pglGetProgramiv(hObject, LINK_STATUS, (IntPtr)(&linked));
            int infoLen;

            // The log length includes the terminating null, so 0 means there is no log at all.
            pglGetProgramiv(hObject, INFO_LOG_LENGTH, (IntPtr)(&infoLen));
            string str;
            unsafe
            {
                // With no log the string stays empty and the logging loop below runs zero times.
                if (infoLen <= 0)
                    str = string.Empty;
                else
                    fixed (byte* infoLog = new byte[infoLen])
                    {
                        // The buffer holds infoLen bytes, so GL can write the whole log plus its
                        // null; charsWritten receives the length without the null and is not read.
                        int charsWritten;
                        (pglGetInfoLogARB ?? pglGetProgramInfoLog)(hObject, infoLen, (IntPtr)(&charsWritten), (IntPtr)infoLog);
                        // Reads up to the first null byte.
                        str = Marshal.PtrToStringAnsi((IntPtr)infoLog);
                    }
            }
            // Splitting on both \n and \r with RemoveEmptyEntries handles \n, \r\n and blank lines
            // alike.
            foreach (string line in str.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The match is case-sensitive: a line containing "error" is shown and logged as an
                // error, while a line with only "ERROR" or "Error" goes on to the warning test and
                // then to Log.Info.
                if (line.Contains("error"))
                {
                    // Shows a blocking message box for each error line, so a log with three error
                    // lines shows three boxes.
                    System.Windows.Forms.MessageBox.Show("Shader compile error\n" + line);
                    Log.Error(line);
                }
                else if (line.Contains("warning"))
                    Log.Warning(line);
                else
                    Log.Info(line);
            }
            // The log is written before this check, so failed links still leave their messages in
            // the log.
            if (linked == 0)
            {
                // Deleting a failed program detaches its shaders without deleting them.
                pglDeleteProgram(hObject);
                return 0;
            }
            return hObject;
        }
        /// <summary>
        /// Deletes a program; one still in use is deleted once it is no longer current.
        /// </summary>
        public static void DeleteProgram(uint program)
        {
            if (pglDeleteProgram == null) return;
            pglDeleteProgram(program);
        }

        /// <summary>
        /// Compiles txt as a shader of the given type and returns its name, or 0 when shaders are
        /// unsupported, txt is null or empty, or compilation fails. Each info log line is sorted
        /// into error, warning or info the same way as in CreateProgram.
        /// </summary>
        public static uint CreateShader(uint type, string txt)
        {
            if (!SupportsShaders)
                return 0;
            // An empty source returns 0 without creating a shader object.
            if (string.IsNullOrEmpty(txt)) return 0;
            uint hObject = CreateShader(type);

            // Copies txt into unmanaged ANSI memory; the pointer must be freed whatever happens
            // next.
            IntPtr filep = Marshal.StringToHGlobalAnsi(txt);

            // Passing an explicit length means GL reads exactly this many bytes and does not look
            // for the null, e.g. 13 for "void main(){}".
            int len = txt.Length;

            unsafe
            {
                // &filep serves as an array of one string pointer and &len as an array of one
                // length; locals in an unsafe block do not move, so taking their addresses needs
                // no fixed.
                pglShaderSourceARB(hObject, 1, (IntPtr)(&filep), (IntPtr)(&len));
                // Compiles the source stored by the previous call.
                pglCompileShaderARB(hObject);
                // GL keeps its own copy of the source from the ShaderSource call, so the unmanaged
                // copy can be freed here.
                Marshal.FreeHGlobal(filep);

                int compiled;
                // compiled receives a nonzero value on success; the test below relies on it.
                pglGetShaderiv(hObject, COMPILE_STATUS, (IntPtr)(&compiled));
                int infoLen;
                // Includes the terminating null; 0 means no log.
                pglGetShaderiv(hObject, INFO_LOG_LENGTH, (IntPtr)(&infoLen));
                string str;
                // No log leaves str empty, so the loop below logs nothing.
                if (infoLen <= 0)
                    str = string.Empty;
                else
                    fixed (byte* infoLog = new byte[infoLen])
                    {
                        int charsWritten;
                        (pglGetInfoLogARB ?? pglGetShaderInfoLog)(hObject, infoLen, (IntPtr)(&charsWritten), (IntPtr)infoLog);
                        // Stops at the first null byte of the log.
                        str = Marshal.PtrToStringAnsi((IntPtr)infoLog);
                    }

                // Same line sorting as CreateProgram: the lowercase "error" test shows a message
                // box and logs an error, "warning" logs a warning, everything else logs as info.
                foreach (string line in str.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.Contains("error"))
                    {
                        System.Windows.Forms.MessageBox.Show("Shader compile error\n" + line);
                        Log.Error(line);
                    }
                    else if (line.Contains("warning"))
                        Log.Warning(line);
                    else
                        Log.Info(line);
                }

                // A failed shader is deleted after its log has been written, and the caller gets
                // 0.
                if (compiled == 0)
                {
                    DeleteShader(hObject);
                    return 0;
                }
            }
            // Reached both after success and, with 0, from the early returns; a nonzero name is
            // owned by the caller.
            return hObject;
        }
        /// <summary>
        /// Makes a program current for drawing; 0 leaves no program in use.
        /// </summary>
        public static void UseProgram(uint program)
        {
            if (pglUseProgram == null) return;
            pglUseProgram(program);
        }
        /// <summary>
        /// Returns the uniform's location, -1 from GL when the name is not an active uniform, and 0
        /// when the entry point is missing.
        /// </summary>
        public static int GetUniformLocation(uint program, string name)
        {
            if (pglGetUniformLocation == null) return 0;
            // GL reads the name only during the call, so the copy is freed right after.
            IntPtr n = Marshal.StringToHGlobalAnsi(name);
            // Uniforms of the program can also be looked up before it is made current with
            // UseProgram.
            int l = pglGetUniformLocation(program, n);
            Marshal.FreeHGlobal(n);
            return l;

        }
        /// <summary>
        /// Uniform setters act on the program current through UseProgram; a location of -1 is
        /// ignored by GL.
        /// </summary>
        public static void Uniform2f(int location, float v0, float v1)
        {
            if (pglUniform2f == null) return;
            pglUniform2f(location, v0, v1);
        }
        /// <summary>
        /// Narrows each component to float before the call.
        /// </summary>
        public static void UniformVec2(int location, Vec2 v)
        {
            if (pglUniform2f == null) return;
            pglUniform2f(location, (float)v.x, (float)v.y);
        }
        public static void Uniform3f(int location, float v0, float v1, float v2)
        {
            if (pglUniform3f == null) return;
            pglUniform3f(location, v0, v1, v2);
        }
        /// <summary>
        /// Same as UniformVec2 with three components.
        /// </summary>
        public static void UniformVec3(int location, Vec3 v)
        {
            if (pglUniform3f == null) return;
            pglUniform3f(location, (float)v.x, (float)v.y, (float)v.z);
        }
        public static void Uniform1f(int location, float v0)
        {
            if (pglUniform1f == null) return;
            pglUniform1f(location, v0);
        }
        public static void Uniform1i(int location, int v0)
        {
            if (pglUniform1i == null) return;
            pglUniform1i(location, v0);
        }


        /// <summary>
        /// Converts one Mat4 to 16 floats and sends it to the uniform at location in the current
        /// program.
        /// </summary>
        public static unsafe void UniformMatrix(int location, Mat4 mat)
        {
            if (pglUniformMatrix4fv == null) return;
            // 64 bytes on the stack, released when the method returns, after GL has copied the
            // values.
            float* m = stackalloc float[16];
            // Fields are stored in the order _11, _12, _13, _14, _21, ... With transpose 0, GL
            // reads this array column by column, so _11.._14 become the first column of the GLSL
            // matrix.
            m[0] = (float)mat._11;
            m[1] = (float)mat._12;
            m[2] = (float)mat._13;
            m[3] = (float)mat._14;
            m[4] = (float)mat._21;
            m[5] = (float)mat._22;
            m[6] = (float)mat._23;
            m[7] = (float)mat._24;
            m[8] = (float)mat._31;
            m[9] = (float)mat._32;
            m[10] = (float)mat._33;
            m[11] = (float)mat._34;
            m[12] = (float)mat._41;
            m[13] = (float)mat._42;
            m[14] = (float)mat._43;
            m[15] = (float)mat._44;

            // count 1 and transpose 0.
            pglUniformMatrix4fv(location, 1, 0, (IntPtr)m);
        }
        /// <summary>
        /// Sends an array of matrices to a mat4 array uniform starting at location, using the same
        /// element order as UniformMatrix.
        /// </summary>
        public static unsafe void UniformMatrices(int location, Mat4[] mats)
        {
            if (pglUniformMatrix4fv == null) return;

            // 16 floats per matrix on the stack; e.g. 64 matrices take 1024 floats, 4 KB. An empty
            // array allocates nothing and sends a count of 0.
            float* matrix = stackalloc float[16 * mats.Length];
            for (int m = 0; m < mats.Length; m++)
            {
                Mat4 mat = mats[m];
                // Matrix m starts at float m * 16, so the second matrix starts at index 16.
                float* buff = matrix + m * 16;
                buff[0] = (float)mat._11;
                buff[1] = (float)mat._12;
                buff[2] = (float)mat._13;
                buff[3] = (float)mat._14;
                buff[4] = (float)mat._21;
                buff[5] = (float)mat._22;
                buff[6] = (float)mat._23;
                buff[7] = (float)mat._24;
                buff[8] = (float)mat._31;
                buff[9] = (float)mat._32;
                buff[10] = (float)mat._33;
                buff[11] = (float)mat._34;
                buff[12] = (float)mat._41;
                buff[13] = (float)mat._42;
                buff[14] = (float)mat._43;
                buff[15] = (float)mat._44;
            }
            // Sends all matrices in one call with count mats.Length.
            pglUniformMatrix4fv(location, mats.Length, 0, (IntPtr)(matrix));
        }
        /// <summary>
        /// Selects the unit that texture calls affect; pass TEXTURE0 + unit.
        /// </summary>
        public static void ActiveTexture(uint texture)
        {
            if (pglActiveTexture == null) return;
            pglActiveTexture(texture);
        }
        /// <summary>
        /// Assigns a name to an attribute index; GL applies it at the program's next link, so it
        /// has to precede linking to affect that link.
        /// </summary>
        public static void BindAttribLocation(uint program, uint index, string name)
        {
            if (pglBindAttribLocation == null) return;
            // Temporary ANSI copy of the name, freed right after the call.
            IntPtr p = Marshal.StringToHGlobalAnsi(name);
            pglBindAttribLocation(program, index, p);
            Marshal.FreeHGlobal(p);
        }
        /// <summary>
        /// Returns the attribute index, or -1 both when GL does not find the name and when the
        /// entry point is missing.
        /// </summary>
        public static int GetAttribLocation(uint program, string name)
        {
            if (pglGetAttribLocation == null) return -1;
            IntPtr n = Marshal.StringToHGlobalAnsi(name);
            int l = pglGetAttribLocation(program, n);
            Marshal.FreeHGlobal(n);
            return l;

        }
        /// <summary>
        /// Attribute array enables act on the bound vertex array object when one is bound.
        /// </summary>
        public static void DisableVertexAttribArray(uint index)
        {
            if (pglDisableVertexAttribArray == null) return;
            pglDisableVertexAttribArray(index);
        }
        public static void EnableVertexAttribArray(uint index)
        {
            if (pglEnableVertexAttribArray == null) return;
            pglEnableVertexAttribArray(index);
        }
        /// <summary>
        /// Binds a buffer to ARRAY_BUFFER or ELEMENT_ARRAY_BUFFER; 0 unbinds, and later pointer
        /// calls read client memory again.
        /// </summary>
        public static void BindBuffer(uint target, uint buffer)
        {
            if (pglBindBuffer == null) return;
            pglBindBuffer(target, buffer);
        }
        /// <summary>
        /// Deletes n buffer names read from buffers, then drops one bufferIDs entry per name.
        /// </summary>
        public static unsafe void DeleteBuffers(int n, IntPtr buffers)
        {
            if (pglDeleteBuffers == null) return;
            // GL deletion comes first; the names are read again below, so the memory at buffers
            // must still hold them.
            pglDeleteBuffers(n, buffers);
            // Bookkeeping runs under the shared lock so concurrent GenBuffers or DeleteBuffers
            // calls do not change the list at the same time.
            using (bufferIDsCrit.Lock)
            {
                // Names are read as ints, the same type bufferowner.id uses.
                int* idb = (int*)buffers;
                for (int i = 0; i < n; i++)
                {
                    // Removes the first entry with a matching id; a name with no entry removes
                    // nothing, and a name listed twice loses one entry.
                    foreach (bufferowner b in gl.bufferIDs)
                    {
                        if (b.id == idb[i])
                        {
                            // The break right after Remove is required: continuing the foreach
                            // after changing the list would throw InvalidOperationException.
                            gl.bufferIDs.Remove(b);
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Creates n buffer names into buffers and records each one in bufferIDs with the owner
        /// label who; when the entry point is missing, nothing is created or recorded.
        /// </summary>
        public static unsafe void GenBuffers(int n, IntPtr buffers,string who)
        {
            if (pglGenBuffers == null) return;
            // GL fills the array first; the loop below reads the names it wrote, so buffers must
            // point at room for n ints.
            pglGenBuffers(n, buffers);
            using (bufferIDsCrit.Lock)
            {
                // Reads the names GL just wrote.
                int* idb = (int*)buffers;
                for (int i = 0; i < n; i++)
                {
                    // Entries are appended without a check for an existing entry with the same id.
                    bufferowner o= new bufferowner() { id = idb[i],who=who };
                    gl.bufferIDs.Add(o);
                }
            }
        }
        /// <summary>
        /// Allocates and fills the buffer bound to target; size in bytes, e.g. 100 vertices of 3
        /// floats is 1200 bytes.
        /// </summary>
        public static void BufferData(uint target, int size, IntPtr data, uint usage)
        {
            if (pglBufferData == null) return;
            pglBufferData(target, size, data, usage);
        }
        /// <summary>
        /// Overwrites size bytes starting at offset in the bound buffer; the range must lie within
        /// the size given to BufferData.
        /// </summary>
        public static void BufferSubData(uint target, int offset, int size, IntPtr data)
        {
            if (pglBufferSubData == null) return;
            pglBufferSubData(target, offset, size, data);
        }
        /// <summary>
        /// Binds a vertex array object; 0 unbinds it.
        /// </summary>
        public static void BindVertexArray(uint array)
        {
            if (pglBindVertexArray == null) return;
            pglBindVertexArray(array);
        }
        /// <summary>
        /// Deletes n vertex array names read from the array.
        /// </summary>
        public static void DeleteVertexArrays(int n, IntPtr arrays)
        {
            if (pglDeleteVertexArrays == null) return;
            pglDeleteVertexArrays(n, arrays);
        }
        /// <summary>
        /// Writes n new vertex array names into the array.
        /// </summary>
        public static void GenVertexArrays(int n, IntPtr arrays)
        {
            if (pglGenVertexArrays == null) return;
            pglGenVertexArrays(n, arrays);
        }
        /// <summary>
        /// Describes attribute index in the bound ARRAY_BUFFER; pointer is a byte offset into it,
        /// and normalized is (byte)TRUE to map integers onto [0, 1] or [-1, 1].
        /// </summary>
        public static void VertexAttribPointer(uint index, int size, uint type, byte normalized, int stride, IntPtr pointer)
        {
            if (pglVertexAttribPointer == null) return;
            pglVertexAttribPointer(index, size, type, normalized, stride, pointer);
        }

        #endregion

        #region convenience functions
        /// <summary>
        /// Color4 overload of the ClearColor import; components are narrowed to float.
        /// </summary>
        public static void ClearColor(Color4 clr)
        {
            ClearColor((float)clr.r, (float)clr.g, (float)clr.b, (float)clr.a);
        }
        /// <summary>
        /// Sets a clip plane from a Plane3, using n as a, b, c and d as the fourth coefficient;
        /// points where a*x + b*y + c*z + d &gt;= 0 are kept.
        /// </summary>
        public static unsafe void ClipPlane(uint plane, Plane3 p)
        {
            // GL copies the 4 doubles during the call, so stack memory is enough; the plane is
            // taken in the current model-view space.
            double* coef = stackalloc double[4];
            coef[0] = p.n.x;
            coef[1] = p.n.y;
            coef[2] = p.n.z;
            coef[3] = p.d;
            ClipPlane(plane, (IntPtr)coef);
        }
        /// <summary>
        /// Sets the current color in double precision without narrowing.
        /// </summary>
        public static void Color(Color4 clr)
        {
            Color4d(clr.r, clr.g, clr.b, clr.a);
        }
        /// <summary>
        /// Returns the GL text for VENDOR, RENDERER, VERSION, EXTENSIONS or
        /// SHADING_LANGUAGE_VERSION, or null when GL returns a null pointer, e.g. with no current
        /// context.
        /// </summary>
        public static string GetString(uint name)
        {
            return Marshal.PtrToStringAnsi(gl._GetString(name));
        }
        /// <summary>
        /// Pins the array for the call; it must hold as many floats as pname needs, e.g. 4 for
        /// LIGHT_MODEL_AMBIENT.
        /// </summary>
        public static unsafe void LightModel(uint pname, float[] someParams)
        {
            fixed (float* f = someParams)
                LightModelfv(pname, (IntPtr)f);

        }
        /// <summary>
        /// Pins the array for the call; POSITION and the color parameters need 4 floats.
        /// </summary>
        public static unsafe void Lightf(uint light, uint pname, float[] vals)
        {
            fixed (float* p = vals)
                Lightfv(light, pname, (IntPtr)p);
        }
        /// <summary>
        /// Sends a Color4 as the 4 floats r, g, b, a for a color parameter such as DIFFUSE.
        /// </summary>
        public static unsafe void Lightf(uint light, uint pname, Color4 clr)
        {
            float* p = stackalloc float[4];
            p[0] = (float)clr.r;
            p[1] = (float)clr.g;
            p[2] = (float)clr.b;
            p[3] = (float)clr.a;
            Lightfv(light, pname, (IntPtr)p);
        }
        /// <summary>
        /// Same as the Color4 light overload, for material color parameters on face.
        /// </summary>
        public static unsafe void Materialf(uint face, uint pname, Color4 clr)
        {
            float* p = stackalloc float[4];
            p[0] = (float)clr.r;
            p[1] = (float)clr.g;
            p[2] = (float)clr.b;
            p[3] = (float)clr.a;
            Materialfv(face, pname, (IntPtr)p);
        }
        /// <summary>
        /// Multiplies the current matrix by a Mat4, sending the fields in the same order as
        /// UniformMatrix, so _11.._14 become the first column; each call allocates a new 16-element
        /// array.
        /// </summary>
        public static void MultMatrix(Mat4 m)
        {
            MultMatrixd(new double[]{
                m._11, m._12, m._13, m._14,
                m._21, m._22, m._23, m._24,
                m._31, m._32, m._33, m._34,
                m._41, m._42, m._43, m._44});
        }
        /// <summary>
        /// Sets the current normal in double precision.
        /// </summary>
        public static void Normal(Vec3 n)
        {
            Normal3d(n.x, n.y, n.z);
        }
        /// <summary>
        /// Sets 2D texture coordinates in double precision.
        /// </summary>
        public static void TexCoord(Vec2 t)
        {
            TexCoord2d(t.x, t.y);
        }
        /// <summary>
        /// Pins the array for the call; TEXTURE_ENV_COLOR needs 4 floats.
        /// </summary>
        public static unsafe void TexEnvfv(uint target, uint pname, float[] someParams)
        {
            fixed (float* f = someParams)
                TexEnvfv(target, pname, (IntPtr)f);
        }
        /// <summary>
        /// Lets uint enum constants be passed; the cast selects the int import overload, where
        /// calling with a uint would pick this method again.
        /// </summary>
        public static void TexEnvi(uint target, uint pname, uint param)
        {
            TexEnvi(target, pname, (int)param);
        }
        /// <summary>
        /// Same as the TexEnvi helper, e.g. TexParameteri(TEXTURE_2D, TEXTURE_MIN_FILTER, LINEAR).
        /// </summary>
        public static void TexParameteri(uint target, uint pname, uint param)
        {
            TexParameteri(target, pname, (int)param);
        }
        /// <summary>
        /// Translates by a Vec3 in double precision.
        /// </summary>
        public static void Translate(Vec3 v)
        {
            Translated(v.x, v.y, v.z);
        }
        /// <summary>
        /// Emits a 3D vertex in double precision.
        /// </summary>
        public static void Vertex(Vec3 v)
        {
            Vertex3d(v.x, v.y, v.z);
        }
        /// <summary>
        /// Emits a 2D vertex; GL sets z to 0 and w to 1.
        /// </summary>
        public static void Vertex(Vec2 v)
        {
            Vertex2d(v.x, v.y);
        }
        /// <summary>
        /// Vec3 overload of the uLookAt import; passing nine doubles selects the import.
        /// </summary>
        public static void uLookAt(Vec3 eye, Vec3 center, Vec3 up)
        {
            uLookAt(eye.x, eye.y, eye.z, center.x, center.y, center.z, up.x, up.y, up.z);
        }
        #endregion
    }
}
