/*
 * Runs a UDP device search on loopback against a simulated responder and checks what
 * DeviceDetectionCompleted hands back. The first test makes the responder answer at least twice
 * and expects one device. It then starts a second search and expects the first result list to stay
 * as it was. The second test occupies the port the detector needs and expects DetectDevices to
 * fail yet still raise the event with an empty list.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DallenoDevice;
using Xunit;

namespace PelneRix.Tests
{
    public class DeviceDetectorTests
    {
        [Fact]
        public async Task DetectDevices_FindsTheAnsweringDeviceOnce()
        {
            // Binding two probes to port 0 lets the OS pick two free ports; the probes are closed
            // before use, so the ports stay free only as long as nothing else takes them.
            int txPort;
            int rxPort;
            using (UdpClient txProbe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (UdpClient rxProbe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                txPort = ((IPEndPoint)txProbe.Client.LocalEndPoint).Port;
                rxPort = ((IPEndPoint)rxProbe.Client.LocalEndPoint).Port;
            }
            // The responder is bound to rxPort, the last port given to the detector, and its
            // answers carry this text, which is looked for in DisplayString below.
            using (DiscoveryResponder device = new DiscoveryResponder(new IPEndPoint(IPAddress.Loopback, rxPort), "BF-SIM 0001"))
            {
                device.Start();
                // The detector sends again once 2 s have passed at the end of a 1 s receive timeout,
                // so the second request goes out between 2 s and 3 s. 4 s leaves time to read its
                // answer, which must be dropped as a duplicate.
                MsUdpDeviceDetector detector = new MsUdpDeviceDetector(4000, false, txPort, rxPort);
                TaskCompletionSource<List<DallenoDeviceInfo>> completed = new TaskCompletionSource<List<DallenoDeviceInfo>>();
                detector.DeviceDetectionCompleted += (sender, devices) => completed.TrySetResult(devices);

                Assert.True(detector.DetectDevices(IPAddress.Loopback));

                Task finished = await Task.WhenAny(completed.Task, Task.Delay(10000));
                Assert.True(finished == completed.Task, "DeviceDetectionCompleted was not raised");
                // Two or more answers together with a single result below show that the repeated
                // answer was not added again.
                Assert.True(device.AnswerCount >= 2, "the device answered " + device.AnswerCount + " time(s)");
                DallenoDeviceInfo found = Assert.Single(await completed.Task);
                Assert.Equal("127.0.0.1", found.m_IP);
                Assert.Contains("BF-SIM 0001", found.DisplayString);

                // A new search leaves the list handed over by the last one as it was.
                while (detector.IsDetectDevicesRunning)
                {
                    await Task.Delay(50);
                }
                // completed is already set, so this search cannot hand it a new list; awaiting it
                // again gives the first search's list.
                Assert.True(detector.DetectDevices(IPAddress.Loopback));
                detector.StopListener();
                Assert.Single(await completed.Task);
            }
        }

        [Fact]
        public async Task DetectDevices_ReportsATxPortInUse()
        {
            // Port 0 with no address takes a free port on all interfaces, which stays busy while
            // the detector tries to bind it as both its tx and rx port.
            using (UdpClient busy = new UdpClient(0))
            {
                int txPort = ((IPEndPoint)busy.Client.LocalEndPoint).Port;
                MsUdpDeviceDetector detector = new MsUdpDeviceDetector(1000, false, txPort, txPort);
                TaskCompletionSource<List<DallenoDeviceInfo>> completed = new TaskCompletionSource<List<DallenoDeviceInfo>>();
                detector.DeviceDetectionCompleted += (sender, devices) => completed.TrySetResult(devices);

                Assert.False(detector.DetectDevices(IPAddress.Loopback));

                Assert.False(detector.IsDetectDevicesRunning);
                // Even a failed start raises DeviceDetectionCompleted, here with an empty list.
                Task finished = await Task.WhenAny(completed.Task, Task.Delay(5000));
                Assert.True(finished == completed.Task, "DeviceDetectionCompleted was not raised");
                Assert.Empty(await completed.Task);
            }
        }
    }
}
