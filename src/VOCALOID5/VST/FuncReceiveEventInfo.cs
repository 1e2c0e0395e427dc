/*
 * Internal callback that receives one VocVstiEventInfo and is hidden from COM.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VOCALOID5.VST
{
    [ComVisible(false)]
    internal delegate void FuncReceiveEventInfo(VocVstiEventInfo info);
}
