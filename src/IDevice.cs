/*
 * Declares the contract a phone device exposes and the types it shares with its callers. These are
 * the delegate signatures for call, caller ID, call info, conference and status events, plus the
 * DeviceStatus values. Each handler receives the raising device as sender; all except the
 * conference and status handlers then take an address ID and a call ID.
 */
namespace PELDEBEX.Client.Phone.Device
{
    using System;

    public delegate void CallEventHandler(object sender, int addressId, int callId);

    public delegate void CallerIdEventHandler(object sender, int addressId, int callId, String name, String number,
                                              bool ifBlocked, bool ifOutOfArea);

    public delegate void CallInfoEventHandler(object sender, int addressId, int callId,
                                              String callerName, String callerNumber,
                                              String calledName, String calledNumber);

    public delegate void ConferenceEventHandler(object sender, int[] callIds);

    /// <summary>
    /// Closed is 0, so it is the default value of an unassigned DeviceStatus. Registered is the
    /// only value that is neither Closed nor an error kind.
    /// </summary>
    public enum DeviceStatus
    {
        Closed = 0,
        InitError = 1,
        RequestTimeOut = 2,
        AccountError = 3,
        Registered = 4,
        OtherError = 5
    } ;

    public delegate void DeviceStatusChangedHandler(object sender, DeviceStatus newStatus);

    /// <summary>
    /// DeviceBase implements this interface. It lists no OnWaitForCallEventTimeOut event, so that
    /// notification is not part of this contract.
    /// </summary>
    public interface IDevice
    {
        string DeviceName { get; }
        DeviceStatus DeviceStatus { get; }
        Account Account { get; }

        void initDevice(Account account);
        void closeDevice();
        void reconnectDevice();

        Line[] getLines();
        Line getNextAvailableLine();
        int[] getCalls();

        int dial(int addressId, string number);
        int dial(int addressId, int callId, string number);
        void answer(int callId);
        void hold(int callId);
        void unhold(int callId);
        void hangUp(int callId);

        void joinConference(int[] callIds);
        void leaveConference(int[] callIds);
        void clearConference();
        void blindTransfer(int callId, string number);
        void completeTransfer(int callId1, int callId2);
        void muteReceive(bool ifMute);
        void muteSend(bool ifMute);
        int getReceiveLevel();
        int getSendLevel();
        void setSpeakerGainLevel(float level);
        void setMicGainLevel(float level);

        event CallEventHandler OnCalling;
        event CallEventHandler OnBusy;
        event CallEventHandler OnConnected;
        event CallerIdEventHandler OnConnectedId;
        event CallEventHandler OnEnd;
        event CallEventHandler OnOffering;
        event CallerIdEventHandler OnCallerId;
        event CallEventHandler OnHold;
        event CallEventHandler OnRingBack;
        event ConferenceEventHandler OnConferencing;
        event CallInfoEventHandler OnCallInfo;
        event DeviceStatusChangedHandler OnDeviceStatusChanged;
    }
}
