/*
 * WCF service contract for any instrument or application API: discovery of properties and actions
 * with their metadata, typed property get and set, action invocation, and notification
 * registration. The typed overloads share C# names, so each carries a distinct operation Name,
 * because WCF needs a unique name for every operation. The two events carry no OperationContract,
 * so they are not part of the service contract and reach only callers holding the object directly
 * or through remoting.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Collections;

namespace Agilent.Instrument.Api
{
    /// <summary>
    /// Signature matched by PropertyChangedSink.FirePropertyChanged, so a sink can subscribe
    /// directly.
    /// </summary>
    public delegate void PropertyChanged(string propName, object value);


    /// <summary>
    /// Base interface which all Apis across instruments
    /// and applications implement.
    /// </summary>
    [ServiceContract]
    public interface IApi
    {
        [OperationContract]
        List<string> GetProperties();
        [OperationContract]
        Hashtable GetPropertyMetadata(string propName);
        [OperationContract]
        List<string> GetActions();
        [OperationContract]
        Hashtable GetActionMetadata(string actionName);

        /// <summary>
        /// Clients see this as GetDouble, and the out value travels back in the reply. The other
        /// overloads follow the same Get/Set plus type naming, with an "Array" suffix for lists.
        /// </summary>
        [OperationContract(Name = "GetDouble")]
        void GetProperty(string propName, out double val);

        [OperationContract(Name = "GetDoubleArray")]
        void GetProperty(string propName, out List<double> val);

        [OperationContract(Name = "GetSingle")]
        void GetProperty(string propName, out float val);

        [OperationContract(Name = "GetSingleArray")]
        void GetProperty(string propName, out List<float> val);

        [OperationContract(Name = "GetInteger")]
        void GetProperty(string propName, out int val);

        [OperationContract(Name = "GetIntegerArray")]
        void GetProperty(string propName, out List<int> val);

        [OperationContract(Name = "GetLong")]
        void GetProperty(string propName, out long val);

        [OperationContract(Name = "GetLongArray")]
        void GetProperty(string propName, out List<long> val);

        [OperationContract(Name = "GetBoolean")]
        void GetProperty(string propName, out bool val);

        [OperationContract(Name = "GetBooleanArray")]
        void GetProperty(string propName, out List<bool> val);

        [OperationContract(Name = "GetShort")]
        void GetProperty(string propName, out short val);

        [OperationContract(Name = "GetShortArray")]
        void GetProperty(string propName, out List<short> val);

        [OperationContract(Name = "GetRef")]
        void GetProperty(string propName, out object val);

        [OperationContract(Name = "GetRefArray")]
        void GetProperty(string propName, out List<object> val);

        [OperationContract(Name = "SetDouble")]
        void SetProperty(string propName, double val);

        [OperationContract(Name = "SetDoubleArray")]
        void SetProperty(string propName, List<double> val);

        [OperationContract(Name = "SetSingle")]
        void SetProperty(string propName, float val);

        [OperationContract(Name = "SetSingleArray")]
        void SetProperty(string propName, List<float> val);

        [OperationContract(Name = "SetInteger")]
        void SetProperty(string propName, int val);

        [OperationContract(Name = "SetIntegerArray")]
        void SetProperty(string propName, List<int> val);

        [OperationContract(Name = "SetLong")]
        void SetProperty(string propName, long val);

        [OperationContract(Name = "SetLongArray")]
        void SetProperty(string propName, List<long> val);

        [OperationContract(Name = "SetBoolean")]
        void SetProperty(string propName, bool val);

        [OperationContract(Name = "SetBooleanArray")]
        void SetProperty(string propName, List<bool> val);

        [OperationContract(Name = "SetShort")]
        void SetProperty(string propName, short val);

        [OperationContract(Name = "SetShortArray")]
        void SetProperty(string propName, List<short> val);

        [OperationContract(Name = "SetRef")]
        void SetProperty(string propName, object val);

        [OperationContract(Name = "SetRefArray")]
        void SetProperty(string propName, List<object> val);

        /// <summary>
        /// Action names and argument types for args are discoverable through GetActions and
        /// GetActionMetadata.
        /// </summary>
        [OperationContract]
        void DoAction(string actionName, object[] args);

        /// <summary>
        /// Not a WCF operation; subscription works only outside the service contract.
        /// </summary>
        event PropertyChanged PropertyChanged;

        /// <summary>
        /// Affects notifications for every subscriber, because the implementation keeps a single
        /// shared list.
        /// </summary>
        [OperationContract]
        void RegisterForPropertyChangeNotification(string propName);

        [OperationContract]
        void UnRegisterFromPropertyChangeNotification(string propName);

        event ActionCompleted ActionCompleted;
    }

}
