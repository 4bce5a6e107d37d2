/*
 * Implements a test API on InstrumentApi that records each action call in Calls and stores
 * property values in a hashtable keyed by name plus type. SetProperty always raises a property
 * change. Home raises an action completion while Move does not, so the notification tests can
 * watch both paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.Instrument.Api.Tests
{
    // An API as a guest app derives it: two settable properties, two actions.
    public class TestApi : InstrumentApi
    {
        /// <summary>
        /// Keys join the property name with the type's full name; for example, Speed set as a long
        /// is kept under SpeedSystem.Int64.
        /// </summary>
        private Hashtable _values = new Hashtable();

        public List<string> Calls = new List<string>();

        public TestApi()
        {
            _settables.Add("Speed");
            _settables.Add("Position");
            Hashtable units = new Hashtable();
            units.Add("Units", "mm");
            _propsMetadata.Add("Position", units);
            // Move appears twice here, and CatalogueTests expects it to be listed only once.
            ProcessActions(new List<Delegate> { new Action<double, int>(Move), new Action(Home), new Action<double, int>(Move) });
        }

        public void Home()
        {
            Calls.Add("Home");
            RaiseActionCompleted("Home");
        }

        public void Move(double distance, int times)
        {
            // Move raises no action completion, unlike Home.
            Calls.Add("Move " + distance + " " + times);
        }

        // Each value is kept under its name and type, so a get finds it only with the T it was set with.
        public override T GetProperty<T>(string propName)
        {
            object val = _values[propName + typeof(T)];
            return val == null ? default(T) : (T)val;
        }

        public override bool SetProperty<T>(string propName, T val)
        {
            _values[propName + typeof(T)] = val;
            RaisePropertyChanged(propName, val);
            return true;
        }
    }

    public class RecordingPropertySink : PropertyChangedSink
    {
        public List<string> Received = new List<string>();

        protected override void OnNotifyPropertyChanged(string paramKey, object value)
        {
            Received.Add(paramKey + "=" + value);
        }
    }

    public class RecordingActionSink : ActionCompletedSink
    {
        public List<string> Received = new List<string>();

        protected override void OnNotifyActionCompleted(string actionName)
        {
            Received.Add(actionName);
        }
    }
}
