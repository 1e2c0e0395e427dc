/*
 * List of parts that adds a query for the part that comes first in time, with construction from
 * nothing, one part, or a sequence of parts.
 */
using System;
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VSM
{
    public class WIVSMPartListEx:List<WIVSMPart>
    {

        /// <summary>
        /// Scans every part once and keeps the one with the lowest AbsPosition.Tick; an empty list
        /// returns null. On equal ticks, the part whose Parent has the lower index in the
        /// candidate's grandparent list wins, and a full tie keeps the part seen first. For
        /// example, two parts at tick 480 whose parents sit at indexes 1 and 0 return the second
        /// part.
        /// </summary>
        public WIVSMPart ForemostPart
        {
            get
            {
                WIVSMPart rtn = null;
                foreach(var part in this)
                {
                    if(rtn == null)
                    {
                        rtn = part;
                    }
                    else
                    {
                        if(part.AbsPosition.Tick < rtn.AbsPosition.Tick)
                        {
                            rtn = part;
                        }
                        else if (part.AbsPosition.Tick == rtn.AbsPosition.Tick)
                        {
                            var sequence = part.Parent.Parent;
                            if(sequence.IndexOf(part.Parent) < sequence.IndexOf(rtn.Parent))
                            {
                                rtn = part;
                            }
                        }
                    }
                }
                return rtn;
            }
        }
        public WIVSMPartListEx() : base()
        {
        }

        /// <summary>
        /// Capacity 1 matches the single part added.
        /// </summary>
        public WIVSMPartListEx(WIVSMPart part) : base(1)
        {
            this.Add(part);
        }

        /// <summary>
        /// Copies the given parts in their enumeration order.
        /// </summary>
        public WIVSMPartListEx(IEnumerable<WIVSMPart> parts) : base(parts)
        {

        }
    }
}
