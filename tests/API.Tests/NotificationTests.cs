/*
 * Checks how an API fans out property and action notifications to subscribed sinks. The first two
 * tests attach a throwing handler ahead of a recording sink. They expect the throwing handler to
 * run exactly once and then be dropped, while the sink still receives every event. The third test
 * creates TestApi in a separate application domain and expects callbacks to cross back to sinks in
 * the test's domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Agilent.Instrument.Api.Tests
{
    public class NotificationTests
    {
        [Fact]
        public void PropertyChangesReachSubscribersForRegisteredPropertiesOnly()
        {
            TestApi api = new TestApi();
            RecordingPropertySink sink = new RecordingPropertySink();
            int thrown = 0;
            api.PropertyChanged += (name, value) => { thrown++; throw new InvalidOperationException(); };
            api.PropertyChanged += sink.FirePropertyChanged;
            api.RegisterForPropertyChangeNotification("Position");

            api.SetProperty("Position", 1.5);
            // Speed was never registered, so this set must not reach the sink.
            api.SetProperty("Speed", 3);
            api.SetProperty("Position", 2.5);
            api.UnRegisterFromPropertyChangeNotification("Position");
            // After unregistering, the 3.5 set is not delivered, leaving only the two Position
            // events.
            api.SetProperty("Position", 3.5);

            Assert.Equal(new List<string> { "Position=1.5", "Position=2.5" }, sink.Received);
            Assert.Equal(1, thrown);
        }

        [Fact]
        public void ActionCompletionReachesSubscribersAndDropsOneThatThrows()
        {
            TestApi api = new TestApi();
            RecordingActionSink sink = new RecordingActionSink();
            int thrown = 0;
            api.ActionCompleted += name => { thrown++; throw new InvalidOperationException(); };
            api.ActionCompleted += sink.FireActionCompleted;

            api.DoAction("Home", null);
            // The throwing handler is counted only on the first Home, so thrown stays 1 after this
            // second call.
            api.DoAction("Home", null);

            Assert.Equal(new List<string> { "Home", "Home" }, sink.Received);
            Assert.Equal(1, thrown);
        }

        [Fact]
        public void ApiInAnotherDomainCallsBackSinksThroughItsProxy()
        {
            AppDomainSetup setup = new AppDomainSetup();
            // The guest domain loads the test assembly from the same folder so it can create
            // TestApi there.
            setup.ApplicationBase = Path.GetDirectoryName(typeof(TestApi).Assembly.Location);
            AppDomain guest = AppDomain.CreateDomain("guest", null, setup);
            try
            {
                IApi api = (IApi)guest.CreateInstanceAndUnwrap(typeof(TestApi).Assembly.FullName, typeof(TestApi).FullName);
                RecordingPropertySink propertySink = new RecordingPropertySink();
                RecordingActionSink actionSink = new RecordingActionSink();
                api.PropertyChanged += propertySink.FirePropertyChanged;
                api.ActionCompleted += actionSink.FireActionCompleted;

                api.RegisterForPropertyChangeNotification("Position");
                api.SetProperty("Position", 4.0);
                api.DoAction("Home", null);

                // A null lifetime service means the remote object holds no lease, so the proxy
                // does not expire during the test.
                Assert.Null(((MarshalByRefObject)api).GetLifetimeService());
                // The value 4.0 prints as 4 when the sink joins it into the string.
                Assert.Equal(new List<string> { "Position=4" }, propertySink.Received);
                Assert.Equal(new List<string> { "Home" }, actionSink.Received);
            }
            finally
            {
                AppDomain.Unload(guest);
            }
        }
    }
}
