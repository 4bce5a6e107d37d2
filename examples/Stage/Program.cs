/*
 * Hosts a one-axis stage object over WCF basic HTTP and drives it from a client channel in the
 * same process. Every position change goes through ChangePosition, which raises a property
 * notification. Home and Move then raise an action completion. Main subscribes console sinks on
 * the server-side object, opens the host and lists the catalogue. It then zeroes the position and
 * applies each command-line distance, reading the position back after each move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using Agilent.Instrument.Api;

namespace Stage
{
    // A motion stage as a guest app writes its API: one property, two actions.
    public class Stage : Application
    {
        private double _position;

        public Stage()
        {
            _settables.Add("Position");
            Hashtable metadata = new Hashtable();
            metadata.Add("Units", "mm");
            _propsMetadata.Add("Position", metadata);
            ProcessActions(new List<Delegate> { new Action(Home), new Action<double>(Move) });
        }

        public void Home()
        {
            ChangePosition(0);
            RaiseActionCompleted("Home");
        }

        public void Move(double distance)
        {
            ChangePosition(_position + distance);
            RaiseActionCompleted("Move");
        }

        public override T GetProperty<T>(string propName)
        {
            if (propName == "Position")
            {
                // The double is boxed and then unboxed, so T must be exactly double; asking for
                // Position as int or float fails the cast.
                return (T)(object)_position;
            }
            return default(T);
        }

        public override bool SetProperty<T>(string propName, T val)
        {
            if (propName == "Position")
            {
                ChangePosition(Convert.ToDouble(val));
                return true;
            }
            return false;
        }

        private void ChangePosition(double position)
        {
            _position = position;
            RaisePropertyChanged("Position", position);
        }
    }

    public class ConsolePropertySink : PropertyChangedSink
    {
        protected override void OnNotifyPropertyChanged(string paramKey, object value)
        {
            Console.WriteLine("  notified: {0} = {1}", paramKey, value);
        }
    }

    public class ConsoleActionSink : ActionCompletedSink
    {
        protected override void OnNotifyActionCompleted(string actionName)
        {
            Console.WriteLine("  notified: {0} completed", actionName);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            Uri address = new Uri("http://127.0.0.1:8733/Stage");
            Stage stage = new Stage();
            // The sinks subscribe on the server-side object, so notifications print from the host
            // side rather than arriving over the HTTP channel.
            stage.PropertyChanged += new ConsolePropertySink().FirePropertyChanged;
            stage.ActionCompleted += new ConsoleActionSink().FireActionCompleted;
            ServiceHost host = new ServiceHost(stage, address);
            host.AddServiceEndpoint(typeof(IApi), new BasicHttpBinding(), "");
            host.Open();
            ChannelFactory<IApi> factory = new ChannelFactory<IApi>(new BasicHttpBinding(), new EndpointAddress(address));
            IApi client = factory.CreateChannel();

            foreach (string property in client.GetProperties())
            {
                Console.WriteLine("property {0} ({1})", property, client.GetPropertyMetadata(property)["Units"]);
            }
            Console.WriteLine("actions: {0}", string.Join(", ", client.GetActions()));
            client.RegisterForPropertyChangeNotification("Position");
            client.SetProperty("Position", 0.0);
            // With no arguments, one move of 1.5 is made: starting from 0, the loop prints
            // Position = 1.5 mm.
            string[] distances = args.Length > 0 ? args : new string[] { "1.5" };
            foreach (string distance in distances)
            {
                // Invariant culture makes a dot the decimal separator whatever the machine's
                // locale.
                client.DoAction("Move", new object[] { double.Parse(distance, CultureInfo.InvariantCulture) });
                double position;
                client.GetProperty("Position", out position);
                Console.WriteLine("Move({0}): Position = {1} mm", distance, position);
            }
            // Home sets the position back to 0, which prints a notification for Position = 0
            // followed by the Home completion.
            client.DoAction("Home", null);

            factory.Close();
            host.Close();
        }
    }
}
