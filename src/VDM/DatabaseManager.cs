/*
 * Wraps a native database-manager handle from the "vdm" library and exposes lookups of voice
 * banks, vibrato banks, DVQM databases and XSynth groups. Each accessor passes the stored pointer
 * to a Cdecl native function. For object results it wraps a non-zero pointer in a new managed
 * wrapper, or returns null for zero. Counts come back as native size_t and are widened to ulong.
 * The higher-level helpers loop from zero to those counts, call the index lookups, and filter or
 * sort the results. This object owns the handle and releases it through the native destroy call
 * from Dispose or the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    public sealed class DatabaseManager : IDisposable
    {
        /// <summary>
        /// This native check takes a raw manager pointer. Its bool result is marshalled as a single
        /// byte (U1) rather than the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VDM_hasDatabaseManager(
          System.IntPtr manager);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern void VDM_DatabaseManager_destroy(
          System.IntPtr manager);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DatabaseManager_appID(
          System.IntPtr manager);

        /// <summary>
        /// Native size_t counts map to UIntPtr, so their width follows the process bitness.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern UIntPtr VDM_DatabaseManager_numVoiceBanks(
          System.IntPtr manager);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DatabaseManager_defaultVoiceBank(
          System.IntPtr manager);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr
        VDM_DatabaseManager_voiceBankByIndex(
          System.IntPtr manager,
          UIntPtr size_t_index);

        /// <summary>
        /// compID is marshalled as a null-terminated UTF-16 string.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr
        VDM_DatabaseManager_voiceBankByCompID(
          System.IntPtr manager,
          [In, MarshalAs(UnmanagedType.LPWStr)] string compID);

        /// <summary>
        /// Looks up a voice bank by the two integers bs and pc. GetAvailableVoiceBank calls it with
        /// pc set to 0.
        /// </summary>
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr
        VDM_DatabaseManager_voiceBankByBSPC(System.IntPtr manager, Int32 bs, Int32 pc);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern UIntPtr VDM_DatabaseManager_numVibratoBanks(System.IntPtr manager);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DatabaseManager_vibratoBank(
          System.IntPtr manager,
          UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern UIntPtr VDM_DatabaseManager_numDvqmDBs(System.IntPtr manager);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DatabaseManager_dvqmDBByIndex(
          System.IntPtr manager,
          UIntPtr size_t_index);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DatabaseManager_dvqmDBByID(
          System.IntPtr manager, Int32 id);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern UIntPtr VDM_DatabaseManager_numXSynthGroups(
          System.IntPtr manager);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_DatabaseManager_xsynthGroup(
          System.IntPtr manager,
          UIntPtr size_t_index);


        /// <summary>
        /// Exposes the raw native pointer so other wrappers, such as
        /// DatabaseManagerIF.HasDatabaseManager, can pass it to native calls. After Dispose it
        /// yields IntPtr.Zero.
        /// </summary>
        public static explicit operator System.IntPtr(DatabaseManager obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Native handle owned by this wrapper. The constructor sets it once, and it is reset to
        /// zero when the native object is destroyed.
        /// </summary>
        System.IntPtr _cppObjPtr = System.IntPtr.Zero;
        
        /// <summary>
        /// Only code in this assembly can create instances. A zero pointer is rejected with
        /// ArgumentException, so every constructed wrapper starts with a non-zero handle.
        /// </summary>
        internal DatabaseManager(System.IntPtr pDatabaseManager)
        {
            if (pDatabaseManager == System.IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            _cppObjPtr = pDatabaseManager;
        }

        /// <summary>
        /// Destroys the native object and clears the handle. It then suppresses the finalizer so
        /// the destroy call is not issued a second time for this instance.
        /// </summary>
        public void Dispose()
        {
            DatabaseManager.VDM_DatabaseManager_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer path for wrappers that were never disposed; it releases the native object the
        /// same way Dispose does.
        /// </summary>
        ~DatabaseManager()
        {
            DatabaseManager.VDM_DatabaseManager_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
        }

        public string AppID
        {
            get
            {
                // The native call returns a pointer to UTF-16 text, which is copied into a managed
                // string. The pointer itself is not freed here.
                System.IntPtr utf16 = DatabaseManager.VDM_DatabaseManager_appID(_cppObjPtr);
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(utf16);
            }
        }

        public ulong NumVoiceBanks
        {
            get
            {
                UIntPtr ret = DatabaseManager.VDM_DatabaseManager_numVoiceBanks(_cppObjPtr);
                // In a 32-bit process UIntPtr holds 32 bits, so ToUInt32 is used there. Either way
                // the value widens to ulong, e.g. a native count of 3 returns 3.
                if (UIntPtr.Size == 4)
                {
                    return ret.ToUInt32();
                }
                else
                {
                    return ret.ToUInt64();
                }
            }
        }

        public VoiceBank DefaultVoiceBank
        {
            get
            {
                // A zero pointer means there is no default bank and yields null instead of a
                // wrapper.
                System.IntPtr ret = DatabaseManager.VDM_DatabaseManager_defaultVoiceBank(_cppObjPtr);
                if (ret != IntPtr.Zero)
                {
                    return new VoiceBank(ret);
                }
                return null;
            }
        }
        
        /// <summary>
        /// Same size_t-to-ulong widening as NumVoiceBanks; the two count properties below repeat
        /// it.
        /// </summary>
        public ulong NumVibratoBanks
        {
            get
            {
                UIntPtr ret = DatabaseManager.VDM_DatabaseManager_numVibratoBanks(_cppObjPtr);
                if (UIntPtr.Size == 4)
                {
                    return ret.ToUInt32();
                }
                else
                {
                    return ret.ToUInt64();
                }
            }
        }

        public ulong NumDvqmDBs
        {
            get
            {
                UIntPtr ret = DatabaseManager.VDM_DatabaseManager_numDvqmDBs(_cppObjPtr);
                if (UIntPtr.Size == 4)
                {
                    return ret.ToUInt32();
                }
                else
                {
                    return ret.ToUInt64();
                }
            }
        }

        public ulong NumXSynthGroups
        {
            get
            {
                UIntPtr ret = DatabaseManager.VDM_DatabaseManager_numXSynthGroups(_cppObjPtr);
                if (UIntPtr.Size == 4)
                {
                    return ret.ToUInt32();
                }
                else
                {
                    return ret.ToUInt64();
                }
            }
        }

        /// <summary>
        /// Ignores this instance and asks the native library about the passed manager's pointer. A
        /// null argument returns false without a native call.
        /// </summary>
        public bool HasDatabaseManager(DatabaseManager manager)
        {
            if (manager == null)
            {
                return false;
            }
            return DatabaseManager.VDM_hasDatabaseManager(manager._cppObjPtr);
        }

        public VoiceBank GetVoiceBankByIndex(ulong index)
        {
            // The ulong index is cast to UIntPtr. Each call creates a new VoiceBank wrapper around
            // the returned pointer, so two calls for the same index give distinct managed objects.
            System.IntPtr ret = DatabaseManager.VDM_DatabaseManager_voiceBankByIndex(_cppObjPtr, (UIntPtr)index);
            if (ret != IntPtr.Zero)
            {
                return new VoiceBank(ret);
            }
            return null;
        }

        public VoiceBank GetVoiceBankByCompID(string compID)
        {
            // A component ID the native side does not know returns a zero pointer, which becomes
            // null here.
            System.IntPtr ret = DatabaseManager.VDM_DatabaseManager_voiceBankByCompID(_cppObjPtr, compID);
            if (ret != IntPtr.Zero)
            {
                return new VoiceBank(ret);
            }
            return null;
        }

        public VoiceBank GetVoiceBankByBSPC(int bs, int pc)
        {
            System.IntPtr ret = DatabaseManager.VDM_DatabaseManager_voiceBankByBSPC(_cppObjPtr, bs, pc);
            if (ret != IntPtr.Zero)
            {
                return new VoiceBank(ret);
            }
            return null;
        }
        
        public VibratoBank GetVibratoBank(ulong index)
        {
            System.IntPtr ret = DatabaseManager.VDM_DatabaseManager_vibratoBank(_cppObjPtr, (UIntPtr)index);
            if (ret != IntPtr.Zero)
            {
                return new VibratoBank(ret);
            }
            return null;
        }
        
        /// <summary>
        /// The index lookups here and below follow the same pattern: the index is cast to UIntPtr,
        /// and a zero pointer becomes null.
        /// </summary>
        public DvqmDB GetDvqmDBByIndex(ulong index)
        {
            System.IntPtr ret = DatabaseManager.VDM_DatabaseManager_dvqmDBByIndex(_cppObjPtr, (UIntPtr)index);
            if (ret != IntPtr.Zero)
            {
                return new DvqmDB(ret);
            }
            return null;
        }

        public DvqmDB GetDvqmDBByID(int id)
        {
            System.IntPtr ret = DatabaseManager.VDM_DatabaseManager_dvqmDBByID(_cppObjPtr, id);
            if (ret != IntPtr.Zero)
            {
                return new DvqmDB(ret);
            }
            return null;
        }

        public XSynthGroup GetXSynthGroup(ulong index)
        {
            System.IntPtr ret = DatabaseManager.VDM_DatabaseManager_xsynthGroup(_cppObjPtr, (UIntPtr)index);
            if (ret != IntPtr.Zero)
            {
                return new XSynthGroup(ret);
            }
            return null;
        }

        /// <summary>
        /// Resolves a component ID to the voice bank's Name. Null or empty IDs, unknown IDs and a
        /// null name all give an empty string rather than null.
        /// </summary>
        public string GetSingerName(string compID)
        {
            if (string.IsNullOrEmpty(compID))
            {
                return "";
            }
            return GetVoiceBankByCompID(compID)?.Name ?? "";
        }

        /// <summary>
        /// Collects the DVQM databases usable with vbCompID. Databases that list no voice bank IDs
        /// are added unconditionally. Others are added once for each listed ID equal to vbCompID
        /// under culture-sensitive CompareTo. NumDvqmDBs is re-read on every loop test, so each
        /// iteration makes a native count call.
        /// </summary>
        public List<DvqmDB> GetDvqmDBList(string vbCompID)
        {
            List<DvqmDB> list = new List<DvqmDB>();
            for (ulong i = 0; i < NumDvqmDBs; i++)
            {
                DvqmDB dvqmDB = GetDvqmDBByIndex(i);
                if (dvqmDB != null)
                {
                    ulong num = dvqmDB.NumVoiceBankIDs;
                    // A database with zero voice bank IDs is treated as shared by all banks and
                    // skips the ID comparison.
                    if (num == 0u)
                    {
                        list.Add(dvqmDB);
                        continue;
                    }
                    for (ulong j = 0uL; j < num; j++)
                    {
                        string voiceBankID = dvqmDB.GetVoiceBankID(j);
                        if (vbCompID.CompareTo(voiceBankID) == 0)
                        {
                            list.Add(dvqmDB);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the distinct LangID values of all voice banks in index order, e.g. banks with
        /// LangID 0, 1, 0 give [0, 1]. If any index in range yields no bank, the whole result is
        /// null.
        /// </summary>
        public List<int> GetAvailableBSList()
        {
            List<int> list = new List<int>();
            for (ulong num = 0uL; num < NumVoiceBanks; num++)
            {
                VoiceBank voiceBankByIndex = GetVoiceBankByIndex(num);
                if (voiceBankByIndex == null)
                {
                    return null;
                }

                if (!list.Contains(voiceBankByIndex.LangID))
                {
                    list.Add(voiceBankByIndex.LangID);
                }
            }

            return list;
        }

        /// <summary>
        /// Resolves compID through the fallback chain in GetAvailableVoiceBank and returns the
        /// chosen bank's CompID. This may differ from the input when a fallback bank was picked.
        /// </summary>
        public string GetAvailableCompID(string compID, int bs)
        {
            if (string.IsNullOrEmpty(compID))
            {
                return null;
            }
            return GetAvailableVoiceBank(compID, bs)?.CompID;
        }

        /// <summary>
        /// Builds the DVQM properties for compID. isAttack is passed through to choose which
        /// property set of each database is counted and read.
        /// </summary>
        public List<DvqmProperty> GetAvailableDvqmPropertyList(string compID, bool isAttack)
        {
            if (string.IsNullOrEmpty(compID))
            {
                return null;
            }
            List<DvqmProperty> list = new List<DvqmProperty>();
            List<DvqmDB> list2 = new List<DvqmDB>();
            // The first pass splits the databases. Those with no voice bank IDs add their
            // properties straight to list, while those whose IDs include compID are queued in
            // list2.
            for (ulong i = 0uL; i < NumDvqmDBs; i++)
            {
                DvqmDB dvqmDBByIndex = GetDvqmDBByIndex(i);
                if (dvqmDBByIndex == null)
                {
                    continue;
                }

                ulong numVoiceBankIDs = dvqmDBByIndex.NumVoiceBankIDs;
                if (numVoiceBankIDs == 0uL)
                {
                    for (ulong j = 0uL; j < dvqmDBByIndex.NumDvqmProperties(isAttack); j++)
                    {
                        DvqmProperty dvqmPropertyByIndex = dvqmDBByIndex.GetDvqmPropertyByIndex(isAttack, j);
                        if (dvqmPropertyByIndex != null)
                        {
                            list.Add(dvqmPropertyByIndex);
                        }
                    }
                    continue;
                }

                for (ulong j = 0uL; j < numVoiceBankIDs; j++)
                {
                    string voiceBankID = dvqmDBByIndex.GetVoiceBankID(j);
                    if (compID.CompareTo(voiceBankID) == 0)
                    {
                        // A database is queued once per matching ID entry, so a repeated ID in its
                        // list queues it more than once.
                        list2.Add(dvqmDBByIndex);
                    }
                }
            }

            // Bank-specific databases are ordered by the singer name of their first voice bank ID,
            // compared ordinally and case-insensitively. A null entry compares equal to anything.
            list2.Sort((DvqmDB a, DvqmDB b) => (a == null || b == null) ? 0 : string.Compare(GetSingerName(a.GetVoiceBankID(0uL)), GetSingerName(b.GetVoiceBankID(0uL)), StringComparison.OrdinalIgnoreCase));
            List<DvqmProperty> list3 = new List<DvqmProperty>();
            for (int num2 = 0; num2 < list2.Count; num2++)
            {
                DvqmDB dvqmDB = list2[num2];
                if (dvqmDB == null)
                {
                    continue;
                }

                ulong num3 = dvqmDB.NumDvqmProperties(isAttack);
                for (ulong num4 = 0uL; num4 < num3; num4++)
                {
                    DvqmProperty dvqmPropertyByIndex2 = dvqmDB.GetDvqmPropertyByIndex(isAttack, num4);
                    // Properties whose keyword at index 1 is "Hidden_DVQM" are left out of the
                    // bank-specific list; properties from shared databases are not filtered this
                    // way.
                    if (dvqmPropertyByIndex2 != null && !(dvqmPropertyByIndex2.GetKeyword(1uL) == "Hidden_DVQM"))
                    {
                        list3.Add(dvqmPropertyByIndex2);
                    }
                }
            }

            // Both lists are sorted by the level name at index 0, ordinally and
            // case-insensitively. List.Sort is not stable, so entries with equal names may change
            // order.
            list3.Sort((DvqmProperty a, DvqmProperty b) => string.Compare(a.GetLevelName(0uL), b.GetLevelName(0uL), StringComparison.OrdinalIgnoreCase));
            list.Sort((DvqmProperty a, DvqmProperty b) => string.Compare(a.GetLevelName(0uL), b.GetLevelName(0uL), StringComparison.OrdinalIgnoreCase));
            // Bank-specific properties come first, then shared ones, e.g. bank-specific [B, a] and
            // shared [c] become [a, B, c].
            list3.AddRange(list);
            // An empty combined result is reported as null rather than an empty list.
            if (list3.Count != 0)
            {
                return list3;
            }

            return null;
        }

        /// <summary>
        /// Returns the first XSynth group whose HasCompID accepts the bank's CompID. A null bank,
        /// an empty CompID, a failed group listing, or a null group met before a match all give
        /// null.
        /// </summary>
        public XSynthGroup GetAvailableXSynthGroup(VoiceBank voiceBank)
        {
            string text = voiceBank?.CompID;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            List<XSynthGroup> allXSynthGroupList = GetAllXSynthGroupList();
            if (allXSynthGroupList == null)
            {
                return null;
            }

            foreach (XSynthGroup item in allXSynthGroupList)
            {
                if (item == null)
                {
                    return null;
                }

                if (item.HasCompID(text))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads every XSynth group by index. If any index returns no group, the whole list is
        /// null, which GetAvailableXSynthGroup turns into a null result.
        /// </summary>
        List<XSynthGroup> GetAllXSynthGroupList()
        {
            List<XSynthGroup> list = new List<XSynthGroup>();
            for (ulong num = 0uL; num < NumXSynthGroups; num++)
            {
                XSynthGroup xSynthGroup = GetXSynthGroup(num);
                if (xSynthGroup == null)
                {
                    return null;
                }

                list.Add(xSynthGroup);
            }

            return list;
        }

        /// <summary>
        /// Fallback chain: the exact component ID first, then the bank for bs with pc 0, then the
        /// default bank. It returns null only when all three are missing.
        /// </summary>
        VoiceBank GetAvailableVoiceBank(string compID, int bs)
        {
            if (string.IsNullOrEmpty(compID))
            {
                return null;
            }

            VoiceBank voiceBank = GetVoiceBankByCompID(compID);
            if (voiceBank != null)
            {
                return voiceBank;
            }

            voiceBank = GetVoiceBankByBSPC(bs, 0);
            if (voiceBank != null)
            {
                return voiceBank;
            }

            voiceBank = DefaultVoiceBank;
            if (voiceBank != null)
            {
                return voiceBank;
            }

            return null;
        }
    }
}
