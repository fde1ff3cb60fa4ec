/*
 * Demonstrates the phone device API against the in-memory device. It sends DeviceBase's log4net
 * output to the console and gives every device event a console printer. It then registers an
 * account and places one call per extra argument while a line is free. Only after all dialling
 * ends are the calls hung up and the device closed, so each call keeps its line until then.
 */
namespace PELDEBEX.Client.Phone.Device.Example
{
    using System;
    using System.Collections.Generic;
    using log4net;
    using log4net.Config;

    /// <summary>
    /// Registers an account named by the first argument on a two-line MemoryDevice, dials each
    /// further argument, hangs every call up and closes the device, printing the log and events.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // Attaches a console appender to the log4net repository of DeviceBase's assembly, so
            // the device's own log lines print among the event lines.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(DeviceBase).Assembly));

            IDevice device = new MemoryDevice("Example", 2);
            device.OnCalling += printer("OnCalling");
            device.OnBusy += printer("OnBusy");
            device.OnConnected += printer("OnConnected");
            // The caller-id and call-info events carry names and numbers as well, so they get
            // their own lambdas instead of printer.
            device.OnConnectedId += (sender, addressId, callId, name, number, ifBlocked, ifOutOfArea) =>
                Console.WriteLine("OnConnectedId: line {0}, call {1}, {2} {3}", addressId, callId, name, number);
            device.OnEnd += printer("OnEnd");
            device.OnOffering += printer("OnOffering");
            device.OnCallerId += (sender, addressId, callId, name, number, ifBlocked, ifOutOfArea) =>
                Console.WriteLine("OnCallerId: line {0}, call {1}, {2} {3}", addressId, callId, name, number);
            device.OnHold += printer("OnHold");
            device.OnRingBack += printer("OnRingBack");
            device.OnConferencing += (sender, callIds) =>
                Console.WriteLine("OnConferencing: calls {0}", String.Join(", ", callIds));
            device.OnCallInfo += (sender, addressId, callId, callerName, callerNumber, calledName, calledNumber) =>
                Console.WriteLine("OnCallInfo: line {0}, call {1}, from {2} to {3}", addressId, callId, callerNumber, calledNumber);
            device.OnDeviceStatusChanged += (sender, newStatus) =>
                Console.WriteLine("OnDeviceStatusChanged: {0}", newStatus);

            Account account = new Account();
            // At least one argument is needed; with none, args[0] throws IndexOutOfRangeException
            // before anything is dialled.
            account.Name = args[0];
            device.initDevice(account);

            List<int> callIds = new List<int>();
            for (int i = 1; i < args.Length; i++)
            {
                Line line = device.getNextAvailableLine();
                if (line == null)
                {
                    Console.WriteLine("No line is free to dial {0}", args[i]);
                    break;
                }
                int callId = device.dial(line.AddressId, args[i]);
                Console.WriteLine("Call {0}: {1} on {2}", callId, args[i], line.Name);
                callIds.Add(callId);
            }

            foreach (int callId in callIds)
                device.hangUp(callId);
            device.closeDevice();
        }

        private static CallEventHandler printer(string eventName)
        {
            return (sender, addressId, callId) =>
                Console.WriteLine("{0}: line {1}, call {2}", eventName, addressId, callId);
        }
    }
}
