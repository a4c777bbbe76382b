/*
 * Starts a Reader on a free loopback port, points the SDK's port at it and registers a callback
 * that records every event the SDK raises, then blocks until Connected arrives. Tests wait for
 * later events with next or waitFor, which share the events list with record under that list's
 * lock; record pulses the lock on each event so waiters recheck. Dispose closes the SDK's devices
 * before stopping the reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IDTechSDK;
using ReaderStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IDTechSDK.Tests
{
    /// <summary>
    /// Starts the reader stand-in on a free loopback port and connects the SDK to it the way the
    /// demo does (IDT_Augusta.setCallback). Every event the SDK raises is recorded.
    /// </summary>
    public class ReaderTest : IDisposable
    {
        protected readonly Reader reader;
        /// <summary>
        /// Each event is appended and never removed, so a later search also finds events raised
        /// before it was called. Guarded by a lock on the list itself.
        /// </summary>
        protected readonly List<Tuple<DeviceState, byte[], IDTTransactionData, EMV_Callback, RETURN_CODE>> events = new List<Tuple<DeviceState, byte[], IDTTransactionData, EMV_Callback, RETURN_CODE>>();
        /// <summary>
        /// A static shared controller, so every test drives the same SDK instance.
        /// </summary>
        protected static IDT_Augusta sdk { get { return IDT_Augusta.SharedController; } }

        public ReaderTest() : this(false) { }

        protected ReaderTest(bool kb)
        {
            reader = new Reader(kb);
            // The port is chosen and the reader is listening before setCallback, and the
            // constructor then waits up to 5 s for Connected.
            IDTechComm.ReaderPort = freePort();
            reader.Start(IDTechComm.ReaderPort);
            IDT_Augusta.setCallback(record);
            Assert.True(waitFor(DeviceState.Connected), "the SDK did not connect to the stand-in");
        }

        protected virtual void record(IDT_DEVICE_Types type, DeviceState state, byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE code)
        {
            lock (events)
            {
                events.Add(Tuple.Create(state, data, cardData, emvCallback, code));
                // Wakes every thread blocked in next so it can search the list again.
                Monitor.PulseAll(events);
            }
        }

        /// <summary>Waits for an event of state; returns it, or null after timeoutMs.</summary>
        protected Tuple<DeviceState, byte[], IDTTransactionData, EMV_Callback, RETURN_CODE> next(DeviceState state, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (events)
            {
                while (true)
                {
                    // Returns the oldest matching event, not only one newer than the call.
                    var e = events.FirstOrDefault(x => x.Item1 == state);
                    if (e != null)
                        return e;
                    // The remaining time is recomputed after every wake. With a 5000 ms timeout
                    // and a non-matching event at 1200 ms, the next wait is about 3800 ms.
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                        return null;
                    // Wait releases the lock while blocked, so record can add events.
                    Monitor.Wait(events, left);
                }
            }
        }

        protected bool waitFor(DeviceState state, int timeoutMs = 5000)
        {
            return next(state, timeoutMs) != null;
        }

        internal static int freePort()
        {
            // Port 0 makes the OS pick a free port, which is read back and released for the reader
            // to bind.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            Profile.closeAllDevices();
            reader.Stop();
        }
    }
}
