/*
 * Checks the catalogue a derived API exposes. TestApi registers Move twice, yet each action name
 * is expected once and in sorted order. Action metadata should hold the method name and argument
 * types, and registered actions should be dispatched by name. The tests also cover sorted property
 * names with their metadata and a status flag on an alignment server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xunit;

namespace Agilent.Instrument.Api.Tests
{
    public class CatalogueTests
    {
        /// <summary>
        /// Empty subclass, since the test needs only the status property it inherits.
        /// </summary>
        private class Aligner : AlignmentServer
        {
        }

        [Fact]
        public void ActionsAreListedSortedOnceWithTheirArgumentTypes()
        {
            TestApi api = new TestApi();

            Assert.Equal(new List<string> { "Home", "Move" }, api.GetActions());
            Hashtable move = api.GetActionMetadata("Move");
            Assert.Equal("Move", move["MethodName"]);
            Assert.Equal(new Type[] { typeof(double), typeof(int) }, (Type[])move["Arguments"]);
            Hashtable home = api.GetActionMetadata("Home");
            Assert.True(home.ContainsKey("Arguments"));
            // The Arguments key is present but null for a method with no parameters, which differs
            // from a missing key.
            Assert.Null(home["Arguments"]);
            Assert.Null(api.GetActionMetadata("Jump"));
        }

        [Fact]
        public void DoActionRunsTheRegisteredMethodAndIgnoresUnknownNames()
        {
            TestApi api = new TestApi();

            api.DoAction("Move", new object[] { 2.5, 3 });
            api.DoAction("Home", null);
            // An unknown name must neither throw nor add to Calls.
            api.DoAction("Jump", null);

            Assert.Equal(new List<string> { "Move 2.5 3", "Home" }, api.Calls);
        }

        [Fact]
        public void PropertiesAreListedSortedWithTheirMetadata()
        {
            TestApi api = new TestApi();

            Assert.Equal(new List<string> { "Position", "Speed" }, api.GetProperties());
            Assert.Equal("mm", api.GetPropertyMetadata("Position")["Units"]);
            Assert.Null(api.GetPropertyMetadata("Torque"));
        }

        [Fact]
        public void AlignmentServerHoldsItsStatus()
        {
            Aligner server = new Aligner();

            server.AlignmentStatus = true;

            Assert.True(server.AlignmentStatus);
        }
    }
}
