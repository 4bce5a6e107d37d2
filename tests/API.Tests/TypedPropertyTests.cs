/*
 * Checks that typed get and set calls reach an API's overrides with their own type parameter. It
 * also checks that an Application can be served over WCF basic HTTP as a single shared instance.
 * The first test relies on TestApi keeping a separate value per name and type. The second relies
 * on one ServedApi object whose state persists from a set, through an action, to a get.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Xunit;

namespace Agilent.Instrument.Api.Tests
{
    public class TypedPropertyTests
    {
        /// <summary>
        /// Minimal Application whose single Position is stored as a double, and the casts require
        /// double for both get and set.
        /// </summary>
        private class ServedApi : Application
        {
            private double _position;

            public ServedApi()
            {
                _settables.Add("Position");
                ProcessActions(new List<Delegate> { new Action<double>(Move) });
            }

            public void Move(double distance)
            {
                _position += distance;
            }

            public override T GetProperty<T>(string propName)
            {
                return (T)(object)_position;
            }

            public override bool SetProperty<T>(string propName, T val)
            {
                _position = (double)(object)val;
                return true;
            }
        }

        [Fact]
        public void TypedOperationsReachTheOverridesWithTheirOwnType()
        {
            IApi api = new TestApi();

            api.SetProperty("Speed", 5L);
            api.SetProperty("Position", 1.25);
            api.SetProperty("Position", new List<int> { 1, 2 });

            long speed;
            double position;
            List<int> positions;
            float unset;
            api.GetProperty("Speed", out speed);
            api.GetProperty("Position", out position);
            api.GetProperty("Position", out positions);
            // Speed was stored only as a long, so asking for a float finds nothing and returns the
            // default 0.
            api.GetProperty("Speed", out unset);
            Assert.Equal(5L, speed);
            Assert.Equal(1.25, position);
            Assert.Equal(new List<int> { 1, 2 }, positions);
            Assert.Equal(0f, unset);
        }

        [Fact]
        public void ApplicationIsServedOverWcfAsOneInstance()
        {
            // Binding to port 0 lets the OS choose a free port; the listener is stopped so the
            // host can take that port over.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Uri address = new Uri("http://127.0.0.1:" + port + "/Api");
            ServiceHost host = new ServiceHost(new ServedApi(), address);
            host.AddServiceEndpoint(typeof(IApi), new BasicHttpBinding(), "");
            host.Open();
            ChannelFactory<IApi> factory = new ChannelFactory<IApi>(new BasicHttpBinding(), new EndpointAddress(address));
            try
            {
                IApi client = factory.CreateChannel();

                Assert.Equal(new List<string> { "Position" }, client.GetProperties());
                client.SetProperty("Position", 2.0);
                client.DoAction("Move", new object[] { 0.5 });
                double position;
                client.GetProperty("Position", out position);
                // Setting 2.0 and then moving by 0.5 on the same instance gives 2.5.
                Assert.Equal(2.5, position);
            }
            finally
            {
                factory.Close();
                host.Close();
            }
        }
    }
}
