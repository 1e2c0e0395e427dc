/*
 * Helpers that apply a left or right resize to a MIDI or audio part while keeping it at least
 * TrackEditorViewModel.MinPartLength ticks long, and return the part's own success result. MIDI
 * parts are resized through ResizeLeft and SetDuration. Audio parts are resized by shifting the
 * start or end of their Region, and the left audio resize also keeps the region start at zero or
 * above.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewPartResizeBehaviorBase : TrackViewBehaviorBase
    {
        protected bool ResizeLeftMIDIPart(WIVSMMidiPart part, int timeDiff)
        {
            // timeDiff is positive when the left edge moves right. E.g. with duration 960 and a
            // minimum of 120, timeDiff 900 would leave 60, so it is cut to 840 and the new start
            // is AbsPosition plus 840.
            if (part.Duration.Tick - timeDiff < TrackEditorViewModel.MinPartLength)
            {
                timeDiff = part.Duration.Tick - TrackEditorViewModel.MinPartLength;
            }
            return part.ResizeLeft(new VSMAbsTick(part.AbsPosition.Tick + timeDiff));
        }

        protected bool ResizeRightMIDIPart(WIVSMMidiPart part, int lengthDiff)
        {
            // The new duration is the old one plus lengthDiff, raised to MinPartLength when it
            // would be shorter; e.g. duration 480 and lengthDiff -600 give the minimum.
            int length = System.Math.Max(part.Duration.Tick + lengthDiff, TrackEditorViewModel.MinPartLength);
            return part.SetDuration(new VSMRelTick(length));
        }

        protected bool ResizeLeftAudioPart(WIVSMAudioPart part, int timeDiff)
        {
            var region = part.Region;
            region.TickBegin += timeDiff;
            // The minimum-length and zero-start corrections sit in an if/else, so at most one of
            // them is applied to the new start.
            if ((region.TickEnd - region.TickBegin) < TrackEditorViewModel.MinPartLength)
            {
                region.TickBegin = region.TickEnd - TrackEditorViewModel.MinPartLength;
                timeDiff = region.TickBegin - part.Region.TickBegin; // 修正値を再計算
            }
            else if (region.TickBegin < 0)
            {
                region.TickBegin = 0;
                timeDiff = -part.Region.TickBegin; // 修正値を再計算
            }
            return part.SetRegion(region);
        }

        protected bool ResizeRightAudioPart(WIVSMAudioPart part, int lengthDiff)
        {
            var region = part.Region;
            // Only the end moves, and it is pushed out to TickBegin plus MinPartLength if the
            // region got too short.
            region.TickEnd += lengthDiff;
            if ((region.TickEnd - region.TickBegin) < TrackEditorViewModel.MinPartLength)
            {
                region.TickEnd = region.TickBegin + TrackEditorViewModel.MinPartLength;
            }
            return part.SetRegion(region);
        }
    }
}
