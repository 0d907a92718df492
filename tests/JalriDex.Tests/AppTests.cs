/*
 * Runs the app's replication features end to end, with each test standing in for the other phone.
 * A test either multicasts a device's discovery JSON over UDP on loopback or speaks over TCP
 * through Peer, sending JSON method calls and reading the JSON the phone sends back. Most tests
 * then wait on Phone.Calls for the string a listener call left before checking manager state. All
 * tests share one Phone.Client, the singleton managers and one Phone.Home directory. For that
 * reason some tests first clear what an earlier step left behind, such as older connection-lost
 * entries or a contact manager still registered as transfer listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using BraneRia.Resources;
using com.welvinor.taltalix.core;
using com.welvinor.taltalix.core.Objects;
using com.welvinor.taltalix.managers;
using JalriDex.com.welvinor.taltalix.core;
using JalriDex.com.welvinor.taltalix.core.Objects;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace JalriDex.Tests
{
    /// <summary>
    /// One test for each thing the app does, through the engine as the app joins it: TaltalixReplicationClient, its listeners, the managers.
    /// </summary>
    public class AppTests
    {
        /// <summary>
        /// The discovery test both sends the peer's broadcast to this group and listens on it, so
        /// it also hears the phone's own broadcast.
        /// </summary>
        private static readonly IPAddress MulticastGroup = IPAddress.Parse("224.0.1.1");
        /// <summary>
        /// This is the exact Calls entry for a dropped connection: no device, with the group-left
        /// change type. PeerRequests_AnsweredAndSent waits for it after the other phone closes.
        /// </summary>
        private const string ConnectionLost = "deviceDiscoveryUpdate null eDeviceDiscoveryChangeTypeGroupLeft";

        /// <summary>
        /// Sends the peer's discovery JSON twice on the group. The first copy must give an
        /// advertised-added call for uuid 77, and the second an update rather than a second device.
        /// The phone's own broadcast, heard on the same group, must give no call at all.
        /// </summary>
        [Fact]
        public void Discovery_AddsAPeersBroadcastOnceAndPassesOverItsOwn()
        {
            // Read first so the receive loop below can recognise the phone's own broadcast among
            // the datagrams on the group.
            string myUuid = Phone.Client.getMyDevice().uuid;
            using (UdpClient udp = new UdpClient())
            {
                // ReuseAddress is set before Bind so this socket can share port 2049 with the
                // phone's discovery listener on the same machine.
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, 2049));
                // Joining and sending on the loopback interface keeps all group traffic on this
                // machine, where the phone listens.
                udp.JoinMulticastGroup(MulticastGroup, IPAddress.Loopback);
                udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                // If no matching datagram arrives within 15 seconds, Receive throws instead of
                // blocking the test forever.
                udp.Client.ReceiveTimeout = 15000;

                // The clone leaves the shared Peer.Device JSON unchanged for the pairing test,
                // which builds its target device from it.
                JObject broadcast = (JObject)Peer.Device.DeepClone();
                broadcast["timestamp"] = "55";
                // The datagram is the indented JSON text followed by CR LF, encoded as UTF-8.
                byte[] datagram = Encoding.UTF8.GetBytes(broadcast.ToString() + "\r\n");
                IPEndPoint group = new IPEndPoint(MulticastGroup, 2049);

                // A datagram that is not JSON is passed over on the UI thread, before the peer's.
                TextWriter errors = Console.Error;
                // Anything the phone writes to standard error while handling the bad datagram
                // lands here, so the assertion below can look for an unhandled exception.
                StringWriter shown = new StringWriter();
                Console.SetError(shown);
                try
                {
                    // The two-byte datagram is not JSON.
                    udp.Send(new byte[] { 0x3c, 0x3e }, 2, group);
                    udp.Send(datagram, datagram.Length, group);
                    // The added call follows the peer's datagram, which was sent after the bad
                    // one, so by now the bad one has been dealt with too.
                    Phone.Calls.WaitFor("deviceDiscoveryUpdate 77 eDeviceDiscoveryChangeTypeAdvertisedAdded");
                }
                finally
                {
                    // Restoring in finally matters: if WaitFor throws, later tests still write
                    // errors to the real stream.
                    Console.SetError(errors);
                }
                Assert.DoesNotContain("Unhandled exception", shown.ToString());
                // The same datagram again must be treated as the known device: an update call, and
                // Assert.Single below confirms no second entry.
                udp.Send(datagram, datagram.Length, group);
                Phone.Calls.WaitFor("deviceDiscoveryUpdate 77 eDeviceDiscoveryChangeTypeUpdate");

                // The phone hears its own broadcast too.
                IPEndPoint from = null;
                // Skips every datagram until one holds the phone's uuid pair as indented JSON
                // prints it. The test's own looped-back sends are skipped this way. Receive throws
                // after the 15 second timeout.
                while (!Encoding.UTF8.GetString(udp.Receive(ref from)).Contains("\"uuid\": \"" + myUuid + "\""))
                {
                }
                Thread.Sleep(500);
            }

            // Single fails unless the phone lists exactly one device, which is the peer, both
            // sends having merged.
            TaltalixPeerDevice peer = Assert.Single(Phone.Client.GetAvailableDevices());
            Assert.Equal("77", peer.uuid);
            Assert.Equal("WindowsPhone", peer.os);
            Assert.Equal("127.0.0.5", peer.ipAddress);
            Assert.False(Phone.Calls.Any(call => call.StartsWith("deviceDiscoveryUpdate " + myUuid)));
        }

        /// <summary>
        /// Covers three cases. First the phone starts pairing as sender. Then it answers as
        /// receiver. Last, the app's console program runs as receiver in its own process and
        /// prompts again on input that is not a number.
        /// </summary>
        [Fact]
        public void PicturePairing_BothWays()
        {
            // A singleton: the client reads the target and indexes set here, and writes the
            // received ones back here.
            TaltalixPicturePairManager pairing = TaltalixPicturePairManager.Instance;

            // This phone sends: it opens the connection to the device it found.
            TcpListener otherPhone = new TcpListener(IPAddress.Parse("127.0.0.5"), 6000);
            // The listener is started before StartPicturePairing so the phone's connection to the
            // target device has somewhere to land. AcceptTcpClient below blocks until it connects.
            otherPhone.Start();
            try
            {
                pairing.targetPeerDevice = new TaltalixPeerDevice(Peer.Device.ToString());
                pairing.expectedPictureIndex = 1;
                Phone.Client.StartPicturePairing();
                using (Peer peer = new Peer(otherPhone.AcceptTcpClient()))
                {
                    JObject start = peer.Receive();
                    Assert.Equal("startPicturePairing", (string)start["methodName"]);
                    Assert.Equal(1, (int)start["methodArguments"][0]["methodArgumentValue"]);
                    Assert.Equal(Phone.Client.getMyDevice().uuid, (string)start["fromDevice"]["uuid"]);

                    // The other phone answers with picture 0. The phone must store that as
                    // actualPictureIndex, even though it expected 1.
                    Peer.AssertVoid(peer.Call("completePicturePairing", Peer.Argument("INTEGER", 0)), "completePicturePairing");
                    Phone.Calls.WaitFor("ReceivedCompletePicturePairing");
                    Assert.Equal(0, pairing.actualPictureIndex);
                }
            }
            finally
            {
                // Stopped in finally so port 6000 on this address is free even when an assertion
                // fails.
                otherPhone.Stop();
            }

            // This phone receives: the other phone connects and shows picture 2.
            using (Peer peer = Peer.Connect())
            {
                // As receiver, the start call must set expectedPictureIndex to the argument 2 and
                // take the target device's address from the connecting peer.
                Peer.AssertVoid(peer.Call("startPicturePairing", Peer.Argument("INTEGER", 2)), "startPicturePairing");
                Phone.Calls.WaitFor("ShowPicturePairing");
                Assert.Equal(2, pairing.expectedPictureIndex);
                Assert.Equal("127.0.0.5", pairing.targetPeerDevice.ipAddress);

                // Stands in for the user choosing picture 2. CompletePicturePairing sends this
                // value back over the same connection.
                pairing.actualPictureIndex = 2;
                Phone.Client.CompletePicturePairing();
                JObject complete = peer.Receive();
                Assert.Equal("completePicturePairing", (string)complete["methodName"]);
                Assert.Equal(2, (int)complete["methodArguments"][0]["methodArgumentValue"]);
            }

            // The receiving phone's program asks again until the choice is a number.
            ProcessStartInfo program = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            program.ArgumentList.Add(typeof(BraneRia.Program).Assembly.Location);
            program.ArgumentList.Add("receive");
            program.Environment["PHONE_ADDRESS"] = "127.0.0.6";
            program.Environment["PHONE_HOME"] = Path.Combine(Phone.Home, "receiver");
            using (Process receiver = Process.Start(program))
            {
                try
                {
                    string line;
                    // Reads output lines until the broadcasting text appears. If the program exits
                    // first, ReadLine returns null and Assert.NotNull fails rather than looping
                    // forever.
                    while ((line = receiver.StandardOutput.ReadLine()) != AppResources.BroadcastingPageText1)
                    {
                        Assert.NotNull(line);
                    }
                    using (Peer peer = new Peer(new TcpClient("127.0.0.6", 6000)))
                    {
                        Peer.AssertVoid(peer.Call("startPicturePairing", Peer.Argument("INTEGER", 1)), "startPicturePairing");
                        receiver.StandardInput.WriteLine("one");
                        receiver.StandardInput.WriteLine();
                        receiver.StandardInput.WriteLine("1");
                        JObject complete = peer.Receive();
                        Assert.Equal("completePicturePairing", (string)complete["methodName"]);
                        Assert.Equal(1, (int)complete["methodArguments"][0]["methodArgumentValue"]);
                    }
                }
                finally
                {
                    // Receive mode keeps running after pairing, so the process is killed in
                    // finally, pass or fail.
                    receiver.Kill();
                }
            }
        }

        /// <summary>
        /// Every value is a string. The type goes through "" + type, and supported goes through
        /// bool formatting, so ("Contacts", 3, true) gives type "3" and supported "True".
        /// </summary>
        private static JObject ClassDefinition(string label, int type, bool supported)
        {
            return new JObject
            {
                ["class.data.label"] = label,
                ["class.data.type"] = "" + type,
                ["class.data.version"] = "1",
                ["class.data.supported"] = "" + supported,
            };
        }

        /// <summary>
        /// What the other phone claims: Contacts and Messages supported and Calendar not among
        /// light classes, Photos supported among heavy ones, plus its device information.
        /// </summary>
        private static JObject PeerDefinitions()
        {
            return new JObject
            {
                ["class.definition.key.local.light"] = new JArray(ClassDefinition("Contacts", 3, true), ClassDefinition("Messages", 8, true), ClassDefinition("Calendar", 6, false)),
                ["class.definition.key.local.heavy"] = new JArray(ClassDefinition("Photos", 13, true)),
                ["class.definition.key.device.information"] = new JObject { ["device"] = "Nokia_Lumia 920", ["os"] = "WindowsPhone" },
            };
        }

        /// <summary>
        /// Single throws unless exactly one definition carries the label. The supported value is
        /// returned as its string, "True" or "False".
        /// </summary>
        private static string Supported(JToken definitions, string label)
        {
            return definitions.Single(definition => (string)definition["class.data.label"] == label).Value<string>("class.data.supported");
        }

        /// <summary>
        /// As receiver, the phone answers with a class marked supported only where it supports the
        /// class too. So Messages and Photos come back False although the peer offered them. As
        /// sender, it sends its own list and then takes the peer's returned list.
        /// </summary>
        [Fact]
        public void ClassDefinitions_AsReceiverAndAsSender()
        {
            TaltalixClassDefinitions definitions = TaltalixClassDefinitions.Instance;
            using (Peer peer = Peer.Connect())
            {
                JObject reply = peer.Call("exchangeClassDefinitions", Peer.Argument("JSON_OBJECT", PeerDefinitions()));
                Phone.Calls.WaitFor("didReceiveClassDefinitions");

                Assert.Equal("exchangeClassDefinitions", (string)reply["methodName"]);
                JToken answer = reply["methodReturn"][0]["methodReturnValue"];
                // Contacts is the only class both sides support. Calendar stays False because the
                // peer itself refused it.
                Assert.Equal("True", Supported(answer["class.definition.key.local.light"], "Contacts"));
                Assert.Equal("False", Supported(answer["class.definition.key.local.light"], "Messages"));
                Assert.Equal("False", Supported(answer["class.definition.key.local.light"], "Calendar"));
                Assert.Equal("False", Supported(answer["class.definition.key.local.heavy"], "Photos"));
                Assert.Equal("WindowsPhone", (string)answer["class.definition.key.device.information"]["os"]);
                Assert.Equal(Phone.Client.getMyDevice().imei, (string)answer["class.definition.key.device.information"]["imei"]);

                // The counts split the answer: among light classes, 1 supported (Contacts) and 2
                // unsupported (Messages, Calendar); among heavy classes, 0 supported and 1
                // unsupported (Photos).
                Assert.Equal(1, definitions.supportDataClassesLightCount());
                Assert.Equal(2, definitions.unsupportDataClassesLightCount());
                Assert.Equal(0, definitions.supportDataClassesHeavyCount());
                Assert.Equal(1, definitions.unsupportDataClassesHeavyCount());
                TaltalixClassDefinitionObject contacts = definitions.supportedLightDataClassDefinitionForIndex(0);
                Assert.Equal(("Contacts", 3, true), (contacts.Title, contacts.DataType, contacts.Supported));
                // Index 1 of the unsupported light list is Calendar, so that list keeps the peer's
                // order, with Messages first.
                Assert.Equal("Calendar", definitions.unsupportedLightDataClassDefinitionForIndex(1).Title);
                Assert.False(definitions.unsupportedHeavyDataClassDefinitionForIndex(0).Supported);

                // As sender, the phone sends its full local lists: 6 light and 4 heavy
                // definitions, with Contacts supported and Photos not.
                Phone.Client.SendClassDefinitions();
                JObject sent = peer.Receive();
                Assert.Equal("exchangeClassDefinitions", (string)sent["methodName"]);
                JToken local = sent["methodArguments"][0]["methodArgumentValue"];
                Assert.Equal(6, local["class.definition.key.local.light"].Count());
                Assert.Equal(4, local["class.definition.key.local.heavy"].Count());
                Assert.Equal("True", Supported(local["class.definition.key.local.light"], "Contacts"));
                Assert.Equal("False", Supported(local["class.definition.key.local.heavy"], "Photos"));

                // The peer's return to the phone's own call is what switches Configuration to
                // sender. The supported lists are rebuilt from the returned definitions, again
                // leaving only Contacts.
                peer.Return("exchangeClassDefinitions", "STRING", PeerDefinitions());
                Phone.Calls.WaitFor("didReceiveClassDefinitions");
                Assert.Equal(TaltalixClassDefinitions.EClassDefintionConfiguration.eClassDefinitionConfigurationAsSender, definitions.Configuration);
                Assert.Equal(1, definitions.supportDataClassesLightCount());
                Assert.Equal("Contacts", definitions.supportedLightDataClassDefinitionForIndex(0).Title);
            }
        }

        [Fact]
        public void TransferManifest_SentReceivedAndAcknowledged()
        {
            // One class is transferred (Contacts, type 3, 2 items) and two are skipped, with a
            // total of 2 and the light transfer type. The round trip below must keep every part.
            TaltalixProgressSetupList manifest = new TaltalixProgressSetupList();
            manifest.AddTransferringItem("Contacts", 3, 2);
            manifest.AddSkippedItem("Messages", 8, 0);
            manifest.AddSkippedItem("Reminders", 5, 0);
            manifest.AddTotalCount(2);
            manifest.SetTransferType(TaltalixProgressSetupList.TRANSFER_TYPE_DATA_CLASSES_LIGHT);

            using (Peer peer = Peer.Connect())
            {
                Phone.Client.SendTransferManifest(manifest);
                JObject sent = peer.Receive();
                Assert.Equal("transferManifest", (string)sent["methodName"]);

                // The other phone sends the same manifest back.
                JObject reply = peer.Call("transferManifest", Peer.Argument("JSON_OBJECT", sent["methodArguments"][0]["methodArgumentValue"]));
                Peer.AssertVoid(reply, "transferManifest");
                Phone.Calls.WaitFor("didReceivePrepareToStartTransfer");
                TaltalixProgressSetupList received = Phone.Calls.Setup;
                Assert.Equal(2, received.getTotalCount());
                Assert.Equal(TaltalixProgressSetupList.TRANSFER_TYPE_DATA_CLASSES_LIGHT, received.getTransferType());
                TaltalixProgressSetupItem contacts = Assert.Single(received.getDataList());
                Assert.Equal(("Contacts", 3, 2), (contacts.GetDataName(), contacts.GetDataType(), contacts.GetDataCount()));
                Assert.Equal(2, received.getSkippedDataList().Length);

                // The VOID return to the phone's own transferManifest call is what produces the
                // manifest-sent listener call.
                peer.Return("transferManifest", "VOID", "VOID");
                Phone.Calls.WaitFor("didReceiveTransferManifestSent");
            }
        }

        /// <summary>
        /// Reads the phone's next message, checks it is a sendObject carrying a type 3 object, and
        /// returns that contact JSON.
        /// </summary>
        private static JObject SentContact(Peer peer)
        {
            JObject sent = peer.Receive();
            Assert.Equal("sendObject", (string)sent["methodName"]);
            JObject contact = (JObject)sent["methodArguments"][0]["methodArgumentValue"];
            Assert.Equal(3, (int)contact["data.type"]);
            return contact;
        }

        /// <summary>
        /// A sendObject return with data.type 3. The test sends one per contact, and the phone
        /// sends the next contact only after it.
        /// </summary>
        private static void Acknowledge(Peer peer)
        {
            peer.Return("sendObject", "JSON_OBJECT", new JObject { ["data.type"] = 3 });
        }

        [Fact]
        public void SendingContacts_OneAPerAcknowledgementThenCompleteOrCancelled()
        {
            // The first contact's "Picture" field names this file, relative to Phone.Home.
            File.WriteAllBytes(Path.Combine(Phone.Home, "ann.jpg"), Phone.Jpeg());
            File.WriteAllText(Path.Combine(Phone.Home, "contacts.json"), @"[
              { ""CompleteName"": { ""FirstName"": ""Ann"", ""LastName"": ""Lee"", ""Nickname"": ""Zee"" },
                ""PhoneNumbers"": [ { ""PhoneNumber"": ""555 0100"", ""Kind"": ""Mobile"" }, { ""PhoneNumber"": ""555 0101"", ""Kind"": ""WorkFax"" } ],
                ""EmailAddresses"": [ { ""EmailAddress"": ""ann@example.org"", ""Kind"": ""Work"" } ],
                ""Companies"": [ { ""CompanyName"": ""Acme"", ""JobTitle"": ""Chemist"" } ],
                ""Addresses"": [ { ""Kind"": ""Home"", ""PhysicalAddress"": { ""AddressLine1"": ""1 Elm Road"", ""City"": ""Leeds"", ""PostalCode"": ""LS1"" } } ],
                ""Birthdays"": [ ""1990-03-07"" ],
                ""Picture"": ""ann.jpg"" },
              { ""CompleteName"": { ""FirstName"": ""Bob"" } }
            ]");

            string annId;
            // Removed as transfer listener in finally, so the second manager below, and later
            // tests, are not also driving this one.
            TaltalixContactManager manager = Phone.ContactManager();
            try
            {
                manager.InitDataAsync();
                // The count is 2, for data type 3, once both contacts in contacts.json are read.
                Phone.Calls.WaitFor("dataCountReadComplete 2 3 Contacts");
                using (Peer peer = Peer.Connect())
                {
                    manager.StartTransfer();
                    JObject ann = SentContact(peer);
                    // Kept so the second session can show the same contact gets the same id when
                    // read again.
                    annId = (string)ann["rawaccount.sync3"];
                    Assert.Equal(("Ann", "Lee", "Zee"), ((string)ann["firstname"], (string)ann["lastname"], (string)ann["nickname"][0]["value"]));
                    // Each phone number's label is its Kind from the file, kept in file order.
                    Assert.Equal(new[] { "Mobile:555 0100", "WorkFax:555 0101" }, ann["phone"].Select(phone => phone["label"] + ":" + phone["value"]));
                    Assert.Equal("Work:ann@example.org", ann["email"][0]["label"] + ":" + ann["email"][0]["value"]);
                    Assert.Equal("Acme", (string)ann["company"][0]["value"]["organisation.company"]);
                    Assert.Equal("Chemist", (string)ann["company"][0]["value"]["organisation.title"]);
                    Assert.Equal("Home", (string)ann["address"][0]["label"]);
                    Assert.Equal("1 Elm Road|Leeds|LS1", string.Join("|", ann["address"][0]["value"]["street"], ann["address"][0]["value"]["city"], ann["address"][0]["value"]["postcode"]));
                    Assert.Equal("Birthday:1990-03-07", ann["event"][0]["label"] + ":" + ann["event"][0]["value"]);
                    // The picture travels as base64 image data, and it must decode to an 8 by 6
                    // bitmap.
                    using (SKBitmap avatar = SKBitmap.Decode(Convert.FromBase64String((string)ann["icon.avatar"])))
                    {
                        Assert.Equal((8, 6), (avatar.Width, avatar.Height));
                    }

                    Acknowledge(peer);
                    JObject bob = SentContact(peer);
                    // A contact with only a first name still sends an empty last name and an empty
                    // phone array. It has no avatar key at all.
                    Assert.Equal(("Bob", ""), ((string)bob["firstname"], (string)bob["lastname"]));
                    Assert.Empty(bob["phone"]);
                    Assert.Null(bob["icon.avatar"]);

                    Acknowledge(peer);
                    // Only after the second acknowledgement does the manager report completion,
                    // with count 2 and type 3.
                    Phone.Calls.WaitFor("dataTransferComplete 2 3 Contacts");
                }
            }
            finally
            {
                Phone.Client.removeTransferListener(manager);
            }

            TaltalixContactManager cancelled = Phone.ContactManager();
            try
            {
                cancelled.InitDataAsync();
                Phone.Calls.WaitFor("dataCountReadComplete 2 3 Contacts");
                using (Peer peer = Peer.Connect())
                {
                    // After the first contact goes out, the cancel is made before the
                    // acknowledgement. The acknowledgement then ends in the cancelled call rather
                    // than a second contact.
                    cancelled.StartTransfer();
                    // Read again in a later session, the same contact has the same id.
                    Assert.Equal(annId, (string)SentContact(peer)["rawaccount.sync3"]);
                    cancelled.CancelTransfer();
                    Acknowledge(peer);
                    Phone.Calls.WaitFor("dataManagerWasCancelled Contacts");
                }
            }
            finally
            {
                Phone.Client.removeTransferListener(cancelled);
            }
        }

        /// <summary>
        /// Builds one labelled entry in the shape the phone sends and receives, with the fixed type
        /// "type.not.supplied".
        /// </summary>
        private static JObject Labelled(string label, JToken value)
        {
            return new JObject { ["type"] = "type.not.supplied", ["label"] = label, ["value"] = value };
        }

        /// <summary>
        /// Every address is labelled Home and differs only in its street.
        /// </summary>
        private static JObject Address(string street)
        {
            return Labelled("Home", new JObject { ["street"] = street, ["city"] = "Town", ["postcode"] = "P1", ["region"] = "R", ["country"] = "C" });
        }

        /// <summary>
        /// A received contact is saved to the contact store as one file. Extra entries are spread
        /// over fixed slots by position: the second Mobile becomes AlternateMobileTelephone, and
        /// the three Home addresses become Address, WorkAddress and OtherAddress. Whatever finds no
        /// slot is dropped.
        /// </summary>
        [Fact]
        public void ReceivingContacts_SavedInTheContactStore()
        {
            byte[] picture = Phone.Jpeg();
            JObject contact = new JObject
            {
                ["data.type"] = 3,
                ["rawaccount.sync3"] = "u-1",
                ["rawaccount.sourceid"] = "s-1",
                ["firstname"] = "Dana",
                ["lastname"] = "Reyes",
                ["phone"] = new JArray(Labelled("Mobile", "111"), Labelled("Mobile", "222"), Labelled("Home", "333"), Labelled("Work", "444")),
                ["email"] = new JArray(Labelled("Personal", "a@x.org"), Labelled("Work", "b@x.org"), Labelled("Other", "c@x.org"), Labelled("Other", "d@x.org")),
                ["event"] = new JArray(Labelled("Birthday", "1984-02-29")),
                ["address"] = new JArray(Address("1 A St"), Address("2 B St"), Address("3 C St"), Address("4 D St")),
                ["company"] = new JArray(Labelled("organisation.company", new JObject { ["organisation.company"] = "Initech", ["organisation.title"] = "Analyst", ["organisation.office.location"] = "Austin" })),
                ["note"] = new JArray(Labelled("", "Likes tea")),
                ["icon.avatar"] = Convert.ToBase64String(picture),
            };

            using (Peer peer = Peer.Connect())
            {
                // The reply echoes data.type 3, and the count update says one object of type 3 has
                // been received.
                JObject reply = peer.Call("sendObject", Peer.Argument("STRING", contact));
                Assert.Equal(3, (int)reply["methodReturn"][0]["methodReturnValue"]["data.type"]);
                Phone.Calls.WaitFor("dataCountUpdated 1 3");
            }

            // Waits for Dana's file to hold a DisplayPicture, so the checks below run on the
            // finished save.
            string text = StoredDana("DisplayPicture\": \"");
            Assert.NotNull(text);
            // The birthday is stored as a date and time at midnight.
            Assert.Contains("\"Birthdate\": \"1984-02-29T00:00:00", text);
            JObject saved = JObject.Parse(text);
            Assert.Equal("Reyes", (string)saved["FamilyName"]);
            JObject properties = (JObject)saved["Properties"];
            string Property(string key) => (string)properties[key];
            Assert.Equal(("111", "222", "333", "444"), (Property("MobileTelephone"), Property("AlternateMobileTelephone"), Property("Telephone"), Property("WorkTelephone")));
            Assert.Equal(("a@x.org", "b@x.org", "c@x.org"), (Property("Email"), Property("WorkEmail"), Property("OtherEmail")));
            Assert.Equal(("1 A St", "2 B St", "3 C St"), ((string)properties["Address"]["StreetAddress"], (string)properties["WorkAddress"]["StreetAddress"], (string)properties["OtherAddress"]["StreetAddress"]));
            Assert.Equal(("Town", "P1", "R", "C"), ((string)properties["Address"]["Locality"], (string)properties["Address"]["PostalCode"], (string)properties["Address"]["Region"], (string)properties["Address"]["Country"]));
            // The second Other email and the fourth address find no free slot, so neither appears
            // anywhere in the saved properties.
            Assert.DoesNotContain("d@x.org", properties.ToString());
            Assert.DoesNotContain("4 D St", properties.ToString());
            Assert.Equal(("Initech", "Analyst", "Austin"), (Property("CompanyName"), Property("JobTitle"), Property("OfficeLocation")));
            Assert.Equal("Likes tea", Property("Notes"));
            // The stored picture, read back as bytes from its JSON value, must equal the bytes
            // sent.
            Assert.Equal(picture, saved["DisplayPicture"].ToObject<byte[]>());

            // Sent again, the same contact updates the one saved.
            contact["note"] = new JArray(Labelled("", "Plays chess"));
            using (Peer peer = Peer.Connect())
            {
                peer.Call("sendObject", Peer.Argument("STRING", contact));
                // The count goes to 2 because a second object was received. StoredDana's
                // SingleOrDefault would throw if that had made a second file for the same given
                // name.
                Phone.Calls.WaitFor("dataCountUpdated 2 3");
            }
            Assert.Contains("Plays chess", StoredDana("Plays chess"));
        }

        /// <summary>The one contact store file of Dana, once it holds that text; null if it never does.</summary>
        private static string StoredDana(string holding)
        {
            // Polls up to 50 times, 100 ms apart, so about five seconds. It rereads every file in
            // ContactStore each time. SingleOrDefault throws when more than one file holds the
            // given name, which is how a duplicate save fails the test. If time runs out, the last
            // text read is returned.
            string text = null;
            for (int tries = 0; tries < 50 && (text == null || !text.Contains(holding)); tries++)
            {
                Thread.Sleep(100);
                text = Directory.GetFiles(Path.Combine(Phone.Home, "ContactStore"))
                    .Select(File.ReadAllText).Where(stored => stored.Contains("\"GivenName\": \"Dana\"")).SingleOrDefault();
            }
            return text;
        }

        /// <summary>
        /// Asks the phone whether the path exists with that length. It checks the return type is
        /// BOOLEAN and hands back its value, "TRUE" or "FALSE".
        /// </summary>
        private static string DoesFileExist(Peer peer, string path, long length)
        {
            JObject reply = peer.Call("DoesFileExist", Peer.Argument("STRING", path), Peer.Argument("LONG", length));
            Assert.Equal("BOOLEAN", (string)reply["methodReturn"][0]["methodReturnType"]);
            return (string)reply["methodReturn"][0]["methodReturnValue"];
        }

        [Fact]
        public void PeerRequests_AnsweredAndSent()
        {
            // Five bytes go into the app's isolated storage, so below only length 5 gives TRUE and
            // length 6 gives FALSE.
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream file = storage.CreateFile("jalridex-test.bin"))
            {
                file.Write(new byte[5], 0, 5);
            }

            using (Peer peer = Peer.Connect())
            {
                // Two requests in one read: each is answered.
                peer.SendRaw(Peer.Request("keepAlive") + Peer.Request("ShowScreen", Peer.Argument("INTEGER", 2)));
                Peer.AssertVoid(peer.Receive(), "keepAlive");
                Peer.AssertVoid(peer.Receive(), "ShowScreen");
                Phone.Calls.WaitFor("didReceiveShowScreen 2");
                Peer.AssertVoid(peer.Call("cancelTransfer"), "cancelTransfer");
                Phone.Calls.WaitFor("didReceiveCancelTransfer");
                Peer.AssertVoid(peer.Call("endTransfer"), "endTransfer");
                Phone.Calls.WaitFor("didReceiveTransferComplete");

                Assert.Equal("TRUE", DoesFileExist(peer, "jalridex-test.bin", 5));
                Assert.Equal("FALSE", DoesFileExist(peer, "jalridex-test.bin", 6));
                Assert.Equal("FALSE", DoesFileExist(peer, "jalridex-missing.bin", 5));
                Peer.AssertVoid(peer.Call("FileReceived", Peer.Argument("STRING", "a.jpg"), Peer.Argument("LONG", 5)), "FileReceived");

                // Bare line-break and NUL characters are sent, then an unfinished JSON request,
                // each with a pause so the phone reads them apart. The keepAlive after them must
                // still be answered.
                peer.SendRaw("\n\r\0");
                Thread.Sleep(300);
                peer.SendRaw("{\"methodName\": \n\r\0");
                Thread.Sleep(300);
                Peer.AssertVoid(peer.Call("keepAlive"), "keepAlive");

                // Calls the phone starts itself go out on the same connection, in this order. The
                // recommended-apps screen arrives as the integer 2.
                Phone.Client.CancelTransfer();
                Assert.Equal("cancelTransfer", (string)peer.Receive()["methodName"]);
                Phone.Client.SendShowScreen(JalriDexConstants.EScreenNames.eScreenRecommendedApps);
                JObject showScreen = peer.Receive();
                Assert.Equal("ShowScreen", (string)showScreen["methodName"]);
                Assert.Equal(2, (int)showScreen["methodArguments"][0]["methodArgumentValue"]);
                Phone.Client.SendTransferComplete();
                Assert.Equal("endTransfer", (string)peer.Receive()["methodName"]);
            }

            // The other phone closes the connection: the phone stops reading and tells the app.
            using (Peer peer = Peer.Connect())
            {
                // Loops until Calls holds no earlier ConnectionLost entry, so the wait after Close
                // can only be met by this connection's loss.
                while (Phone.Calls.Any(call => call == ConnectionLost))
                {
                    Phone.Calls.WaitFor(ConnectionLost);
                }
                peer.Close(false);
                Phone.Calls.WaitFor(ConnectionLost);
            }

            // The other phone resets the connection: sending to it fails without harm, and the phone still answers.
            using (Peer peer = Peer.Connect())
            {
                peer.Close(true);
                Thread.Sleep(300);
                Phone.Client.SendTransferComplete();
            }
            Peer.Connect().Dispose();
        }

        /// <summary>
        /// PHONE_WIFI decides the network state: a name means connected on that network, and an
        /// empty value means not connected. Without Wi-Fi, Main in send mode returns 1 after
        /// printing the no-Wi-Fi title and message.
        /// </summary>
        [Fact]
        public void WiFi_FollowsThePhonesNetwork()
        {
            // The original value is saved so finally can restore it for other tests, together with
            // standard output.
            string network = Environment.GetEnvironmentVariable("PHONE_WIFI");
            TextWriter console = Console.Out;
            try
            {
                Environment.SetEnvironmentVariable("PHONE_WIFI", "HomeNet");
                Assert.True(TaltalixNetworkManager.isConnected);
                Assert.Equal("HomeNet", TaltalixNetworkManager.WiFiNetworkName());

                Environment.SetEnvironmentVariable("PHONE_WIFI", "");
                Assert.False(TaltalixNetworkManager.isConnected);
                Assert.Null(TaltalixNetworkManager.WiFiNetworkName());

                StringWriter shown = new StringWriter();
                Console.SetOut(shown);
                Assert.Equal(1, BraneRia.Program.Main(new[] { "send" }));
                Assert.StartsWith(AppResources.NoWiFiDialogTitle + Environment.NewLine + AppResources.NoWiFiDialogMessage, shown.ToString());
            }
            finally
            {
                Console.SetOut(console);
                Environment.SetEnvironmentVariable("PHONE_WIFI", network);
            }
        }

        /// <summary>
        /// The two known values come from the embedded resource. The loop also fails with the
        /// property's name for any public static string resource that is null or empty.
        /// </summary>
        [Fact]
        public void Resources_ComeFromTheEmbeddedResource()
        {
            Assert.Equal("No Wi-Fi", AppResources.NoWiFiDialogTitle);
            Assert.Equal("LeftToRight", AppResources.ResourceFlowDirection);
            foreach (PropertyInfo text in typeof(AppResources).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(property => property.PropertyType == typeof(string)))
            {
                Assert.False(string.IsNullOrEmpty((string)text.GetValue(null)), text.Name);
            }
        }
    }
}
