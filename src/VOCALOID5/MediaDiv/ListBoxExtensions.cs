/*
 * Keeps a short, time-stamped history of row selections so that a click on a list row can be
 * checked against recent selections of the same row. AppendSelectEvent records a row and drops
 * entries older than 60 seconds. ValidClickEvent reports a click as valid unless that same row was
 * selected within the last 1.5 seconds.
 */
using Ralleria.VOCALOID.VMM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    // MouseClickEventからListBoxItemの同一性を抽出するProcess
    internal class SelectEvent : DateEvent
    {
        public int row;

        public SelectEvent(int row)
        {
            this.row = row;
        }
    }

    internal class DateEvent
    {
        public DateTime date;

        public DateEvent()
        {
            date = DateTime.Now;
        }
    }

    internal class ClickEventController
    {
        private List<DateEvent> _events;        // invalid event will be removed from this array repeatedly.

        const Double _kSelectTorelanceSec = 1.5;
        const Double _kExpireSec = 60;          // Events more than this will be removed.

        public ClickEventController()
        {
            _events = new List<DateEvent>();
        }

        public void AppendSelectEvent(int row)
        {
            SelectEvent ev = new SelectEvent(row);
            _events.Add(ev);

            ClearExpiredEvent();
        }

        // クリックの有効性を判断する
        public Boolean ValidClickEvent(int row)
        {
            // Row -1 is always rejected.
            if (row == -1)
                return false;

            // row が同じで一番新しい過去のイベント
            DateTime now = DateTime.Now;
            return new Func<bool>(
                () =>
                {
                    DateEvent lastEvent = _events
                    .Where(ev => ev is SelectEvent ? (ev as SelectEvent).row == row : false)
                    .OrderBy(ev => ev.date)
                    .LastOrDefault();

                    // Only the newest selection of this row counts. Example: row 3 selected at
                    // 10.0 s and clicked at 11.0 s gives 11.5, which is not before 11.0, so the
                    // click is invalid. Clicked at 12.0 s, the click is valid.
                    return lastEvent == null || lastEvent.date.AddSeconds(_kSelectTorelanceSec) < now;
                }
            ).Invoke();
        }

        public void Clear()
        {
            _events.Clear();
        }

        private void ClearExpiredEvent()
        {
            DateTime threthold = DateTime.Now.AddSeconds(-_kExpireSec);
            _events = _events.Where(ev => threthold < ev.date).ToList();
        }
    }
}
