/*
 * Sequence edit helpers: removing time signatures, pasting clipboard time signatures, tempos and
 * master volumes shifted by a tick offset and marked selected, choosing a track insertion index,
 * and converting ticks to signed milliseconds.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public static class WIVSMSequenceExtension
    {
        public static bool RemoveTimeSigEx(this WIVSMSequence sequence, WIVSMTimeSig timeSig)
        {
            if (timeSig == null) return false ;

            //先頭拍子記号コマンドの場合
            if (timeSig.PosBar == 0)
            {
                // A time signature at bar 0 is never removed here; it is reset to the default, and
                // that counts as success.
                timeSig.Value = sequence.DefaultTimeSigValue;
                return true;
            }
            return sequence.RemoveTimeSig(timeSig);
        }

        public static bool RemoveTimeSigsEx(this WIVSMSequence sequence, System.Collections.Generic.IEnumerable<WIVSMTimeSig> timeSigs)
        {
            bool isSuccess = true;
            // Iterates a copy so removals can't disturb a live source collection. It stops at the
            // first failure, and an empty input returns true.
            foreach (WIVSMTimeSig timeSig in new System.Collections.Generic.List<WIVSMTimeSig>(timeSigs))
            {
                isSuccess = RemoveTimeSigEx(sequence, timeSig);
                if (!isSuccess) break;
            }
            return isSuccess;
        }

        public static bool PasteTimeSig(this WIVSMSequence sequence ,WIVSMClipboard clipboard,int offset)
        {
            for (ulong i = 0; i < clipboard.NumTimeSig; i++)
            {
                WIVSMTimeSig inTimeSig = clipboard.GetTimeSig(i);

                // The bar is turned into a tick so the offset can be added, then back into a bar,
                // because time signatures are placed by bar rather than by tick.
                int posBar = sequence.GetMostRecentBarFromTick(new VSMAbsTick(sequence.GetTickFromBar(inTimeSig.PosBar).Tick + offset));
                WIVSMTimeSig timeSig = sequence.DuplicateTimeSig(posBar, inTimeSig);
                if ( timeSig == null ) return false;

                timeSig.IsSelected = true;
            }
            return true ;
        }

        public static bool PasteTempo(this WIVSMSequence sequence, WIVSMClipboard clipboard, int offset)
        {
            if (clipboard.NumTempo <= 0) return true;

            for (ulong i = 0; i < clipboard.NumTempo; i++)
            {
                WIVSMTempo inTempo = clipboard.GetTempo(i);
                // Tempo positions are relative ticks shifted directly: 480 with offset 960 pastes
                // at 1440. Master volumes below work the same way, and a failed duplicate stops
                // the paste with earlier copies left in place.
                WIVSMTempo tempo = sequence.DuplicateTempo(new VSMRelTick(inTempo.RelPosition.Tick + offset), inTempo);
                if (tempo == null) return false;

                tempo.IsSelected = true;
            }
            return true;
        }

        public static bool PasteMasterVolume(this WIVSMSequence sequence, WIVSMClipboard clipboard, int offset)
        {
            for (ulong i = 0; i < clipboard.NumMasterVolume; i++)
            {
                WIVSMMasterVolume inMasterVolume = clipboard.GetMasterVolume(i);
                WIVSMMasterVolume masterVolume = sequence.DuplicateMasterVolume(new VSMRelTick(inMasterVolume.RelPosition.Tick + offset), inMasterVolume);
                if (masterVolume == null) return false;

                masterVolume.IsSelected = true;
            }
            return true;
        }

        public static ulong GetTrackInsertIndex(this WIVSMSequence sequence)
        {
            // Returns 0 with no tracks. Otherwise it returns the index of the last selected track,
            // or the last index if none is selected. With 4 tracks and tracks 1 and 2 selected, it
            // returns 2.
            if (sequence.NumTrack == 0) return 0;
            // Counting i down to 1 and reading i - 1 keeps the unsigned index from wrapping below
            // zero.
            for (ulong i = sequence.NumTrack; i > 0; i--)
            {
                //選択中のトラックが見つかれば,選択中トラックのすぐ左の番号を挿入先のトラック番号に
                if (sequence.GetTrack(i - 1).IsSelected) return i - 1;
            }
            //見つからなければ末尾の番号を挿入先のトラック番号に
            return (sequence.NumTrack - 1);
        }

        // マイナス対応
        public static double GetSignedMillisecFromTick(this WIVSMSequence sequence, VSMAbsTick absPosition)
        {
            // A negative position is measured from that position up to tick 0 and then negated,
            // giving a negative time before the start.
            if (absPosition.Tick >= 0) return sequence.GetMillisecFromTick(VSMAbsTick.Zero, absPosition);
            else return -sequence.GetMillisecFromTick(absPosition, VSMAbsTick.Zero);
        }
    }
}
