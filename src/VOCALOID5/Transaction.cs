using System;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Groups the sequence edits made inside a using block. On dispose the edits are committed
    /// when Result is true, else rolled back. The second argument says whether the commit is
    /// recorded in the undo history.
    /// </summary>
    public class Transaction : IDisposable
    {
        private WIVSMSequence _sequence;
        private readonly bool _enable;

        public bool Result { get; set; } = true;

        public Transaction(WIVSMSequence sequence, bool enable = true)
        {
            _sequence = sequence;
            _enable = enable;
        }

        public void Dispose()
        {
            if (_sequence == null)
            {
                return;
            }
            if (Result)
            {
                if (_sequence.Commit(_enable))
                {
                    SetDirty();
                }
            }
            else
            {
                _sequence.Rollback();
            }
            _sequence = null;
        }

        /// <summary>
        /// Tells the host that the document has changed.
        /// </summary>
        public static void SetDirty()
        {
            App.AudioPlayer?.SetDirty();
        }
    }
}
