/*
 * Checks the device contract on a two-line MemoryDevice by driving it through IDevice and
 * comparing two ordered records. One record holds the event strings the subscribers append, the
 * other the log messages DeviceBase renders into a MemoryAppender. xUnit builds a new instance for
 * each test, so the constructor resets log4net and wires fresh subscribers every time. The
 * assertions pin exact strings in exact order, so any change to event order or log wording shows
 * up here.
 */
namespace PELDEBEX.Client.Phone.Device.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using log4net;
    using log4net.Appender;
    using log4net.Config;
    using log4net.Core;
    using log4net.Repository;
    using Xunit;

    /// <summary>
    /// Drives a MemoryDevice through IDevice and reads DeviceBase's log. log4net is global, so
    /// every test stays in this one class and none runs in parallel with another.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Collects every logging event in memory; several tests clear it after setup so that only
        /// the calls under test are compared.
        /// </summary>
        private readonly MemoryAppender m_appender = new MemoryAppender();
        private readonly List<string> m_events = new List<string>();
        /// <summary>
        /// Also kept as the concrete type, because ring exists on MemoryDevice and not on IDevice.
        /// </summary>
        private readonly MemoryDevice m_memoryDevice;
        private readonly IDevice m_device;

        public DeviceTests()
        {
            ILoggerRepository repository = LogManager.GetRepository(typeof(DeviceBase).Assembly);
            // Resetting drops the appenders attached for earlier test instances, so the new
            // MemoryAppender is the only one collecting.
            repository.ResetConfiguration();
            BasicConfigurator.Configure(repository, m_appender);

            m_device = m_memoryDevice = new MemoryDevice("Desk", 2);
            // Each handler appends a short string such as "calling 1 1" (line, then call id), so
            // one assertion can compare a whole run of events in order.
            m_device.OnCalling += (sender, addressId, callId) => m_events.Add("calling " + addressId + " " + callId);
            m_device.OnConnected += (sender, addressId, callId) => m_events.Add("connected " + addressId + " " + callId);
            m_device.OnEnd += (sender, addressId, callId) => m_events.Add("end " + addressId + " " + callId);
            m_device.OnOffering += (sender, addressId, callId) => m_events.Add("offering " + addressId + " " + callId);
            m_device.OnHold += (sender, addressId, callId) => m_events.Add("hold " + addressId + " " + callId);
            m_device.OnCallerId += (sender, addressId, callId, name, number, ifBlocked, ifOutOfArea) =>
                m_events.Add("callerId " + addressId + " " + callId + " " + name + " " + number);
            m_device.OnConferencing += (sender, callIds) => m_events.Add("conference " + String.Join(",", callIds));
            m_device.OnDeviceStatusChanged += (sender, newStatus) => m_events.Add("status " + newStatus);
        }

        /// <summary>
        /// The non-empty name is what makes MemoryDevice report Registered; the gains default to 0,
        /// so levels read 0 unless a test passes others.
        /// </summary>
        private Account register(float speakGainLevel = 0, float micGainLevel = 0)
        {
            Account account = new Account();
            account.Name = "alice";
            account.SpeakGainLevel = speakGainLevel;
            account.MicGainLevel = micGainLevel;
            m_device.initDevice(account);
            return account;
        }

        private string[] logLines()
        {
            return m_appender.GetEvents().Select(loggingEvent => loggingEvent.RenderedMessage).ToArray();
        }

        #region jobs
        [Fact]
        public void lifecycleRegistersReconnectsAndClosesWithItsCalls()
        {
            Account account = register();
            Assert.Equal("Desk", m_device.DeviceName);
            Assert.Same(account, m_device.Account);
            Assert.Equal(DeviceStatus.Registered, m_device.DeviceStatus);

            m_device.dial(1, "5551234");
            m_device.reconnectDevice();
            m_device.closeDevice();

            Assert.Equal(DeviceStatus.Closed, m_device.DeviceStatus);
            Assert.Empty(m_device.getCalls());
            // reconnectDevice fires a second "status Registered", and closeDevice ends the open
            // call (end 1 1) before reporting Closed.
            Assert.Equal(new[] { "status Registered", "calling 1 1", "connected 1 1", "status Registered",
                                 "end 1 1", "status Closed" }, m_events);
        }

        [Fact]
        public void linesAreClonedAndTakenInTurnByCalls()
        {
            register();
            Line[] lines = m_device.getLines();
            Assert.Equal(new[] { 1, 2 }, lines.Select(line => line.AddressId));
            Assert.Equal(new[] { "Line 1", "Line 2" }, lines.Select(line => line.Name));
            // getLines hands out clones, so two calls never return the same Line object.
            Assert.NotSame(lines[0], m_device.getLines()[0]);

            int first = m_device.dial(m_device.getNextAvailableLine().AddressId, "5551234");
            Assert.Equal(2, m_device.getNextAvailableLine().AddressId);
            int second = m_device.dial(2, "5559876");

            Assert.Null(m_device.getNextAvailableLine());
            Assert.Equal(new[] { first, second }, m_device.getCalls());
        }

        [Fact]
        public void callsAreAnsweredHeldDialledFromAHeldCallAndHungUp()
        {
            register();
            int incoming = m_memoryDevice.ring(1, "Bob", "5550001");
            m_device.answer(incoming);
            int outgoing = m_device.dial(2, incoming, "5551234");
            m_device.unhold(incoming);
            m_device.hold(outgoing);
            m_device.hangUp(outgoing);

            Assert.Equal(new[] { incoming }, m_device.getCalls());
            Assert.Equal(new[] { "status Registered", "offering 1 1", "callerId 1 1 Bob 5550001", "connected 1 1",
                                 "hold 1 1", "calling 2 2", "connected 2 2", "connected 1 1", "hold 2 2", "end 2 2" },
                         m_events);
        }

        [Fact]
        public void conferenceJoinsLeavesAndClears()
        {
            register();
            int first = m_device.dial(1, "5551234");
            int second = m_device.dial(2, "5559876");
            m_events.Clear();
            m_appender.Clear();

            m_device.joinConference(new[] { first, second });
            // One join writes four lines: the protected member's enter line with the ids, the
            // event's enter line with the count of ids, the event's leave line and the member's
            // leave line.
            Assert.Equal(new[] { "_joinConference(1, 2) method enter", "OnConferencing event enter: 2 callIds",
                                 "OnConferencing event leaves", "_joinConference() method leave" }, logLines());
            m_device.leaveConference(new[] { first });
            m_device.clearConference();

            // After clearConference the id list is empty and String.Join gives an empty string,
            // hence the trailing space in the last entry.
            Assert.Equal(new[] { "conference 1,2", "conference 2", "conference " }, m_events);
        }

        [Fact]
        public void transfersTakeTheCallsOffTheDevice()
        {
            register();
            int first = m_device.dial(1, "5551234");
            int second = m_device.dial(2, "5559876");
            m_device.blindTransfer(first, "5550000");
            Assert.Equal(new[] { second }, m_device.getCalls());

            int third = m_device.dial(1, "5550001");
            m_device.completeTransfer(second, third);

            Assert.Empty(m_device.getCalls());
            // completeTransfer ends both calls in argument order, call 2 before call 3.
            Assert.Equal(new[] { "end 1 1", "end 2 2", "end 1 3" }, m_events.Where(e => e.StartsWith("end")));
        }

        [Fact]
        public void audioLevelsFollowGainAndMute()
        {
            // Levels are the gains rounded to whole numbers: 3.4 gives 3 and 6.6 gives 7.
            register(3.4f, 6.6f);
            Assert.Equal(3, m_device.getReceiveLevel());
            Assert.Equal(7, m_device.getSendLevel());

            m_device.setSpeakerGainLevel(5f);
            m_device.setMicGainLevel(2f);
            m_device.muteReceive(true);
            Assert.Equal(0, m_device.getReceiveLevel());
            Assert.Equal(2, m_device.getSendLevel());

            m_device.muteSend(true);
            m_device.muteReceive(false);
            Assert.Equal(5, m_device.getReceiveLevel());
            Assert.Equal(0, m_device.getSendLevel());
        }

        [Fact]
        public void membersLogTheirEnterAndLeaveLines()
        {
            register();
            int callId = m_device.dial(1, "5551234");
            m_appender.Clear();

            // The inner hold and dial go straight to the protected members, so they add only event
            // lines and no second enter and leave pair. The logged dial text leaves out the held
            // call id, and getReceiveLevel adds no line at all.
            m_device.dial(2, callId, "5559876");
            m_device.getReceiveLevel();
            m_device.muteSend(true);

            Assert.Equal(new[] { "dial(2, 5559876) method enter",
                                 "OnHold event enter: addressId=1, callId=1", "OnHold event leaves",
                                 "OnCalling event enter: addressId=2, callId=2", "OnCalling event leave",
                                 "OnConnected event enter: addressId=2, callId=2", "OnConnected event leave",
                                 "dial() method leave", "muteSend(true) method enter", "muteSend() method leave" },
                         logLines());
        }
        #endregion

        #region error paths
        [Fact]
        public void failuresAreLoggedAndReachTheCallerUnchanged()
        {
            register();
            m_appender.Clear();

            ArgumentException thrown = Assert.Throws<ArgumentException>(() => m_device.hangUp(99));
            LoggingEvent error = Assert.Single(m_appender.GetEvents(), e => e.Level == Level.Error);
            Assert.Equal("hangUp() exception", error.RenderedMessage);
            // The error line carries the very exception object that reaches the caller, and the
            // method's leave line is still written after it.
            Assert.Same(thrown, error.ExceptionObject);
            Assert.Equal("hangUp() method leave", logLines().Last());

            InvalidOperationException fault = new InvalidOperationException("subscriber");
            // A handler that throws makes dial fail with that same exception object. The log still
            // ends with the event's leave line, then dial's exception and leave lines.
            m_device.OnConnected += (sender, addressId, callId) => { throw fault; };
            Assert.Same(fault, Assert.Throws<InvalidOperationException>(() => m_device.dial(1, "5551234")));
            Assert.Equal(new[] { "OnConnected event leave", "dial() exception", "dial() method leave" },
                         logLines().TakeLast(3));
        }

        [Fact]
        public void nullIdArrayToJoinConferenceThrowsBeforeAnyLogLine()
        {
            register();
            m_appender.Clear();

            // A null id array fails with NullReferenceException before even the enter line is
            // written, so the appender stays empty.
            Assert.Throws<NullReferenceException>(() => m_device.joinConference(null));
            Assert.Empty(m_appender.GetEvents());
        }
        #endregion
    }
}
