using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.welvinor.taltalix.core;
using com.welvinor.taltalix.core.Interfaces;
using com.welvinor.taltalix.core.Objects;
using com.welvinor.taltalix.managers;
using JalriDex.com.welvinor.taltalix.core.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The engine is a set of singletons bound to fixed ports: one phone for the whole run, one test at a time,
// in the order they are written (discovery before the tests whose messages stop the broadcasts).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("JalriDex.Tests.InWrittenOrder", "JalriDex.Tests")]

namespace JalriDex.Tests
{
    /// <summary>
    /// Sorts each class's test cases into the order their methods are declared in.
    /// </summary>
    public class InWrittenOrder : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // Method tokens rise with the order methods are declared in, so sorting by them keeps
            // the written order without any attribute on the tests.
            return testCases.OrderBy(testCase => ((IReflectionMethodInfo)testCase.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }

    /// <summary>
    /// The phone under test, started once as the app starts it, with its data in a temporary folder.
    /// </summary>
    internal static class Phone
    {
        /// <summary>
        /// Static fields initialise in textual order: Home and Calls must come before Client,
        /// because Start reads both, and Contacts must come after Client, because ContactManager
        /// uses it.
        /// </summary>
        internal static readonly string Home = Directory.CreateTempSubdirectory("jalridex-phone").FullName;
        internal static readonly Recorder Calls = new Recorder();
        internal static readonly TaltalixReplicationClient Client = Start();

        /// <summary>The contact manager the app makes at start; it opens its contact store on another thread.</summary>
        internal static readonly TaltalixContactManager Contacts = ContactManager();

        private static TaltalixReplicationClient Start()
        {
            // Both variables are set before the singleton is first taken, so anything it reads
            // while being created sees the temporary folder and the loopback address.
            Environment.SetEnvironmentVariable("PHONE_HOME", Home);
            Environment.SetEnvironmentVariable("PHONE_ADDRESS", "127.0.0.1");
            TaltalixReplicationClient client = TaltalixReplicationClient.Instance;
            client.connect();
            client.SetDiscoverabilityListener(Calls);
            client.picturePairingListener = Calls;
            client.replicationClientListener = Calls;
            return client;
        }

        /// <summary>A contact manager that reports to Calls and hears the transfer, as the app's pages set it up.</summary>
        internal static TaltalixContactManager ContactManager()
        {
            TaltalixContactManager manager = new TaltalixContactManager();
            manager.uiDelegate = Calls;
            Client.addTransferListener(manager);
            // The store opens on another thread, and waiting for its folder keeps a test from
            // racing it. The result is ignored, so after 5000 ms the manager is returned whether
            // or not the folder exists.
            SpinWait.SpinUntil(() => Directory.Exists(Path.Combine(Home, "ContactStore")), 5000);
            return manager;
        }

        internal static byte[] Jpeg()
        {
            // An 8 by 6 single-colour JPEG at quality 90 gives a small but real picture to send.
            using (SKBitmap bitmap = new SKBitmap(8, 6))
            using (MemoryStream jpeg = new MemoryStream())
            {
                bitmap.Erase(SKColors.Orange);
                bitmap.Encode(jpeg, SKEncodedImageFormat.Jpeg, 90);
                return jpeg.ToArray();
            }
        }
    }

    /// <summary>
    /// Plays the app's pages: records each listener call as a line of text.
    /// </summary>
    internal class Recorder : TaltalixDeviceDiscoveryListener, TaltalixPicturePairingListener,
        TaltalixReplicationClientListener, TaltalixDataManagerUIDelegate
    {
        private readonly List<string> calls = new List<string>();

        internal TaltalixProgressSetupList Setup { get; private set; }

        private void Add(string call)
        {
            lock (calls)
            {
                calls.Add(call);
                // Waiters may each wait for a different call, so all of them are woken to check
                // the list.
                Monitor.PulseAll(calls);
            }
        }

        /// <summary>Waits for that call and takes it off the list.</summary>
        internal void WaitFor(string call)
        {
            // The deadline is fixed once, so wakes for other calls never stretch the wait past 15
            // seconds.
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            lock (calls)
            {
                // Remove takes only the first matching line, so a call recorded twice needs two
                // waits.
                while (!calls.Remove(call))
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    // The check on left comes first because Monitor.Wait throws on a negative span
                    // other than minus one millisecond, which would mean waiting forever.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(calls, left))
                    {
                        // Assert.Fail throws, which ends the loop. The message lists every call
                        // still waiting to be taken.
                        Assert.Fail("No call " + call + " among: " + string.Join(" | ", calls));
                    }
                }
            }
        }

        internal bool Any(Func<string, bool> match)
        {
            lock (calls)
            {
                return calls.Any(match);
            }
        }

        public void deviceDiscoveryUpdate(TaltalixPeerDevice device, EDeviceDiscoveryDeviceType changeType)
        {
            Add("deviceDiscoveryUpdate " + (device == null ? "null" : device.uuid) + " " + changeType);
        }

        public void ShowPicturePairing() { Add("ShowPicturePairing"); }
        public void ReceivedCompletePicturePairing() { Add("ReceivedCompletePicturePairing"); }
        public void didReceiveClassDefinitions() { Add("didReceiveClassDefinitions"); }

        public void didReceivePrepareToStartTransfer(TaltalixProgressSetupList transferSetup)
        {
            // Setup is stored before the call is recorded, so a test woken by that call already
            // sees it.
            Setup = transferSetup;
            Add("didReceivePrepareToStartTransfer");
        }

        public void didReceiveTransferManifestSent() { Add("didReceiveTransferManifestSent"); }
        public void didReceiveTransferComplete() { Add("didReceiveTransferComplete"); }
        public void didReceiveShowScreen(int screenId) { Add("didReceiveShowScreen " + screenId); }
        public void didReceiveCancelTransfer() { Add("didReceiveCancelTransfer"); }
        /// <summary>
        /// Only the count is recorded, so a wait must name it exactly, for example
        /// "dataCountReadUpdate 3".
        /// </summary>
        public void dataCountReadUpdate(int count, int classType, string label) { Add("dataCountReadUpdate " + count); }
        public void dataCountReadComplete(int count, int classType, string label) { Add("dataCountReadComplete " + count + " " + classType + " " + label); }
        public void dataCountUpdated(int count, int classType) { Add("dataCountUpdated " + count + " " + classType); }
        public void dataTransferComplete(int count, int classType, string label) { Add("dataTransferComplete " + count + " " + classType + " " + label); }
        public void dataManagerWasCancelled(TaltalixDataManager manager) { Add("dataManagerWasCancelled " + manager.ClassLabel); }
    }

    /// <summary>
    /// The other phone, played with a plain TCP socket and the wire format: JSON ended by "\n\r\0".
    /// </summary>
    internal sealed class Peer : IDisposable
    {
        internal static readonly JObject Device = JObject.Parse(@"{""ipAddress"":""127.0.0.5"",""manufacture"":""Nokia"",
            ""model"":""Lumia 920"",""deviceID"":""cGVlcg=="",""uuid"":""77"",""os"":""WindowsPhone"",""os.version"":""8.0"",
            ""appplicationDomain"":""com.switch.N.walk"",""AllJoynSupported"":""false""}");

        private const string Terminator = "\n\r\0";
        private readonly TcpClient tcp;
        private readonly NetworkStream stream;
        /// <summary>
        /// Text read past the last terminator is kept here, so a second message that arrives in the
        /// same read is not lost.
        /// </summary>
        private string received = "";

        internal Peer(TcpClient tcp)
        {
            this.tcp = tcp;
            stream = tcp.GetStream();
            // A missing reply throws after 15 seconds instead of hanging the run, which matches
            // the wait in Recorder.
            stream.ReadTimeout = 15000;
        }

        /// <summary>Connects to the phone's port 6000; its answer to keepAlive shows it holds the connection.</summary>
        internal static Peer Connect()
        {
            Peer peer = new Peer(new TcpClient("127.0.0.1", 6000));
            AssertVoid(peer.Call("keepAlive"), "keepAlive");
            return peer;
        }

        internal static JObject Argument(string type, JToken value)
        {
            return new JObject { ["methodArgumentType"] = type, ["methodArgumentValue"] = value };
        }

        internal static void AssertVoid(JObject reply, string methodName)
        {
            Assert.Equal(methodName, (string)reply["methodName"]);
            Assert.Equal("VOID", (string)reply["methodReturn"][0]["methodReturnValue"]);
        }

        internal void SendRaw(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>A call of a method of the phone, as sent.</summary>
        internal static string Request(string methodName, params JObject[] arguments)
        {
            JObject call = new JObject { ["methodName"] = methodName, ["methodArguments"] = new JArray(arguments), ["fromDevice"] = Device };
            return call.ToString(Formatting.None) + Terminator;
        }

        /// <summary>Calls a method of the phone and returns its answer.</summary>
        internal JObject Call(string methodName, params JObject[] arguments)
        {
            SendRaw(Request(methodName, arguments));
            return Receive();
        }

        /// <summary>Answers a call of the phone.</summary>
        internal void Return(string methodName, string returnType, JToken value)
        {
            JObject returned = new JObject { ["methodReturnType"] = returnType, ["methodReturnValue"] = value };
            JObject reply = new JObject { ["methodName"] = methodName, ["methodReturn"] = new JArray(returned), ["fromDevice"] = Device };
            SendRaw(reply.ToString(Formatting.None) + Terminator);
        }

        internal JObject Receive()
        {
            byte[] buffer = new byte[65536];
            while (!received.Contains(Terminator))
            {
                int count = stream.Read(buffer, 0, buffer.Length);
                // Read returns 0 only when the other end has closed.
                Assert.True(count > 0, "the phone closed the connection");
                received += Encoding.UTF8.GetString(buffer, 0, count);
            }
            // The search must be ordinal: a culture-aware IndexOf can skip the "\0" and find the
            // wrong end.
            int end = received.IndexOf(Terminator, StringComparison.Ordinal);
            string message = received.Substring(0, end);
            received = received.Substring(end + Terminator.Length);
            return JObject.Parse(message);
        }

        /// <summary>Closes this side of the connection: gracefully, or with a reset.</summary>
        internal void Close(bool reset)
        {
            // Linger on with a zero timeout makes Close send a reset. With linger off, the close
            // is an ordinary graceful one.
            tcp.LingerState = new LingerOption(reset, 0);
            tcp.Close();
        }

        public void Dispose()
        {
            // The phone is told to drop the device before the socket goes, so the next test starts
            // with no peer.
            Phone.Client.DisconnectFromDevice();
            tcp.Dispose();
        }
    }
}
