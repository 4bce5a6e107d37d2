/*
 * Abstract ApiBase subtype that adds nothing beyond an empty constructor.
 */
namespace Agilent.Instrument.Api
{
    public abstract class InstrumentApi : ApiBase
    {
        public InstrumentApi()
        { 
        }
    }
}
