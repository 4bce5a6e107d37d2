/*
 * Abstract ApiBase subtype adding a plain boolean AlignmentStatus, raising no change notification.
 */
using System;

namespace Agilent.Instrument.Api
{
    public abstract class AlignmentServer : ApiBase
    {
        public AlignmentServer() {}

        public Boolean AlignmentStatus
        {
            get;
            set;
        }
    }
}
