// Stand-in for the runtime Unity ships (Mono), which offers the Windows code pages (e.g. 1252, which
// GameUtil.DecodeNonAsciiString reads names with); .NET offers them once their provider is registered,
// done here when the engine's assembly loads.
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    internal static class CodePages
    {
        [ModuleInitializer]
        internal static void Register()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
