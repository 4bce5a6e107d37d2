/*
 * Abstract ApiBase subtype that WCF hosts as one shared instance, serving calls one at a time.
 */
using System;
using System.ServiceModel;

namespace Agilent.Instrument.Api
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public abstract class Application : ApiBase
    {
        public Application()
        { 
        }
    }
}
