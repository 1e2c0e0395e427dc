/*
 * Wraps a native MIDI part object and layers part-level editing helpers on top of it. Almost every
 * member passes the stored native pointer _cppObjPtr to a Cdecl entry point in the "vsm" library.
 * Returned native pointers become new wrapper objects on each access, or null when the pointer is
 * zero. The helpers combine these calls: NormalizeNotes spaces notes in time using millisecond
 * values from the owning sequence. SetVoiceBankAndDefaultStyle sets the voice bank, then applies
 * that bank's default style (name, MIDI effects, audio effects), and only then revalidates each
 * note's DVQM settings, because that check looks up databases by the current VoiceBankID.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Newtonsoft.Json;

using Ralleria.VOCALOID.VSStyle;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VOCALOID5;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// VIS_VSM_WIVSMMidiPartManaged wrapper
    /// </summary>
    public class WIVSMMidiPart : WIVSMPart
    {
		#region DllImports
		/// <summary>
		/// Each entry point takes the native part pointer first. Native bool results are marshalled
		/// as one byte (U1), and strings go in as UTF-16 (LPWStr). Counts and indexes that are
		/// size_t on the native side use UIntPtr, so their width follows the process bitness.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_parent")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_parent(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_duration")]
		private static extern int VIS_VSM_WIVSMMidiPart_duration(IntPtr cppObjPtr);

		/// <summary>
		/// Shared by the Duration setter, which throws on false, and by SetDuration, which returns
		/// the flag.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_setDuration")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_setDuration(IntPtr cppObjPtr, int duration);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_next")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_next(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_prev")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_prev(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_minTickResizable")]
		private static extern int VIS_VSM_WIVSMMidiPart_minTickResizable(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_maxTickResizable")]
		private static extern int VIS_VSM_WIVSMMidiPart_maxTickResizable(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_resizeLeft")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_resizeLeft(IntPtr cppObjPtr, int absPosition);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_styleName")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_styleName(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_setStyleName")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_setStyleName(IntPtr cppObjPtr, [In, MarshalAs(UnmanagedType.LPWStr)] string styleName);

		/// <summary>
		/// Unlike the other count functions, this one is declared to return IntPtr rather than
		/// UIntPtr. NumNotes converts it to ulong.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_numNotes")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_numNotes(IntPtr cppObjPtr);

		/// <summary>
		/// GetNote casts a ulong index to UIntPtr for this parameter.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_note")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_note(IntPtr cppObjPtr, UIntPtr /* size_t */ index);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_hasNote")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_hasNote(IntPtr cppObjPtr, IntPtr pIVSMNote);

		/// <summary>
		/// Both structs are passed by reference as input-only data. relPosition is a tick offset
		/// from the part start.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_insertNote")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_insertNote(IntPtr cppObjPtr, int relPosition, [In] ref VSMNoteEvent noteEvent, [In] ref VSMNoteExpression noteExpression, [In, MarshalAs(UnmanagedType.LPWStr)] string lyric, [In, MarshalAs(UnmanagedType.LPWStr)] string phonemes, [MarshalAs(UnmanagedType.U1)] bool isValidPhonemes);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_duplicateNote")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_duplicateNote(IntPtr cppObjPtr, int relPosition, IntPtr pIVSMNote);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_removeNote")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_removeNote(IntPtr cppObjPtr, IntPtr pIVSMNote);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_moveNote")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_moveNote(IntPtr cppObjPtr, int relPosition, IntPtr note);

		/// <summary>
		/// The min, max and default data functions fill their out struct; the managed wrappers
		/// return that struct by value.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_minNoteData")]
		private static extern void VIS_VSM_WIVSMMidiPart_minNoteData(IntPtr cppObjPtr, out VSMNoteEvent noteEvent);

		/// <summary>
		/// Unlike the min and default variants, the maximum note data depends on the tick where the
		/// note starts.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_maxNoteData")]
		private static extern void VIS_VSM_WIVSMMidiPart_maxNoteData(IntPtr cppObjPtr, int tickNoteStart, out VSMNoteEvent noteEvent);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_defaultNoteData")]
		private static extern void VIS_VSM_WIVSMMidiPart_defaultNoteData(IntPtr cppObjPtr, out VSMNoteEvent noteEvent);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_minNoteExpressionData")]
		private static extern void VIS_VSM_WIVSMMidiPart_minNoteExpressionData(IntPtr cppObjPtr, out VSMNoteExpression noteExpression);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_maxNoteExpressionData")]
		private static extern void VIS_VSM_WIVSMMidiPart_maxNoteExpressionData(IntPtr cppObjPtr, out VSMNoteExpression noteExpression);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_defaultNoteExpressionData")]
		private static extern void VIS_VSM_WIVSMMidiPart_defaultNoteExpressionData(IntPtr cppObjPtr, out VSMNoteExpression noteExpression);

		/// <summary>
		/// Controllers are counted and indexed separately for each VSMControllerType.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_numController")]
		private static extern UIntPtr VIS_VSM_WIVSMMidiPart_numController(IntPtr cppObjPtr, VSMControllerType type);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_controller")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_controller(IntPtr cppObjPtr, VSMControllerType type, UIntPtr /* size_t */ index);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_hasController")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_hasController(IntPtr cppObjPtr, IntPtr pIVSMMidiController);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_insertController")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_insertController(IntPtr cppObjPtr, int relPosition, VSMControllerType type, int value);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_duplicateController")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_duplicateController(IntPtr cppObjPtr, int relPosition, IntPtr pIVSMMidiController);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_removeController")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_removeController(IntPtr cppObjPtr, IntPtr pIVSMMidiController);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_moveController")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_moveController(IntPtr cppObjPtr, int relPosition, IntPtr pIVSMMidiController);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_minControllerValue")]
		private static extern int VIS_VSM_WIVSMMidiPart_minControllerValue(IntPtr cppObjPtr, VSMControllerType type);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_maxControllerValue")]
		private static extern int VIS_VSM_WIVSMMidiPart_maxControllerValue(IntPtr cppObjPtr, VSMControllerType type);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_defaultControllerValue")]
		private static extern int VIS_VSM_WIVSMMidiPart_defaultControllerValue(IntPtr cppObjPtr, VSMControllerType type);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_renderedFilePath")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_renderedFilePath(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_renderableNoteDuration")]
		private static extern int VIS_VSM_WIVSMMidiPart_renderableNoteDuration(IntPtr cppObjPtr, int tickNoteStart);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_numRenderedScore")]
		private static extern UIntPtr VIS_VSM_WIVSMMidiPart_numRenderedScore(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_renderedScore")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_renderedScore(IntPtr cppObjPtr, UIntPtr /* size_t */ index);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_createPartialRenderer")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_createPartialRenderer(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_destroyPartialRenderer")]
		private static extern void VIS_VSM_WIVSMMidiPart_destroyPartialRenderer(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_renderPartially")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_renderPartially(IntPtr cppObjPtr, int tickStart, int tickEnd);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_renderGuideSound")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_renderGuideSound(IntPtr cppObjPtr, [In] ref VSMNoteEvent noteEvent, [In, MarshalAs(UnmanagedType.LPWStr)] string phonemes);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_numPartialRenderedData")]
		private static extern UIntPtr VIS_VSM_WIVSMMidiPart_numPartialRenderedData(IntPtr cppObjPtr);

		/// <summary>
		/// Receives the native pointers of two managed wrappers created in GetPartialRenderedData,
		/// together with the item index.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_partialRenderedData")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_partialRenderedData(IntPtr cppObjPtr, UIntPtr /* size_t */ index, IntPtr wave, IntPtr score);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_voiceBankID")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_voiceBankID(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_setVoiceBankID")][return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WIVSMMidiPart_setVoiceBankID(IntPtr cppObjPtr, [In, MarshalAs(UnmanagedType.LPWStr)] string compID);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_langID")]
		private static extern int VIS_VSM_WIVSMMidiPart_langID(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_voiceName")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_voiceName(IntPtr cppObjPtr);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_effectManager")]
		private static extern IntPtr VIS_VSM_WIVSMMidiPart_effectManager(IntPtr cppObjPtr);

		/// <summary>
		/// Returns a VSMResult code rather than a bool. Render maps a null path to InvalidArgument
		/// before reaching this call.
		/// </summary>
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VSM_WIVSMMidiPart_render")]
		private static extern VSMResult VIS_VSM_WIVSMMidiPart_render(IntPtr cppObjPtr, [In, MarshalAs(UnmanagedType.LPWStr)] string path);

		#endregion

		#region Property & Operator

		/// <summary>
		/// The end is computed in managed code as start plus duration. For example, a part at tick
		/// 1920 with a duration of 3840 ends at tick 5760.
		/// </summary>
		public override VSMAbsTick AbsEnd
		{
			get {
				return new VSMAbsTick(AbsPosition.Tick + Duration.Tick);
			}
		}

		/// <summary>
		/// Builds a new list on every access by reading the native count and then fetching each
		/// note by index. Each note costs one native call, so callers that loop should read this
		/// once.
		/// </summary>
		public List<WIVSMNote> Notes
		{
			get {
				var list = new List<WIVSMNote>();
				var numNotes = NumNotes;
				// numNotes is read once before the loop, so the loop bound does not change while
				// it runs.
				for(ulong i = 0; i < numNotes; ++i ) {
					list.Add(GetNote(i));
				}
				return list;
			}
		}

		#endregion

		#region ヘルパー関数

		/// <summary>
		/// パート上にあるノートを、ミリ秒単位の時間設定をもとに移動して、発声時間が重ならないように詰める
		/// </summary>
		public bool NormalizeNotes()
		{
			// Millisecond conversion needs the owning sequence's tempo data, so a part with no
			// sequence cannot be normalized.
			if (Sequence == null)
				return false;

			// Tickの原点がパートの先頭位置であることを補正するのに利用する
			var absTickInPart = AbsPosition.Tick;

			// 移動させるノート群とその移動後の相対位置を格納する
			var movements = new List<Tuple<WIVSMNote, VSMRelTick>>();

			// ノートのミリ秒単位の長さを補正するのに利用する
			double? normalizedMsec = null;

			// Notes are visited in index order. normalizedMsec holds the earliest start time, in
			// ms from the sequence start, that the next note may have.
			foreach (var note in Notes) {
				// The first note is never moved; it only sets the first threshold: its own time
				// plus one AutoNormalizeMsec step.
				if (normalizedMsec == null) {
					// ノート毎の最小時間単位を超えていることを前提とした normalizedMsec の初期化
					normalizedMsec = Sequence.GetMillisecFromTick(
						VSMAbsTick.Zero, new VSMAbsTick(note.AbsPosition.Tick)) + WIVSMSequence.AutoNormalizeMsec;
				} else {
					// The note's absolute time in milliseconds, measured from tick zero of the
					// sequence.
					var msec = Sequence.GetMillisecFromTick(
						VSMAbsTick.Zero, new VSMAbsTick(note.AbsPosition.Tick));
					// A note already at or past the threshold keeps its place, and the threshold
					// moves to that note's time plus one step.
					if (normalizedMsec <= msec) {
						normalizedMsec = msec + WIVSMSequence.AutoNormalizeMsec;
						continue;
					}

					// A note that starts too early is scheduled to move to the threshold time,
					// converted back to an absolute tick.
					var tick = Sequence.GetTickFromMillisec(VSMAbsTick.Zero, (double)normalizedMsec);
					// The target is stored relative to the part start, as MoveNote expects. With
					// step S, notes at 100 ms, 100+S/2 ms and 100+3S ms work out as follows: the
					// second moves to 100+S, the threshold becomes 100+2S, and the third stays
					// put.
					movements.Add(Tuple.Create(note, new VSMRelTick(tick - absTickInPart)));
					normalizedMsec += WIVSMSequence.AutoNormalizeMsec;
				}
			}

			// All targets are computed before any note is moved. If a move fails the method
			// returns false, and moves already applied are kept.
			foreach (var m in movements) {
				if (!MoveNote(m.Item2, m.Item1))
					return false;
			}

			return true;
		}

		/// <summary>
		/// DVQM情報の設定を検証し、無効なものをリセットします
		/// </summary>
		public bool SetValidatedDvqm()
		{
			// Checks each note's DVQM settings against the databases available for the current
			// voice bank.
			foreach (var note in Notes) {
				// Each note has two DVQM slots, the attack one (true) and the other one (false),
				// and both are checked.
				bool[] isAttackList = { true, false };
				foreach (var isAttack in isAttackList) {
					var vsmDvqm = note.GetDvqm(isAttack);
					// A slot with no DVQM object is skipped.
					if (vsmDvqm == null)
						continue;

					// Only slots with both IDs non-negative are validated. A slot with a negative
					// ID is left as it is.
					if (vsmDvqm.DBID >= 0 && vsmDvqm.NameID >= 0) {
						var validated = validatedDvqm(vsmDvqm, isAttack);
						// A null result, or a lookup that finds no match, yields -1 for both IDs.
						var databaseID = validated?.Item1 ?? -1;
						var nameID = validated?.Item2 ?? -1;
						// A protected DVQM has protection cleared for the update and set again
						// afterwards, so the protect flag is unchanged in the end.
						bool isProtect = vsmDvqm.IsProtect;
						if (isProtect)
							vsmDvqm.SetProtect(false);
						// If no matching database/name pair was found, the DVQM is reset before
						// its IDs are written as -1.
						if (!(databaseID >= 0 && nameID >= 0)) {
							vsmDvqm.Reset();
						}
						// The && short-circuits, so NameID is not written if SetDBID fails.
						var result = vsmDvqm.SetDBID(databaseID) && vsmDvqm.SetNameID(nameID);
						// Protection is restored before the result is checked, so a failed update
						// still leaves the flag as it was.
						if (isProtect)
							vsmDvqm.SetProtect(true);

						// Returns on the first failure. Notes handled before it keep their new
						// settings.
						if (!result)
							return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// VoiceBank指定と、それに基づいた規定Style, Dvqmの設定を行う
		/// </summary>
		public bool SetVoiceBankAndDefaultStyle(VoiceBank voiceBank)
		{
			// Each step returns false on failure, and steps already done are not undone.
			if (voiceBank == null)
				return false;

			// VoiceBank 設定
			var result = SetVoiceBankID(voiceBank.CompID);
			// If the voice bank cannot be set, neither the style nor the DVQM settings are
			// touched.
			if (!result)
				return false;

			// Style 設定
			var style = EffectManager?.GetVoiceDefaultStyle(voiceBank);
			// style is null when EffectManager is null or when no default style is found. SetStyle
			// then returns false.
			result = SetStyle(style);
			if (!result)
				return false;

			// Dvqm 設定
			result = SetValidatedDvqm();
			// This check must come after SetVoiceBankID, because validatedDvqm looks up databases
			// by VoiceBankID.
			if (!result)
				return false;

			return true;
		}

		/// <summary>
		/// Looks for a DVQM database with the same ID, then a property of the same kind (attack or
		/// not) with the same ID as the DVQM's NameID. Returns (-1, -1) when no pair matches.
		/// </summary>
		private Tuple<int, int> validatedDvqm(WIVSMDvqm vsmDvqm, bool isAttack)
		{
			if (vsmDvqm == null)
				return Tuple.Create(-1, -1);

			// Databases are looked up for the part's current voice bank, so the result depends on
			// the voice bank set at the time of the call.
			var databases = App.DatabaseManager?.GetDvqmDBList(VoiceBankID);
			if (databases == null || databases.Count == 0)
				return Tuple.Create(-1, -1);

			foreach (var db in databases) {
				if (db.ID == vsmDvqm.DBID) {
					// The property count is asked again on each iteration.
					for (ulong i = 0; i < db.NumDvqmProperties(isAttack); ++i ) {
						var prop = db.GetDvqmPropertyByIndex(isAttack, i);
						// The first matching property wins, and the pair it returns repeats the
						// IDs it matched.
						if (prop != null && prop.ID == vsmDvqm.NameID)
							return Tuple.Create(db.ID, prop.ID);
					}
				}
			}
			// Reached when no database has the ID, or when that database has no property with the
			// name ID.
			return Tuple.Create(-1, -1);
		}

		/// <summary>
		/// Applies the style in a fixed order: name, then MIDI effects, then audio effects. It
		/// stops at the first failure, so a failed effect step leaves the new style name in place.
		/// </summary>
		private bool SetStyle(Style style)
		{
			if (style == null)
				return false;

			// Uses SetStyleName, not the StyleName setter, so a failure is reported.
			bool result = SetStyleName(style.Name);
			if (!result)
				return false;

			result = SetMidiEffectsFromStyle(style);
			if (!result)
				return false;

			result = SetAudioEffectsFromStyle(style);
			if (!result)
				return false;

			return true;
		}

		/// <summary>
		/// Replaces the part's MIDI effect chain with the style's effects, kept in the order of
		/// WIVSMEffectManager.MidiEffectIDList.
		/// </summary>
		private bool SetMidiEffectsFromStyle(Style style)
		{
			if (style == null || EffectManager == null)
				return false;

			var numMidiEffects = style.NumMidiEffect;
			// A style with no MIDI effects leaves the existing chain untouched and counts as
			// success.
			if (numMidiEffects == 0)
				return true;

			// Midi Effect 削除
			while (0 < EffectManager.NumMidiEffect) {
				// Always removes the effect at index 0 until none remain. The EffectManager
				// property returns a new wrapper each time it is read.
				EffectManager.RemoveMidiEffect(EffectManager.GetMidiEffect(0));
			}

			// Style からの MIDI Effect 設定
			for (ulong i = 0; i < numMidiEffects; ++i) {
				var effect = style.MidiEffect(i);
				if (effect == null)
					continue;

				// Effects whose ID is not in MidiEffectIDList are skipped.
				var idx = WIVSMEffectManager.MidiEffectIDList.IndexOf(effect.Id);
				if (idx < 0)
					continue;

				// ID順でのエフェクト挿入位置を決定する
				ulong insertPosition = 0;
				// Finds the first existing effect that sorts after the new one in
				// MidiEffectIDList. For example, with the list order A, B, C and an existing chain
				// A, C, inserting B gives position 1, so the chain becomes A, B, C.
				for (; insertPosition < EffectManager.NumMidiEffect; ++insertPosition) {
					var e = EffectManager.GetMidiEffect(insertPosition);
					var idx2 = WIVSMEffectManager.MidiEffectIDList.IndexOf(e?.Id);
					if( idx < idx2 )
						break;
				}

				// エフェクトを挿入
				var wEffect = EffectManager.InsertMidiEffect(insertPosition, effect.Id);
				// If the insert fails, the effect is skipped and the loop goes on to the next one.
				if (wEffect == null)
					continue;

				// エフェクトのパラメータを設定
				var numParams = effect.NumParameter;
				for(ulong j = 0; j < numParams; ++j ) {
					var param = effect.Parameter(j);
					if (param == null)
						continue;

					// The bypass parameter is not stored as a value. It turns IsBypassed on when
					// its int value is greater than zero.
					if (param.Name == VEM.WEffectBypass.Name) {
						wEffect.IsBypassed = (0 < param.ValueInt) ? true : false;
						continue;
					}

					// Values are copied with their declared type. Any type other than Int, Float
					// or String is ignored.
					switch (param.Type) {
					case VSStyleEffectParameterType.Int:
						wEffect.AddValueInt(param.Name, param.ValueInt);
						break;
					case VSStyleEffectParameterType.Float:
						wEffect.AddValueFloat(param.Name, param.ValueFloat);
						break;
					case VSStyleEffectParameterType.String:
						wEffect.AddValueString(param.Name, param.ValueString);
						break;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Replaces the part's audio effect chain with the style's effects. Int parameters are
		/// converted to normalized floats through an effect block obtained from App.EffectEngine.
		/// </summary>
		private bool SetAudioEffectsFromStyle(Style style)
		{
			if (style == null || EffectManager == null)
				return false;

			var numEffects = style.NumAudioEffect;
			// As with MIDI effects, a style with none leaves the current chain untouched and
			// counts as success.
			if (numEffects == 0)
				return true;

			// Audio Effect 削除
			while (0 < EffectManager.NumAudioEffect) {
				EffectManager.RemoveAudioEffect(EffectManager.GetAudioEffect(0));
			}

			// 値操作の準備
			var effectBlock = App.EffectEngine.SetEffectBlock(this);
			// If no effect block is available this returns false, and the old audio effects have
			// already been removed.
			if (effectBlock == null)
				return false;

			// Style からの Audio Effect 設定
			for (ulong i = 0; i < numEffects; ++i) {
				var effect = style.AudioEffect(i);
				if (effect == null)
					continue;

				// エフェクトを挿入
				var wEffect = EffectManager.InsertAudioEffect(EffectManager.NumAudioEffect, effect.Id);
				// Each effect is appended at the end, so the chain follows the style's order. A
				// failed insert skips that effect.
				if (wEffect == null)
					continue;

				// The effect is loaded in the effect block to get a controller for its parameter
				// conversions. If loading fails, the remaining steps for this effect are skipped.
				var effectController = effectBlock.AddLoadEffect(wEffect.Id);
				if (effectController == null)
					continue;

				// リバーブ、コーラスの Preset パラメータ設定
				int presetIndex = int.MinValue;
				// Chorus and reverb each use a fixed controller parameter index for their preset.
				// int.MinValue means this effect has no preset step.
				if (effect.Id == WEffectController.GetGuid(WEffectController.Type.CHORUS))
					presetIndex = 18;
				else if (effect.Id == WEffectController.GetGuid(WEffectController.Type.REVERB))
					presetIndex = 11;

				// For chorus or reverb, the preset value is taken from the style parameter whose
				// name matches the controller's parameter at that index.
				if (presetIndex != int.MinValue) {
					var presetParamName = effectController.ParameterName((ulong)presetIndex);
					// If the controller has no name for that index, the rest of this effect's
					// steps are skipped, including its generic parameters.
					if (string.IsNullOrEmpty(presetParamName))
						continue;
					
					var numParams = effect.NumParameter;
					for (ulong j = 0; j < numParams; ++j) {
						var p = effect.Parameter(j);
						// Only the first style parameter with that name is used.
						if (p == null || p.Name != presetParamName)
							continue;

						// The style stores the preset as a plain int. It is converted to the
						// controller's normalized scale and set directly on the controller.
						var normalized = effectController.PlainParamToNormalized((ulong)presetIndex, p.ValueInt);
						effectController.SetParamNormalized((ulong)presetIndex, normalized);
						break;
					}
				}

				// リバーブ、コーラスではない、汎用的なエフェクトパラメータ設定
				var numParameters = effect.NumParameter;
				for (ulong index = 0; index < numParameters; ++index) {
					var param = effect.Parameter(index);
					// Only Int parameters take part here. Float and String style parameters are
					// not applied to audio effects.
					if (param == null || param.Type != VSStyleEffectParameterType.Int)
						continue;

					// Bypass follows the same rule as for MIDI effects: any value greater than
					// zero means bypassed.
					if (param.Name == VEM.WEffectBypass.Name) {
						wEffect.IsBypassed = (0 < param.ValueInt) ? true : false;
						continue;
					}

					// The plain int is normalized by the effect block for this effect ID and
					// parameter name, then stored on the effect as a float.
					var normalized = effectBlock.ToNormalized(effect.Id, param.Name, param.ValueInt);
					wEffect.AddValueFloat(param.Name, normalized);
				}

				// Each effect is loaded and then unloaded in the effect block within one loop
				// iteration.
				effectBlock.UnloadEffect(wEffect.Id);
			}

			return true;
		}
		#endregion

		#region VIS_VSM_WIVSMMidiPartManaged wrapper

		/// <summary>
		/// Wraps an existing native pointer. Internal, so only code in this assembly builds
		/// wrappers from raw pointers.
		/// </summary>
		internal WIVSMMidiPart(IntPtr pPart)
			: base(pPart)
		{
		}

		/// <summary>
		/// Builds a MIDI part wrapper from a general part wrapper through the base constructor.
		/// </summary>
		public WIVSMMidiPart(WIVSMPart part)
			: base(part)
		{
		}

		/// <summary>
		/// Gives the raw native pointer. A null obj throws NullReferenceException.
		/// </summary>
		public static explicit operator IntPtr(WIVSMMidiPart obj)
		{
			return obj._cppObjPtr;
		}

		/// <summary>
		/// Parent <see cref="WIVSMMidiTrack"/>
		/// </summary>
        public WIVSMMidiTrack Parent
        {
			get {
				// A zero pointer means no parent track, and null is returned.
				var ptr = VIS_VSM_WIVSMMidiPart_parent(_cppObjPtr);
				return (ptr != IntPtr.Zero) ? new WIVSMMidiTrack(ptr) : null;
			}
		}

		/// <summary>
		/// Duration (<see cref="VSMRelTick"/>)
		/// </summary>
		public VSMRelTick Duration
		{
			get {
				// Read from native on every access. The value is a tick length relative to the
				// part start.
				return new VSMRelTick(VIS_VSM_WIVSMMidiPart_duration(_cppObjPtr));
			}
			set {
				// The setter throws ApplicationException when the native call fails. SetDuration
				// returns the flag instead.
				if (!VIS_VSM_WIVSMMidiPart_setDuration(_cppObjPtr, value.Tick))
					throw new System.ApplicationException("デュレーション設定に失敗した");
			}
		}

		/// <summary>
		/// Next <see cref="WIVSMMidiPart"/>
		/// </summary>
		public WIVSMMidiPart Next
		{
			get {
				// Null at the end of the chain. Each call creates a new wrapper, so two calls give
				// different objects for the same native part.
				var ptr = VIS_VSM_WIVSMMidiPart_next(_cppObjPtr);
				return (ptr != IntPtr.Zero) ? new WIVSMMidiPart(ptr) : null;
			}
		}

		/// <summary>
		/// Previous <see cref="WIVSMMidiPart"/>
		/// </summary>
		public WIVSMMidiPart Prev
		{
			get {
				var ptr = VIS_VSM_WIVSMMidiPart_prev(_cppObjPtr);
				return (ptr != IntPtr.Zero)? new WIVSMMidiPart(ptr) : null;
			}
		}
		
		/// <summary>
		/// A raw tick value from native, limiting how far the part can be resized.
		/// </summary>
		public int MinTickResizable
		{
			get {
				return VIS_VSM_WIVSMMidiPart_minTickResizable(_cppObjPtr);
			}
		}

		public int MaxTickResizable
		{
			get {
				return VIS_VSM_WIVSMMidiPart_maxTickResizable(_cppObjPtr);
			}
		}

		/// <summary>
		/// Style name
		/// </summary>
		public string StyleName
		{
			get {
				// PtrToStringUni returns null when the native pointer is zero.
				return Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_styleName(_cppObjPtr));
			}
			set {
				// The setter discards the native result. SetStyleName reports whether the change
				// succeeded.
				VIS_VSM_WIVSMMidiPart_setStyleName(_cppObjPtr, value);
			}
		}

		/// <summary>
		/// Count of notes
		/// </summary>
		public ulong NumNotes
		{
			get {
				var numNotes = VIS_VSM_WIVSMMidiPart_numNotes(_cppObjPtr);
				// Uses a 64-bit read when pointers are not 4 bytes wide, and a 32-bit read
				// otherwise.
				return (ulong)((sizeof(uint) != IntPtr.Size) ? (UInt64)numNotes.ToInt64() : (UInt64)numNotes.ToInt32());
			}
		}

		/// <summary>
		/// Count of rendered score data
		/// </summary>
		public ulong NumRenderedScore
		{
			get {
				var result = VIS_VSM_WIVSMMidiPart_numRenderedScore(_cppObjPtr);
				// Same width check as NumNotes, but for the unsigned UIntPtr results.
				return (ulong)((sizeof(uint) != UIntPtr.Size) ? (UInt64)result.ToUInt64() : (UInt64)result.ToUInt32());
			}
		}

		/// <summary>
		/// Count of partial rendered data
		/// </summary>
		public ulong NumPartialRenderedData
		{
			get {
				var result = VIS_VSM_WIVSMMidiPart_numPartialRenderedData(_cppObjPtr);
				return (ulong)((sizeof(uint) != UIntPtr.Size) ? (UInt64)result.ToUInt64() : (UInt64)result.ToUInt32());
			}
		}

		/// <summary>
		/// Voice bank ID
		/// </summary>
		public string VoiceBankID
		{
			get {
				return Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_voiceBankID(_cppObjPtr));
			}
			set {
				// The setter forwards value without a null check and discards the result.
				// SetVoiceBankID rejects null and returns the native flag.
				VIS_VSM_WIVSMMidiPart_setVoiceBankID(_cppObjPtr, value);
			}
		}

		/// <summary>
		/// Language ID
		/// </summary>
		public int LangID
		{
			get {
				return VIS_VSM_WIVSMMidiPart_langID(_cppObjPtr);
			}
		}

		/// <summary>
		/// Voice name
		/// </summary>
		public string VoiceName
		{
			get {
				return Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_voiceName(_cppObjPtr));
			}
		}

		/// <summary>
		/// Effect manager
		/// </summary>
		public WIVSMEffectManager EffectManager
		{
			get {
				var ptr = VIS_VSM_WIVSMMidiPart_effectManager(_cppObjPtr);
				// A new wrapper is created on each read, or null if the part has no effect
				// manager.
				return (ptr != IntPtr.Zero) ? new WIVSMEffectManager(ptr) : null;
			}
		}

		/// <summary>
		/// 左側に伸縮させる
		/// </summary>
		public bool ResizeLeft(VSMAbsTick absPosition)
		{
			// The new left edge is given as an absolute tick, unlike note and controller
			// positions, which are relative to the part.
			return VIS_VSM_WIVSMMidiPart_resizeLeft(_cppObjPtr, absPosition.Tick);
		}

		/// <summary>
		/// Set part duration
		/// </summary>
		public bool SetDuration(VSMRelTick duration)
		{
			// The same native call as the Duration setter, but failure is returned as false
			// instead of thrown.
			return VIS_VSM_WIVSMMidiPart_setDuration(_cppObjPtr, duration.Tick);
		}

		/// <summary>
		/// Set the style name
		/// </summary>
		/// <param name="styleName"><see cref="string"/></param>
		public bool SetStyleName(string styleName)
		{
			return VIS_VSM_WIVSMMidiPart_setStyleName(_cppObjPtr, styleName);
		}

		/// <summary>
		/// Get <see cref="WIVSMNote"/>
		/// </summary>
		public WIVSMNote GetNote(ulong index)
		{
			// Returns null when native gives a zero pointer, for example for an index the native
			// part rejects.
			var ptr = VIS_VSM_WIVSMMidiPart_note(_cppObjPtr, (UIntPtr)index);
			return (ptr != IntPtr.Zero) ? new WIVSMNote(ptr) : null;
		}

		/// <summary>
		/// This part holds note
		/// </summary>
		/// <param name="note">Tested note</param>
		public bool HasNote(WIVSMNote note)
		{
			// Null is answered locally with false, without a native call.
			if (note == null)
				return false;

			return VIS_VSM_WIVSMMidiPart_hasNote(_cppObjPtr, (IntPtr)note);
		}

		/// <summary>
		/// Insert a newly created note
		/// </summary>
		public WIVSMNote InsertNote(VSMRelTick relPosition, VSMNoteEvent noteEvent, VSMNoteExpression noteExpression,
									string lyric, string phonemes, bool isValidPhonemes)
		{
			// NULL not supported
			if (lyric == null || phonemes == null)
				return null;

				// relPosition is a tick offset from the part start. A zero result pointer becomes
				// null.
				var ptr = VIS_VSM_WIVSMMidiPart_insertNote(_cppObjPtr, relPosition.Tick, ref noteEvent, ref noteExpression, lyric, phonemes, isValidPhonemes);
			return (ptr != IntPtr.Zero) ? new WIVSMNote(ptr) : null;
		}

		/// <summary>
		/// Duplicate note
		/// </summary>
		public WIVSMNote DuplicateNote(VSMRelTick relPosition, WIVSMNote note)
		{
			if (note == null)
				return null;

			// The copy is placed at relPosition within this part, and the returned wrapper refers
			// to the new native note.
			var ptr = VIS_VSM_WIVSMMidiPart_duplicateNote(_cppObjPtr, relPosition.Tick, (IntPtr)note);
			return (ptr != IntPtr.Zero) ? new WIVSMNote(ptr) : null;
		}

		/// <summary>
		/// Remove note
		/// </summary>
		public bool RemoveNote(WIVSMNote note)
		{
			if (note == null)
				return false;

			return VIS_VSM_WIVSMMidiPart_removeNote(_cppObjPtr, (IntPtr)note);
		}

		/// <summary>
		/// Move note
		/// </summary>
		public bool MoveNote(VSMRelTick relPosition, WIVSMNote note)
		{
			if (note == null)
				return false;

			// relPosition is relative to the part start. NormalizeNotes subtracts the part's
			// absolute tick before calling this.
			return VIS_VSM_WIVSMMidiPart_moveNote(_cppObjPtr, relPosition.Tick, (IntPtr)note);
		}

		/// <summary>
		/// Get Minimum <see cref="VSMNoteEvent"/>
		/// </summary>
		public VSMNoteEvent GetMinNoteEvent()
		{
			VSMNoteEvent noteEvent;
			// The out struct is filled by native and returned by value.
			VIS_VSM_WIVSMMidiPart_minNoteData(_cppObjPtr, out noteEvent);

			return noteEvent;
		}

		/// <summary>
		/// Get Maximum <see cref="VSMNoteEvent"/>
		/// </summary>
		public VSMNoteEvent GetMaxNoteEvent(int tickNoteStart)
		{
			VSMNoteEvent noteEvent;
			// The upper limits depend on the note's start tick, so they are asked for at a
			// specific position.
			VIS_VSM_WIVSMMidiPart_maxNoteData(_cppObjPtr, tickNoteStart, out noteEvent);

			return noteEvent;
		}

		/// <summary>
		/// Get default <see cref="VSMNoteEvent"/>
		/// </summary>
		public VSMNoteEvent GetDefaultNoteEvent()
		{
			VSMNoteEvent noteEvent;
			VIS_VSM_WIVSMMidiPart_defaultNoteData(_cppObjPtr, out noteEvent);

			return noteEvent;
		}

		/// <summary>
		/// Get minimum <see cref="VSMNoteExpression"/>
		/// </summary>
		public VSMNoteExpression GetMinNoteExpression()
		{
			VSMNoteExpression noteExpression;
			VIS_VSM_WIVSMMidiPart_minNoteExpressionData(_cppObjPtr, out noteExpression);

			return noteExpression;
		}

		/// <summary>
		/// Get maximum <see cref="VSMNoteExpression"/>
		/// </summary>
		public VSMNoteExpression GetMaxNoteExpression()
		{
			VSMNoteExpression noteExpression;
			VIS_VSM_WIVSMMidiPart_maxNoteExpressionData(_cppObjPtr, out noteExpression);

			return noteExpression;
		}

		/// <summary>
		/// Get default <see cref="VSMNoteExpression"/>
		/// </summary>
		public VSMNoteExpression GetDefaultNoteExpression()
		{
			VSMNoteExpression noteExpression;
			VIS_VSM_WIVSMMidiPart_defaultNoteExpressionData(_cppObjPtr, out noteExpression);

			return noteExpression;
		}

		/// <summary>
		/// When the maximum note duration
		/// </summary>
		public int RenderableNoteDuration(int tickNoteStart)
		{
			// Asks native how long a note starting at tickNoteStart may be while still being
			// renderable.
			return VIS_VSM_WIVSMMidiPart_renderableNoteDuration(_cppObjPtr, tickNoteStart);
		}

		/// <summary>
		/// Get the number of controller
		/// </summary>
		public ulong GetNumController(VSMControllerType type)
		{
			var result = VIS_VSM_WIVSMMidiPart_numController(_cppObjPtr, type);
			// Same width-dependent conversion as the other counts, done per controller type.
			return (ulong)((sizeof(uint) != UIntPtr.Size) ? (UInt64)result.ToUInt64() : (UInt64)result.ToUInt32());
		}

		/// <summary>
		/// Get a <see cref="WIVSMMidiController"/>
		/// </summary>
		public WIVSMMidiController GetController(VSMControllerType type, ulong index)
		{
			// The index counts within the given controller type. A zero pointer becomes null.
			var ptr = VIS_VSM_WIVSMMidiPart_controller(_cppObjPtr, type, (UIntPtr)index);
			return (ptr != IntPtr.Zero) ? new WIVSMMidiController(ptr) : null;
		}

		/// <summary>
		/// This part holds controller
		/// </summary>
		public bool HasController(WIVSMMidiController controller)
		{
			if (controller == null)
				return false;

			return VIS_VSM_WIVSMMidiPart_hasController(_cppObjPtr, (IntPtr)controller);
		}

		/// <summary>
		/// Insert a newly created controller
		/// </summary>
		public WIVSMMidiController InsertController(VSMRelTick relPosition, VSMControllerType type, int value)
		{
			// value is passed on as is. GetMinControllerValue and GetMaxControllerValue report the
			// range for a type.
			var ptr = VIS_VSM_WIVSMMidiPart_insertController(_cppObjPtr, relPosition.Tick, type, value);
			return (ptr != IntPtr.Zero) ? new WIVSMMidiController(ptr) : null;
		}

		/// <summary>
		/// Duplicate controller
		/// </summary>
		public WIVSMMidiController DuplicateController(VSMRelTick relPosition, WIVSMMidiController controller)
		{
			if (controller == null)
				return null;

			var ptr = VIS_VSM_WIVSMMidiPart_duplicateController(_cppObjPtr, relPosition.Tick, (IntPtr)controller);
			return (ptr != IntPtr.Zero) ? new WIVSMMidiController(ptr) : null;
		}

		/// <summary>
		/// Remove controller
		/// </summary>
		public bool RemoveController(WIVSMMidiController controller)
		{
			if (controller == null)
				return false;

			return VIS_VSM_WIVSMMidiPart_removeController(_cppObjPtr, (IntPtr)controller);
		}

		/// <summary>
		/// Move controller
		/// </summary>
		public bool MoveController(VSMRelTick relPosition, WIVSMMidiController controller)
		{
			if (controller == null)
				return false;

			return VIS_VSM_WIVSMMidiPart_moveController(_cppObjPtr, relPosition.Tick, (IntPtr)controller);
		}

		/// <summary>
		/// Get the minimum controller value
		/// </summary>
		public int GetMinControllerValue(VSMControllerType type)
		{
			return VIS_VSM_WIVSMMidiPart_minControllerValue(_cppObjPtr, type);
		}

		/// <summary>
		/// Get the maximum controller value
		/// </summary>
		public int GetMaxControllerValue(VSMControllerType type)
		{
			return VIS_VSM_WIVSMMidiPart_maxControllerValue(_cppObjPtr, type);
		}

		/// <summary>
		/// Get the default controller value
		/// </summary>
		public int GetDefaultControllerValue(VSMControllerType type)
		{
			return VIS_VSM_WIVSMMidiPart_defaultControllerValue(_cppObjPtr, type);
		}

		/// <summary>
		/// Get rendered file path
		/// </summary>
		public string GetRenderedFilePath()
		{
			// Returns null when the native pointer is zero.
			return Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_renderedFilePath(_cppObjPtr));
		}

		/// <summary>
		/// Get a <see cref="VSMRenderedScoreData"/>
		/// </summary>
		public VSMRenderedScoreData GetRenderedScore(ulong index)
		{
			var ptr = VIS_VSM_WIVSMMidiPart_renderedScore(_cppObjPtr, (UIntPtr)index);
			// Valid indexes are 0 up to NumRenderedScore minus 1.
			return (ptr != IntPtr.Zero) ? new VSMRenderedScoreData(ptr) : null;
		}

		/// <summary>
		/// Create Partial Renderer.
		/// </summary>
		/// <returns><see cref="bool"/>true on success.</returns>
		public bool CreatePartialRenderer()
		{
			// Returns the native success flag unchanged.
			return VIS_VSM_WIVSMMidiPart_createPartialRenderer(_cppObjPtr);
		}

		/// <summary>
		/// Destroy Partial Renderer.
		/// </summary>
		public void DestroyPartialRenderer()
		{
			VIS_VSM_WIVSMMidiPart_destroyPartialRenderer(_cppObjPtr);
		}

		/// <summary>
		/// Render partially.
		/// </summary>
		/// <returns><see cref="bool"/>true on success.</returns>
		public bool RenderPartially(int tickStart, int tickEnd)
		{
			// The range is given in ticks as two ints.
			return VIS_VSM_WIVSMMidiPart_renderPartially(_cppObjPtr, tickStart, tickEnd);
		}

		/// <summary>
		/// Render guide sound.
		/// </summary>
		/// <returns><see cref="bool"/>true on success.</returns>
		public bool RenderGuideSound(VSMNoteEvent noteEvent, string phonemes)
		{
			// Null phonemes are rejected locally, because the native side receives them as a wide
			// string.
			if (phonemes == null)
				return false;

			return VIS_VSM_WIVSMMidiPart_renderGuideSound(_cppObjPtr, ref noteEvent, phonemes);
		}

		/// <summary>
		/// Get a pair of <see cref="VSMRenderedWaveData"/>, <see cref="VSMRenderedScoreData"/> for partially rendered wav.
		/// </summary>
		/// <returns><see cref="bool"/>true on success.</returns>
		public bool GetPartialRenderedData(ulong index, out VSMRenderedWaveData wave, out VSMRenderedScoreData score) {
			// Both out parameters are always assigned new wrappers, even when the native call
			// returns false.
			wave = new VSMRenderedWaveData();
			score = new VSMRenderedScoreData();
			// The native call receives the native pointers of the two new wrappers, taken through
			// their explicit IntPtr conversions.
			return VIS_VSM_WIVSMMidiPart_partialRenderedData(_cppObjPtr, (UIntPtr)index, (IntPtr)wave, (IntPtr)score);
		}

		/// <summary>
		/// Set Voice Bank ID
		/// </summary>
		public bool SetVoiceBankID(string compID)
		{
			// Null is rejected without a native call. SetVoiceBankAndDefaultStyle relies on this
			// check.
			if (compID == null)
				return false;

			return VIS_VSM_WIVSMMidiPart_setVoiceBankID(_cppObjPtr, compID);
		}

		/// <summary>
		/// Render wav file.
		/// </summary>
		/// <returns><see cref="VSMResult"/></returns>
		public VSMResult Render(string path)
		{
			// A null path returns InvalidArgument without calling native code.
			if (path == null)
				return VSMResult.InvalidArgument;

			return VIS_VSM_WIVSMMidiPart_render(_cppObjPtr, path);
		}

		#endregion
	}
}
