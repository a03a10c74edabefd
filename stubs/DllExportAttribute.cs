// Stand-in for the DllExport attribute of the native-export post-build step (it rewrites the
// marked static methods into unmanaged exports). That step cannot run here, so the attribute only
// marks the entry points; callers reach them as public static methods (see examples/).
namespace System.Runtime.InteropServices
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class DllExportAttribute : Attribute
    {
        public CallingConvention CallingConvention { get; set; }
    }
}
