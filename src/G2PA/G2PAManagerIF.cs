using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.G2PA
{
    public class G2PAManagerIF
    {
        [DllImport("g2pa", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_G2PA_CreateManager(G2PAManagerLangID langID,
            [In, MarshalAs(UnmanagedType.LPWStr)] string dirPath);

        /// <summary>
        /// Null when the engine gives no manager for the language (e.g. NUL).
        /// </summary>
        public G2PAManager CreateManager(G2PAManagerLangID langID, string dirPath)
        {
            IntPtr pG2PAManager = VIS_G2PA_CreateManager(langID, dirPath);
            if (pG2PAManager == IntPtr.Zero) return null;
            return new G2PAManager(pG2PAManager);
        }
    }
}
