namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// A vibrato bank owned by the database manager; the wrapper does not destroy it.
    /// </summary>
    public sealed class VibratoBank
    {
        public static explicit operator System.IntPtr(VibratoBank obj)
        {
            return obj._cppObjPtr;
        }

        System.IntPtr _cppObjPtr = System.IntPtr.Zero;

        internal VibratoBank(System.IntPtr pVibratoBank)
        {
            _cppObjPtr = pVibratoBank;
        }
    }
}
