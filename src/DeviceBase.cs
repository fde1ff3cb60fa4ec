/*
 * Defines an abstract phone device that wraps every public operation in tracing. Each public
 * method logs entry, forwards to a matching protected abstract member that a concrete device
 * implements, logs and rethrows any exception, and logs exit. Device activity flows the other way:
 * the concrete subclass calls the protected _on helpers, which log and then raise the public
 * events to subscribers, with this instance as sender. The property getters read protected
 * abstract properties, so all device state lives in the subclass. Account is the settings record
 * passed to initDevice.
 */
using System;

using log4net;
using System.Reflection;

using System.Text;

namespace PELDEBEX.Client.Phone.Device
{
    /// <summary>
    /// Abstracted Device class, with all the event declared
    /// </summary>
    public abstract class DeviceBase : IDevice
    {
        // logger
        protected static readonly ILog m_logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #region constructor
        /// <summary>
        /// Only traces construction. The shared static logger is created in the type initializer,
        /// so its name comes from DeviceBase, and every subclass writes its lines under that same
        /// logger.
        /// </summary>
        public DeviceBase()
        {
            m_logger.DebugFormat("DeviceBase()");
        }
        #endregion

        #region Device Properties
        /// <summary>
        /// Each of these three read-only properties forwards to a protected abstract getter. The
        /// value is whatever the concrete device reports at the moment of the call; nothing is
        /// cached at this level.
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
        }

        public DeviceStatus DeviceStatus
        {
            get { return _deviceStatus; }
        }

        public Account Account
        {
            get { return _account; }
        }
        #endregion

        #region Device Methods
        /// <summary>
        /// initalize the Audiocodes device
        /// </summary>
        public void initDevice(Account account)
        {
            // The account is passed straight to _initDevice without being stored or checked here,
            // so a null account reaches the subclass unchanged. Afterwards the Account property
            // reflects whatever the subclass keeps, not this argument.
            m_logger.DebugFormat("initDevice() method enter");
            try
            {
                _initDevice(account);
            }
            catch (Exception ex)
            {
                m_logger.Error("initDevice() exception", ex);
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see the subclass failure after it has been logged once here. The finally
                // block writes the leave line on both the normal and the failing path; the other
                // wrappers follow the same pattern.
                throw;
            }
            finally
            {
                m_logger.DebugFormat("initDevice() method leave");
            }
        }

        /// <summary>
        /// Follows the same enter, forward, log-and-rethrow, leave sequence as initDevice;
        /// releasing the device's resources is entirely up to _closeDevice.
        /// </summary>
        public void closeDevice()
        {
            m_logger.DebugFormat("closeDevice() method enter");
            try
            {
                // close the device, release the resource
                _closeDevice();
            }
            catch (Exception ex)
            {
                m_logger.Error("closeDevice() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("closeDevice() method leave");
            }
        }

        /// <summary>
        /// Returns nothing, so a caller learns the outcome only from an exception or from what the
        /// subclass reports afterwards through the DeviceStatus property or the status-changed
        /// event.
        /// </summary>
        public void reconnectDevice()
        {
            m_logger.DebugFormat("reconnectDevice() method enter");
            try
            {
                _reconnectDevice();
            }
            catch (Exception ex)
            {
                m_logger.Error("reconnectDevice() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("reconnectDevice() method leave");
            }
        }

        /// <summary>
        /// Returns the array from _getLines as is, without copying it. The finally block runs after
        /// the return value has been computed, so the leave line is logged on a normal return as
        /// well.
        /// </summary>
        public Line[] getLines()
        {
            m_logger.DebugFormat("getLines() method enter");
            try
            {
                return _getLines();
            }
            catch (Exception ex)
            {
                m_logger.Error("getLines() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("getLines() method leave");
            }
        }

        /// <summary>
        /// Which line counts as available, and what is returned when none is, is decided entirely
        /// by _getNextAvailableLine.
        /// </summary>
        public Line getNextAvailableLine()
        {
            m_logger.DebugFormat("getNextAvailableLine() method enter");
            try
            {
                return _getNextAvailableLine();
            }
            catch (Exception ex)
            {
                m_logger.Error("getNextAvailableLine() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("getNextAvailableLine() method leave");
            }
        }

        /// <summary>
        /// Returns the int array from _getCalls unchanged; this layer adds only tracing and error
        /// logging.
        /// </summary>
        public int[] getCalls()
        {
            m_logger.DebugFormat("getCalls() method enter");
            try
            {
                return _getCalls();
            }
            catch (Exception ex)
            {
                m_logger.Error("getCalls() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("getCalls() method leave");
            }
        }

        /// <summary>
        /// dial an outgoing call
        /// </summary>
        /// <param name="addressId">identify which line is used for dial out</param>
        /// <param name="number">the dial out number</param>
        /// <returns>the call ID for the dialing call</returns>
        public int dial(int addressId, string number)
        {
            // The dialed number is written to the debug log together with the address ID before
            // the subclass is asked to place the call. The returned call ID is whatever _dial
            // produces.
            m_logger.DebugFormat("dial({0}, {1}) method enter", addressId, number);
            try
            {
                return _dial(addressId, number);
            }
            catch (Exception ex)
            {
                m_logger.Error("dial() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("dial() method leave");
            }
        }

        /// <summary>
        /// dial an outgoing call
        /// </summary>
        /// <param name="addressId">identify which line is used for dial out</param>
        /// <param name="callId">identify which call is taken from an existing call</param>
        /// <param name="number">the dial out number</param>
        /// <returns>the call ID for the dialing call</returns>
        public int dial(int addressId, int callId, string number)
        {
            // This overload passes an existing callId through to the three-argument _dial, so the
            // subclass decides how the new call relates to that call.
            m_logger.DebugFormat("dial({0}, {1}) method enter", addressId, number);
            try
            {
                return _dial(addressId, callId, number);
            }
            catch (Exception ex)
            {
                m_logger.Error("dial() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("dial() method leave");
            }
        }

        /// <summary>
        /// answer, hold, unhold and hangUp take only a call ID; the subclass resolves which line
        /// that call belongs to.
        /// </summary>
        public void answer(int callId)
        {
            m_logger.DebugFormat("answer({0}) method enter", callId);
            try
            {
                _answer(callId);
            }
            catch (Exception ex)
            {
                m_logger.Error("answer() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("answer() method leave");
            }
        }

        /// <summary>
        /// Holding a call here does not raise OnHold; that event is fired only when the subclass
        /// calls _onHold.
        /// </summary>
        public void hold(int callId)
        {
            m_logger.DebugFormat("hold({0}) method enter", callId);
            try
            {
                _hold(callId);
            }
            catch (Exception ex)
            {
                m_logger.Error("hold() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("hold() method leave");
            }
        }

        /// <summary>
        /// Mirrors hold; any state change that results is reported by the subclass through the
        /// event helpers, not by this wrapper.
        /// </summary>
        public void unhold(int callId)
        {
            m_logger.DebugFormat("unhold({0}) method enter", callId);
            try
            {
                _unhold(callId);
            }
            catch (Exception ex)
            {
                m_logger.Error("unhold() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("unhold() method leave");
            }
        }

        /// <summary>
        /// Ending a call here does not raise OnEnd itself; the subclass reports the end through
        /// _onEnd.
        /// </summary>
        public void hangUp(int callId)
        {
            m_logger.DebugFormat("hangUp({0}) method enter", callId);
            try
            {
                _hangUp(callId);
            }
            catch (Exception ex)
            {
                m_logger.Error("hangUp() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("hangUp() method leave");
            }
        }

        public void joinConference(int[] callIds)
        {
            // The IDs are joined only for the log message. For {3, 7}, the loop appends "3", then
            // ", " because the builder is no longer empty, then "7", giving "3, 7". An empty array
            // logs an empty list.
            StringBuilder builder = new StringBuilder();
            // This loop runs before the try block, so a null array throws out of the foreach
            // without passing through the error logging below.
            foreach (int callId in callIds)
            {
                if (builder.Length > 0)
                    builder.Append(", ");

                builder.Append(callId);
            }

            m_logger.DebugFormat("_joinConference({0}) method enter", builder.ToString());
            try
            {
                // The array is handed on as given, so the subclass receives the same instance
                // whose contents were just logged.
                _joinConference(callIds);
            }
            catch (Exception ex)
            {
                m_logger.Error("_joinConference() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("_joinConference() method leave");
            }
        }

        public void leaveConference(int[] callIds)
        {
            // Builds the same comma-separated ID list as joinConference, for logging only. Like
            // there, a null array fails here, outside the try.
            StringBuilder builder = new StringBuilder();
            foreach (int callId in callIds)
            {
                if (builder.Length > 0)
                    builder.Append(", ");

                builder.Append(callId);
            }
            m_logger.DebugFormat("_leaveConference({0}) method enter", builder.ToString());

            try
            {
                _leaveConference(callIds);
            }
            catch (Exception ex)
            {
                m_logger.Error("_leaveConference() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("_leaveConference() method leave");
            }
        }

        /// <summary>
        /// Takes no IDs, so which calls are removed from the conference is left wholly to
        /// _clearConference.
        /// </summary>
        public void clearConference()
        {
            m_logger.DebugFormat("_clearConference() method enter");
            try
            {
                _clearConference();
            }
            catch (Exception ex)
            {
                m_logger.Error("_clearConference() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("_clearConference() method leave");
            }
        }

        /// <summary>
        /// The target number is logged in full, along with the call ID, before _blindTransfer runs.
        /// </summary>
        public void blindTransfer(int callId, string number)
        {
            m_logger.DebugFormat("blindTransfer({0}, {1}) method enter", callId, number);
            try
            {
                _blindTransfer(callId, number);
            }
            catch (Exception ex)
            {
                m_logger.Error("blindTransfer() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("blindTransfer() method leave");
            }
        }

        /// <summary>
        /// Both call IDs are passed in the order they arrive; which one is kept and which is the
        /// transfer target is defined by _completeTransfer.
        /// </summary>
        public void completeTransfer(int callId1, int callId2)
        {
            m_logger.DebugFormat("completeTransfer({0}, {1}) method enter", callId1, callId2);
            try
            {
                _completeTransfer(callId1, callId2);
            }
            catch (Exception ex)
            {
                m_logger.Error("completeTransfer() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("completeTransfer() method leave");
            }
        }

        public void muteReceive(bool ifMute)
        {
            // The flag is logged as the literal text true or false. muteReceive and muteSend take
            // no call ID, so they act on the device as a whole rather than on one call.
            m_logger.DebugFormat("muteReceive({0}) method enter", ifMute ? "true" : "false");
            try
            {
                _muteReceive(ifMute);
            }
            catch (Exception ex)
            {
                m_logger.Error("muteReceive() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("muteReceive() method leave");
            }
        }

        public void muteSend(bool ifMute)
        {
            m_logger.DebugFormat("muteSend({0}) method enter", ifMute ? "true" : "false");
            try
            {
                _muteSend(ifMute);
            }
            catch (Exception ex)
            {
                m_logger.Error("muteSend() exception", ex);
                throw;
            }
            finally
            {
                m_logger.DebugFormat("muteSend() method leave");
            }
        }

        /// <summary>
        /// Unlike the call-control methods, the level getters and gain setters write no enter or
        /// leave lines. Only a failure is logged, and their finally blocks are empty.
        /// </summary>
        public int getReceiveLevel()
        {
            try
            {
                return _getReceiveLevel();
            }
            catch (Exception ex)
            {
                m_logger.Error("getReceiveLevel() exception", ex);
                throw;
            }
            finally
            {
            }
        }

        public int getSendLevel()
        {
            try
            {
                return _getSendLevel();
            }
            catch (Exception ex)
            {
                m_logger.Error("getSendLevel() exception", ex);
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// The float gain is handed over without any range check. The error message names the
        /// protected _setSpeakerGainLevel rather than the public method.
        /// </summary>
        public void setSpeakerGainLevel(float level)
        {
            try
            {
                _setSpeakerGainLevel(level);
            }
            catch (Exception ex)
            {
                m_logger.Error("_setSpeakerGainLevel() exception", ex);
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Works like setSpeakerGainLevel but for the microphone. Account also carries
        /// SpeakGainLevel and MicGainLevel, but nothing in this class applies those values.
        /// </summary>
        public void setMicGainLevel(float level)
        {
            try
            {
                _setMicGainLevel(level);
            }
            catch (Exception ex)
            {
                m_logger.Error("_setMicGainLevel() exception", ex);
                throw;
            }
            finally
            {
            }
        }
        #endregion

        #region Device Events
        /// <summary>
        /// These events are raised only through the protected _on helpers below.
        /// OnWaitForCallEventTimeOut is declared here but not in IDevice, so subscribers need a
        /// DeviceBase reference to reach it.
        /// </summary>
        public event CallEventHandler OnCalling;
        public event CallEventHandler OnBusy;
        public event CallEventHandler OnConnected;
        public event CallerIdEventHandler OnConnectedId;
        public event CallEventHandler OnEnd;
        public event CallEventHandler OnOffering;
        public event CallerIdEventHandler OnCallerId;
        public event CallEventHandler OnHold;
        public event CallEventHandler OnWaitForCallEventTimeOut;
        public event CallEventHandler OnRingBack;
        public event ConferenceEventHandler OnConferencing;
        public event CallInfoEventHandler OnCallInfo;
        public event DeviceStatusChangedHandler OnDeviceStatusChanged;

        /// <summary>
        /// Each _on helper logs, raises its event only if at least one handler is attached, and
        /// logs leave in a finally block. There is no catch, so an exception from a handler
        /// propagates back to the subclass that raised the event, after the leave line has been
        /// written.
        /// </summary>
        protected void _onCalling(int addressId, int callId)
        {
            m_logger.DebugFormat("OnCalling event enter: addressId={0}, callId={1}",
                                                    addressId, callId);
            try
            {
                if (OnCalling != null)
                    OnCalling(this, addressId, callId);
            }
            finally
            {
                m_logger.DebugFormat("OnCalling event leave");
            }
        }

        protected void _onBusy(int addressId, int callId)
        {
            m_logger.DebugFormat("OnBusy event enter: addressId={0}, callId={1}",
                                                    addressId, callId);
            try
            {
                if (OnBusy != null)
                    OnBusy(this, addressId, callId);
            }
            finally
            {
                m_logger.DebugFormat("OnBusy event leave");
            }
        }

        protected void _onConnected(int addressId, int callId)
        {
            m_logger.DebugFormat("OnConnected event enter: addressId={0}, callId={1}",
                                                    addressId, callId);
            try
            {
                if (OnConnected != null)
                    OnConnected(this, addressId, callId);
            }
            finally
            {
                m_logger.DebugFormat("OnConnected event leave");
            }
        }

        /// <summary>
        /// Carries caller ID data for a connected call. The two flags are logged as True or False,
        /// and name and number are passed to handlers exactly as received, null included.
        /// </summary>
        protected void _onConnectedId(int addressId, int callId,
                                        String name, String number,
                                        bool ifBlocked, bool ifOutOfArea)
        {
            m_logger.DebugFormat("OnConnectedId event enter: addressId={0}, callId={1}, name={2}, number={3}, ifBlocked={4}, ifOutOfArea={5}",
                                                        addressId, callId, name, number,
                                                        ifBlocked ? "True" : "False",
                                                        ifOutOfArea ? "True" : "False");
            try
            {
                if (OnConnectedId != null)
                    OnConnectedId(this, addressId,
                                           callId,
                                           name,
                                           number,
                                           ifBlocked,
                                           ifOutOfArea);
            }
            finally
            {
                m_logger.DebugFormat("OnConnectedId event leave");
            }
        }

        protected void _onEnd(int addressId, int callId)
        {
            m_logger.DebugFormat("OnEnd event enter: addressId={0}, callId={1}",
                                                    addressId, callId);
            try
            {
                if (OnEnd != null)
                    OnEnd(this, addressId, callId);
            }
            finally
            {
                m_logger.DebugFormat("OnEnd event leave");
            }
        }

        protected void _onOffering(int addressId, int callId)
        {
            m_logger.DebugFormat("OnOffering event enter: addressId={0}, callId={1}",
                                                    addressId, callId);
            try
            {
                if (OnOffering != null)
                    OnOffering(this, addressId, callId);
            }
            finally
            {
                m_logger.DebugFormat("OnOffering event leave");
            }
        }

        /// <summary>
        /// Has the same parameters and flow as _onConnectedId but raises OnCallerId, using the
        /// CallerIdEventHandler signature shared by both events.
        /// </summary>
        protected void _onCallerId(int addressId, int callId,
                                String name, String number,
                                bool ifBlocked, bool ifOutOfArea)
        {
            m_logger.DebugFormat("OnCallerId event enter: addressId={0}, callId={1}, name={2}, number={3}, ifBlocked={4}, ifOutOfArea={5}",
                                                        addressId, callId, name, number,
                                                        ifBlocked ? "True" : "False",
                                                        ifOutOfArea ? "True" : "False");
            try
            {
                if (OnCallerId != null)
                    OnCallerId(this, addressId, callId, name, number,
                                            ifBlocked, ifOutOfArea);
            }
            finally
            {
                m_logger.DebugFormat("OnCallerId event leave");
            }
        }

        protected void _onHold(int addressId, int callId)
        {
            m_logger.DebugFormat("OnHold event enter: addressId={0}, callId={1}",
                                        addressId, callId);
            try
            {
                if (OnHold != null)
                    OnHold(this, addressId, callId);
            }
            finally
            {
                m_logger.DebugFormat("OnHold event leaves");
            }
        }

        /// <summary>
        /// Raises a timeout notification with the same address-and-call-ID shape as the other call
        /// events. It is the only event here with no IDevice counterpart.
        /// </summary>
        protected void _onWaitForCallEventTimeOut(int addressId, int callId)
        {
            m_logger.DebugFormat("OnWaitForCallEventTimeOut: addressId={0}, callId={1}", addressId, callId);
            try
            {
                if (OnWaitForCallEventTimeOut != null)
                    OnWaitForCallEventTimeOut(this, addressId, callId);
            }
            finally
            {
                m_logger.DebugFormat("OnWaitForCallEventTimeOut event leaves");
            }
        }

        protected void _onRingBack(int addressId, int callId)
        {
            m_logger.DebugFormat("OnRingBack event enter: addressId={0}, callId={1}",
                                        addressId, callId);
            try
            {
                if (OnRingBack != null)
                    OnRingBack(this, addressId, callId);
            }
            finally
            {
                m_logger.DebugFormat("OnRingBack event leaves");
            }
        }

        /// <summary>
        /// callIds.Length is read before the try, so a null array throws before any handler runs.
        /// Every handler receives the same array instance, so a change one handler makes to it is
        /// seen by the next.
        /// </summary>
        protected void _onConferencing(int[] callIds)
        {
            m_logger.DebugFormat("OnConferencing event enter: {0} callIds",
                                        callIds.Length);
            try
            {
                if (OnConferencing != null)
                    OnConferencing(this, callIds);
            }
            finally
            {
                m_logger.DebugFormat("OnConferencing event leaves");
            }
        }

        /// <summary>
        /// Passes the caller's name and number, then the called party's name and number, in the
        /// order CallInfoEventHandler declares them.
        /// </summary>
        protected void _onCallInfo(int addressId, int callId,
                            String callerName, String callerNumber,
                            String calledName, String calledNumber)
        {
            m_logger.DebugFormat("OnCallInfo event enter: addressId={0}, callId={1}, callerName={2}, callerNumber={3}, calledName={4}, calledNumber={5}",
                                        addressId, callId, callerName, callerNumber, calledName, calledNumber);
            try
            {
                if (OnCallInfo != null)
                    OnCallInfo(this, addressId, callId,
                                  callerName, callerNumber,
                                  calledName, calledNumber);
            }
            finally
            {
                m_logger.DebugFormat("OnCallInfo event leaves");
            }
        }

        /// <summary>
        /// newStatus.ToString() gives the enum member name, such as Registered, or the number for a
        /// value outside DeviceStatus. This helper only announces the change; the DeviceStatus
        /// property still reads _deviceStatus, so the subclass must update that value itself to
        /// keep the two in agreement.
        /// </summary>
        protected void _onDeviceStatusChanged(DeviceStatus newStatus)
        {
            m_logger.DebugFormat("OnDeviceStatusChanged event enter: status = {0}",
                    newStatus.ToString());
            try
            {
                if (OnDeviceStatusChanged != null)
                    OnDeviceStatusChanged(this, newStatus);
            }
            finally
            {
                m_logger.DebugFormat("OnDeviceStatusChanged event leaves");
            }
        }
        #endregion

        #region abstract function
        /// <summary>
        /// Subclasses supply all state and behavior through these members. The public wrappers
        /// above call them one to one without any locking, so any thread safety must come from the
        /// implementation.
        /// </summary>
        protected abstract string _deviceName { get; }
        protected abstract DeviceStatus _deviceStatus { get; }
        protected abstract Account _account { get; }

        protected abstract void _initDevice(Account account);
        protected abstract void _closeDevice();
        protected abstract void _reconnectDevice();

        protected abstract Line[] _getLines();
        protected abstract Line _getNextAvailableLine();
        protected abstract int[] _getCalls();

        /// <summary>
        /// Both _dial overloads return the new call's ID, which callers then pass to answer, hold,
        /// hangUp and the transfer methods.
        /// </summary>
        protected abstract int _dial(int addressId, string number);
        protected abstract int _dial(int addressId, int callId, string number);
        protected abstract void _answer(int callId);
        protected abstract void _hold(int callId);
        protected abstract void _unhold(int callId);
        protected abstract void _hangUp(int callId);
        protected abstract void _joinConference(int[] callIds);
        protected abstract void _leaveConference(int[] callIds);
        protected abstract void _clearConference();
        protected abstract void _blindTransfer(int callId, string number);
        protected abstract void _completeTransfer(int callId1, int callId2);
        protected abstract void _muteReceive(bool ifMute);
        protected abstract void _muteSend(bool ifMute);
        protected abstract int _getReceiveLevel();
        protected abstract int _getSendLevel();
        protected abstract void _setSpeakerGainLevel(float level);
        protected abstract void _setMicGainLevel(float level);
        #endregion
    }

    #region structure definition
    /// <summary>
    /// A plain settings holder with public fields and no defaults beyond the language ones: the
    /// strings start as null and the gain levels start at 0.
    /// </summary>
    public class Account
    {
        public String Name;
        public String Password;
        public String SIPProxy;
        public String STUNDomain;
        public float SpeakGainLevel;
        public float MicGainLevel;
    }
    #endregion
}
