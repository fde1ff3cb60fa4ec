// Stand-in for a real phone device (hardware or a vendor's SDK), which is not on these machines.
// It keeps its lines, calls, conference and audio settings in memory, and the far end of every
// dialled call answers at once.
namespace PELDEBEX.Client.Phone.Device
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A phone device held in memory, for the example and the tests.
    /// </summary>
    public class MemoryDevice : DeviceBase
    {
        private string m_name;
        private Line[] m_lines;
        private DeviceStatus m_status;
        private Account m_account;

        // call id -> address id of the line it is on
        private SortedDictionary<int, int> m_calls = new SortedDictionary<int, int>();
        private SortedSet<int> m_conference = new SortedSet<int>();
        private int m_lastCallId;

        private bool m_receiveMuted;
        private bool m_sendMuted;
        private float m_speakerGainLevel;
        private float m_micGainLevel;

        #region constructor
        public MemoryDevice(string name, int lineCount)
        {
            m_name = name;
            m_lines = new Line[lineCount];
            for (int n = 1; n <= lineCount; n++)
                m_lines[n - 1] = new Line(n, "Line " + n);
        }
        #endregion

        #region Device Methods
        /// <summary>
        /// An incoming call on the line addressId, from name and number; returns its call id.
        /// </summary>
        public int ring(int addressId, string name, string number)
        {
            int callId = newCall(addressId);
            _onOffering(addressId, callId);
            _onCallerId(addressId, callId, name, number, false, false);
            return callId;
        }

        protected override string _deviceName
        {
            get { return m_name; }
        }

        protected override DeviceStatus _deviceStatus
        {
            get { return m_status; }
        }

        protected override Account _account
        {
            get { return m_account; }
        }

        protected override void _initDevice(Account account)
        {
            m_account = account;
            if (account != null)
            {
                m_speakerGainLevel = account.SpeakGainLevel;
                m_micGainLevel = account.MicGainLevel;
            }
            _reconnectDevice();
        }

        protected override void _reconnectDevice()
        {
            m_status = m_account == null || String.IsNullOrEmpty(m_account.Name)
                ? DeviceStatus.AccountError : DeviceStatus.Registered;
            _onDeviceStatusChanged(m_status);
        }

        protected override void _closeDevice()
        {
            foreach (int callId in _getCalls())
                endCall(callId);
            m_status = DeviceStatus.Closed;
            _onDeviceStatusChanged(m_status);
        }

        protected override Line[] _getLines()
        {
            return Array.ConvertAll(m_lines, line => (Line)line.Clone());
        }

        protected override Line _getNextAvailableLine()
        {
            return Array.Find(m_lines, line => !m_calls.ContainsValue(line.AddressId));
        }

        protected override int[] _getCalls()
        {
            return m_calls.Keys.ToArray();
        }

        protected override int _dial(int addressId, string number)
        {
            if (m_status != DeviceStatus.Registered)
                throw new InvalidOperationException("The device is " + m_status + ", not Registered");

            int callId = newCall(addressId);
            _onCalling(addressId, callId);
            _onConnected(addressId, callId);
            return callId;
        }

        protected override int _dial(int addressId, int callId, string number)
        {
            _hold(callId);
            return _dial(addressId, number);
        }

        protected override void _answer(int callId)
        {
            _onConnected(addressOf(callId), callId);
        }

        protected override void _hold(int callId)
        {
            _onHold(addressOf(callId), callId);
        }

        protected override void _unhold(int callId)
        {
            _onConnected(addressOf(callId), callId);
        }

        protected override void _hangUp(int callId)
        {
            endCall(callId);
        }

        protected override void _joinConference(int[] callIds)
        {
            m_conference.UnionWith(callIds);
            _onConferencing(m_conference.ToArray());
        }

        protected override void _leaveConference(int[] callIds)
        {
            m_conference.ExceptWith(callIds);
            _onConferencing(m_conference.ToArray());
        }

        protected override void _clearConference()
        {
            m_conference.Clear();
            _onConferencing(m_conference.ToArray());
        }

        protected override void _blindTransfer(int callId, string number)
        {
            endCall(callId);
        }

        protected override void _completeTransfer(int callId1, int callId2)
        {
            endCall(callId1);
            endCall(callId2);
        }

        protected override void _muteReceive(bool ifMute)
        {
            m_receiveMuted = ifMute;
        }

        protected override void _muteSend(bool ifMute)
        {
            m_sendMuted = ifMute;
        }

        protected override int _getReceiveLevel()
        {
            return m_receiveMuted ? 0 : (int)Math.Round(m_speakerGainLevel);
        }

        protected override int _getSendLevel()
        {
            return m_sendMuted ? 0 : (int)Math.Round(m_micGainLevel);
        }

        protected override void _setSpeakerGainLevel(float level)
        {
            m_speakerGainLevel = level;
        }

        protected override void _setMicGainLevel(float level)
        {
            m_micGainLevel = level;
        }
        #endregion

        #region calls
        private int newCall(int addressId)
        {
            if (Array.Find(m_lines, line => line.AddressId == addressId) == null)
                throw new ArgumentException("No line has the address id " + addressId, "addressId");

            m_calls[++m_lastCallId] = addressId;
            return m_lastCallId;
        }

        private int addressOf(int callId)
        {
            int addressId;
            if (!m_calls.TryGetValue(callId, out addressId))
                throw new ArgumentException("No call has the id " + callId, "callId");
            return addressId;
        }

        /// <summary>
        /// The call leaves the device and the conference.
        /// </summary>
        private void endCall(int callId)
        {
            int addressId = addressOf(callId);
            m_calls.Remove(callId);
            m_conference.Remove(callId);
            _onEnd(addressId, callId);
        }
        #endregion
    }
}
