/*
 * Turns any MMResult other than NoError into a generic Exception whose message shows that result
 * value.
 */
using System;

namespace Ralleria.VOCALOID.VOCALOID5.MIDIInput
{
    public static class MMResultExtensions
    {
        public static void Throw(this MMResult result)
        {
            if (result == MMResult.NoError)
                return;

            throw new Exception(String.Format("MIDIInput error. [{0}]", result));
        }
    }
}
