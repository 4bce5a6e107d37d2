/*
 * Abstract ApiBase subtype marked as a data contract, adding no members.
 */
using System.Runtime.Serialization;

namespace Agilent.Instrument.Api
{
    [DataContract]
    public abstract class Measurement : ApiBase
    {
        public Measurement()
        { 
        }
    }
}
