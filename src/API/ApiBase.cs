/*
 * Base class for every instrument and application API: it keeps registries of exposed properties
 * and actions and dispatches remote calls into derived classes. A derived class hands delegates to
 * ProcessActions, which records each method's name, parameter types and delegate. DoAction later
 * looks up that delegate by name and invokes it through reflection. The typed GetProperty and
 * SetProperty overloads all funnel into the virtual generic pair, so a subclass overrides only
 * those two. Change and completion callbacks go through the Raise methods, which drop any
 * subscriber whose call throws; property changes are broadcast only for names in
 * PropertyChangeNotifyList.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Security.Permissions;

namespace Agilent.Instrument.Api
{
    /// <summary>
    /// Carries the name of a finished action; fired through RaiseActionCompleted.
    /// </summary>
    public delegate void ActionCompleted(string actionName);
    public abstract class ApiBase : MarshalByRefObject, IApi
    {
        /// <summary>
        /// Forwards subscriptions to the protected _propertyChangeNotify under _syncLock, so
        /// concurrent add and remove calls are serialized.
        /// </summary>
        public event PropertyChanged PropertyChanged
        {
            add
            {
                lock (_syncLock)
                {
                    _propertyChangeNotify += value;
                }
            }

            remove
            {
                lock (_syncLock)
                {
                    _propertyChangeNotify -= value;
                }
            }
        }

        /// <summary>
        /// Same forwarding as PropertyChanged, onto _actionCompletedNotify.
        /// </summary>
        public event ActionCompleted ActionCompleted
        {
            add
            {
                lock (_syncLock)
                {
                    _actionCompletedNotify += value;
                }
            }

            remove
            {
                lock (_syncLock)
                {
                    _actionCompletedNotify -= value;
                }
            }
        }

        /// <summary>
        /// Action names in registration order; ProcessActions appends a name only when it is new to
        /// _actionsMetadata, so the list holds no duplicates.
        /// </summary>
        protected List<string> _actions;
        /// <summary>
        /// Property name to metadata Hashtable, read by GetPropertyMetadata; ApiBase itself only
        /// creates it empty.
        /// </summary>
        protected Hashtable _propsMetadata;
        /// <summary>
        /// Method name to a Hashtable holding "MethodName" and "Arguments" entries, built in
        /// ProcessActions.
        /// </summary>
        protected Hashtable _actionsMetadata;
        /// <summary>
        /// Method name to the delegate DoAction invokes; the first delegate registered under a name
        /// is kept.
        /// </summary>
        protected Dictionary<string, Delegate> _actionDelegates;
        /// <summary>
        /// Property names reported by GetProperties; created empty here and filled by subclasses.
        /// </summary>
        protected List<string> _settables;
        /// <summary>
        /// Guards event subscription and PropertyChangeNotifyList.
        /// </summary>
        protected object _syncLock = new object();

        /// <summary>
        /// Every collection is created here, before any derived constructor runs, so lookups and
        /// ProcessActions never meet a null field.
        /// </summary>
        public ApiBase()
        {
            _actions = new List<string>();
            _settables = new List<string>();
            _propsMetadata = new Hashtable();
            _actionsMetadata = new Hashtable();
            _actionDelegates = new Dictionary<string, Delegate>();
            PropertyChangeNotifyList = new List<string>();
        }

        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so the proxy held by a
        /// client does not expire while idle.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = false)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Returns a sorted copy, so callers cannot change _settables; for example {"Power","Gain"}
        /// comes back as ["Gain","Power"].
        /// </summary>
        public virtual List<string> GetProperties()
        {
            List<string> retValue = new List<string>(_settables);
            retValue.Sort();
            return retValue;
        }

        /// <summary>
        /// Returns null for an unknown name or when the stored value is not a Hashtable; a null
        /// name makes Hashtable.ContainsKey throw ArgumentNullException.
        /// </summary>
        public virtual Hashtable GetPropertyMetadata(string propName)
        {
            if (_propsMetadata.ContainsKey(propName))
            {
                return _propsMetadata[propName] as Hashtable;
            }
            return null;
        }

        /// <summary>
        /// Sorted copy of _actions, with the same ordering and isolation as GetProperties.
        /// </summary>
        public virtual List<string> GetActions()
        {
            List<string> retValue = new List<string>(_actions);
            retValue.Sort();
            return retValue;
        }

        /// <summary>
        /// Metadata as built by ProcessActions, or null when the name was never registered.
        /// </summary>
        public virtual Hashtable GetActionMetadata(string actionName)
        {
            if (_actionsMetadata.ContainsKey(actionName))
            {
                return _actionsMetadata[actionName] as Hashtable;
            }
            return null;
        }

        /// <summary>
        /// Default for any name is default(T): 0, false or null. Subclasses override this to return
        /// real values.
        /// </summary>
        public virtual T GetProperty<T>(string propName)
        {
            return default(T);
        }

        /// <summary>
        /// Rejects every set by returning false unless overridden.
        /// </summary>
        public virtual bool SetProperty<T>(string propName, T val)
        {
            return false;
        }

        #region IApi typed properties

        /// <summary>
        /// WCF operations cannot be generic, so each concrete type gets its own overload; each one
        /// forwards to the generic virtual method.
        /// </summary>
        public void GetProperty(string propName, out double val)
        {
            val = GetProperty<double>(propName);
        }

        public void GetProperty(string propName, out List<double> val)
        {
            val = GetProperty<List<double>>(propName);
        }

        public void GetProperty(string propName, out float val)
        {
            val = GetProperty<float>(propName);
        }

        public void GetProperty(string propName, out List<float> val)
        {
            val = GetProperty<List<float>>(propName);
        }

        public void GetProperty(string propName, out int val)
        {
            val = GetProperty<int>(propName);
        }

        public void GetProperty(string propName, out List<int> val)
        {
            val = GetProperty<List<int>>(propName);
        }

        public void GetProperty(string propName, out long val)
        {
            val = GetProperty<long>(propName);
        }

        public void GetProperty(string propName, out List<long> val)
        {
            val = GetProperty<List<long>>(propName);
        }

        public void GetProperty(string propName, out bool val)
        {
            val = GetProperty<bool>(propName);
        }

        public void GetProperty(string propName, out List<bool> val)
        {
            val = GetProperty<List<bool>>(propName);
        }

        public void GetProperty(string propName, out short val)
        {
            val = GetProperty<short>(propName);
        }

        public void GetProperty(string propName, out List<short> val)
        {
            val = GetProperty<List<short>>(propName);
        }

        /// <summary>
        /// Arrives as T = object, so an override has to handle this case apart from the typed
        /// calls.
        /// </summary>
        public void GetProperty(string propName, out object val)
        {
            val = GetProperty<object>(propName);
        }

        public void GetProperty(string propName, out List<object> val)
        {
            val = GetProperty<List<object>>(propName);
        }

        /// <summary>
        /// The bool from SetProperty&lt;T&gt; is discarded, so callers of these overloads get no
        /// success indication.
        /// </summary>
        public void SetProperty(string propName, double val)
        {
            SetProperty<double>(propName, val);
        }

        public void SetProperty(string propName, List<double> val)
        {
            SetProperty<List<double>>(propName, val);
        }

        public void SetProperty(string propName, float val)
        {
            SetProperty<float>(propName, val);
        }

        public void SetProperty(string propName, List<float> val)
        {
            SetProperty<List<float>>(propName, val);
        }

        public void SetProperty(string propName, int val)
        {
            SetProperty<int>(propName, val);
        }

        public void SetProperty(string propName, List<int> val)
        {
            SetProperty<List<int>>(propName, val);
        }

        public void SetProperty(string propName, long val)
        {
            SetProperty<long>(propName, val);
        }

        public void SetProperty(string propName, List<long> val)
        {
            SetProperty<List<long>>(propName, val);
        }

        public void SetProperty(string propName, bool val)
        {
            SetProperty<bool>(propName, val);
        }

        public void SetProperty(string propName, List<bool> val)
        {
            SetProperty<List<bool>>(propName, val);
        }

        public void SetProperty(string propName, short val)
        {
            SetProperty<short>(propName, val);
        }

        public void SetProperty(string propName, List<short> val)
        {
            SetProperty<List<short>>(propName, val);
        }

        public void SetProperty(string propName, object val)
        {
            SetProperty<object>(propName, val);
        }

        public void SetProperty(string propName, List<object> val)
        {
            SetProperty<List<object>>(propName, val);
        }

        #endregion

        /// <summary>
        /// Unknown names are ignored without error. Given Move(double,double), DoAction("Move", new
        /// object[]{1.0, 2.0}) calls Move(1.0, 2.0), while DoAction("Move", null) matches neither
        /// branch and does nothing.
        /// </summary>
        public virtual void DoAction(string actionName, object[] args)
        {
            if (_actionDelegates.ContainsKey(actionName))
            {
                Delegate del = _actionDelegates[actionName];
                ParameterInfo[] paramInfos = del.Method.GetParameters();

                // Actions that dont take any args

                if ((args == null) && (paramInfos == null || paramInfos.Length == 0))
                {
                    del.DynamicInvoke(null);
                }

                // Normal case

                if ((args != null) && (paramInfos != null))
                {
                    // DynamicInvoke throws when the count or types of args do not match the
                    // method, and wraps any exception from the action in
                    // TargetInvocationException.
                    del.DynamicInvoke(args);
                }
            }
        }

        #region PropertyChangeNotifier

        /// <summary>
        /// One list shared by all subscribers: registering a name enables its notifications for
        /// every subscriber, not only the caller.
        /// </summary>
        protected List<string> PropertyChangeNotifyList { get; private set; }

        protected event PropertyChanged _propertyChangeNotify;

        protected event ActionCompleted _actionCompletedNotify;

        /// <summary>
        /// Invokes each subscriber separately, so one failing callback does not stop the rest. A
        /// subscriber whose call throws, for any reason, is removed and not called again.
        /// </summary>
        protected void RaisePropertyChanged(string propName, object val)
        {
            // Notify anyone who registered a callback with us.
            if (_propertyChangeNotify != null && PropertyChangeNotifyList.Contains(propName))
            {
                // GetInvocationList returns a snapshot array, so removing a subscriber inside the
                // loop does not disturb the iteration.
                foreach (Delegate del in _propertyChangeNotify.GetInvocationList())
                {
                    try
                    {
                        del.DynamicInvoke(propName, val);
                    }
                    catch
                    {
                        _propertyChangeNotify -= del as PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// No filter list here: every subscriber hears every completion, and a subscriber that
        /// throws is dropped as in RaisePropertyChanged.
        /// </summary>
        protected void RaiseActionCompleted(string actionName)
        {
            // Notify anyone who registered a callback with us.
            if (_actionCompletedNotify != null)
            {
                foreach (Delegate del in _actionCompletedNotify.GetInvocationList())
                {
                    try
                    {
                        del.DynamicInvoke(actionName);
                    }
                    catch
                    {
                        _actionCompletedNotify -= del as ActionCompleted;
                    }
                }
            }
        }

        /// <summary>
        /// Idempotent: registering "Power" twice stores it once, so a single unregister stops its
        /// notifications.
        /// </summary>
        public void RegisterForPropertyChangeNotification(string propName)
        {
            lock (_syncLock)
            {
                if (!PropertyChangeNotifyList.Contains(propName))
                {
                    PropertyChangeNotifyList.Add(propName);
                }
            }
        }

        /// <summary>
        /// Unregistering a name that is not listed does nothing.
        /// </summary>
        public void UnRegisterFromPropertyChangeNotification(string propName)
        {
            lock (_syncLock)
            {
                if (PropertyChangeNotifyList.Contains(propName))
                {
                    PropertyChangeNotifyList.Remove(propName);
                }
            }
        }

        #endregion

        /// <summary>
        /// Registry is keyed by Method.Name, so a later delegate for a same-named method (an
        /// overload, for instance) is ignored. For [Start(), Stop(int)] the result is _actions
        /// ["Start","Stop"], Start with Arguments null and Stop with Arguments [typeof(int)]; a
        /// null table is ignored.
        /// </summary>
        protected virtual void ProcessActions(List<Delegate> actionTable)
        {
            if (actionTable == null)
            {
                return;
            }
            foreach (Delegate del in actionTable)
            {
                Hashtable actionDef = new Hashtable();
                actionDef.Add("MethodName", del.Method.Name);

                // Support for reporting what type of arguments an action takes.

                ParameterInfo[] paramInfos = del.Method.GetParameters();

                if (paramInfos != null)
                {
                    if (paramInfos.Length > 0)
                    {
                        Type[] types = new Type[paramInfos.Length];
                        for (int i = 0; i < paramInfos.Length; ++i)
                        {
                            types[i] = paramInfos[i].ParameterType;
                        }
                        actionDef.Add("Arguments", types);
                    }
                    else
                    {
                        // Derived api classes may support zero param actions.

                        actionDef.Add("Arguments", null);
                    }
                }
                // _actions and _actionsMetadata change together, so GetActions lists exactly the
                // names that have metadata.
                if (!_actionsMetadata.ContainsKey(del.Method.Name))
                {
                    _actions.Add(del.Method.Name);
                    _actionsMetadata.Add(del.Method.Name, actionDef);
                }
                if (!_actionDelegates.ContainsKey(del.Method.Name))
                {
                    _actionDelegates.Add(del.Method.Name, del);
                }
            }
        }
    }

    /// <summary>
    /// Client-side receiver: as a MarshalByRefObject it is called across the remoting boundary by
    /// reference. FirePropertyChanged matches the PropertyChanged delegate, so it can be subscribed
    /// to the event.
    /// </summary>
    public abstract class PropertyChangedSink : MarshalByRefObject
    {
        /// <summary>
        /// FirePropertyChanged is called by the Guest App
        /// </summary>
        public void FirePropertyChanged(string paramKey, object value)
        {
            OnNotifyPropertyChanged(paramKey, value);
        }
        protected abstract void OnNotifyPropertyChanged(string paramKey, object value);
    }

    /// <summary>
    /// Counterpart for completions; FireActionCompleted matches the ActionCompleted delegate.
    /// </summary>
    public abstract class ActionCompletedSink : MarshalByRefObject
    {
        /// <summary>
        /// FireActionCompleted is called by the Guest App
        /// </summary>
        public void FireActionCompleted(string actionName)
        {
            OnNotifyActionCompleted(actionName);
        }
        protected abstract void OnNotifyActionCompleted(string actionName);
    }

}
