using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MsPmClassLibrary;

namespace PelneRix
{
    /// <summary>
    /// Finds instruments by broadcasting "DALLENO" from BroadcastTxPort to BroadcastRxPort and
    /// collecting the replies on a BackgroundWorker.
    /// </summary>
    public class MsUdpDeviceDetector
    {
        #region Declarations

        /// <summary>
        /// Static, so only one DetectDevices call across all instances can set up the broadcast at
        /// a time.
        /// </summary>
        private static Semaphore _CommSemaphore= new Semaphore( 1,1 ); 
       private UdpClient _BroadcastClient;
        private IPEndPoint _ReceiveEndPoint;
        private IPEndPoint _DestinationEndPoint;

        private BackgroundWorker _UdpDeviceBroadcastListener;

        private List<DallenoDeviceInfo> _DetectedDevices;
        public DallenoDeviceInfo FirstDevice;
        private Task _Task;

        public bool IsSearchForBF;
        /// <summary>
        /// Counts the devices found so far, and returns 0 when the list is null.
        /// </summary>
        public int DetectedDeviceCount
        {
            get
            {
                if (_DetectedDevices == null) return 0;
                return _DetectedDevices.Count;
            }
        }

        public bool IsDetectDevicesRunning;

        public int MaxSearchTime;
        public int BroadcastTxPort;
        public int BroadcastRxPort;

        public string DeviceSerialNum;

        public bool IsBusy
        {
            get
            {
                return _UdpDeviceBroadcastListener.IsBusy;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a new PMM is detected during device discovery.
        /// </summary>
        public event EventHandler<DallenoDeviceInfo> NewDeviceDetected;

        /// <summary>
        /// Occurs when device discovery has completed.
        /// </summary>
        public event EventHandler<List<DallenoDeviceInfo>> DeviceDetectionCompleted;
        #endregion

        #region Constructors
        public MsUdpDeviceDetector(int maxSearchTime = 3000, bool bIsSearchForBF = false, int BroadcastTxPort = 8002, int BroadcastRxPort = 8001, string deviceSerialNum = "")
        {
            this.BroadcastTxPort = BroadcastTxPort;
            this.BroadcastRxPort = BroadcastRxPort;
            MaxSearchTime        = maxSearchTime;
            IsSearchForBF        = bIsSearchForBF;
            DeviceSerialNum      = deviceSerialNum;
            _UdpDeviceBroadcastListener = new BackgroundWorker();
            _DetectedDevices = new List<DallenoDeviceInfo>();
            _UdpDeviceBroadcastListener.DoWork += ListenForUdpBroadcasts;
            _UdpDeviceBroadcastListener.RunWorkerCompleted += UdpDeviceBroadcastListener_RunWorkerCompleted;
            _UdpDeviceBroadcastListener.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Runs once the listener ends, whether it timed out or was cancelled. It clears the
        /// running flag and disposes the task that started the search.
        /// </summary>
        private void UdpDeviceBroadcastListener_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsDetectDevicesRunning = false;
            _Task?.Dispose();
        }

        /// <summary>
        /// Starts discovery off the calling thread. The flag is set before the task runs, so
        /// callers see it straight away.
        /// </summary>
        public void SafeDetectDevices()
        {
            IsDetectDevicesRunning = true;
            _Task = Task.Factory.StartNew( () => DetectDevices());
        }

        #endregion

        #region Methods


        /// <summary>
        /// Detects PMMs on the network by broadcasting a request and listening for responses.
        /// </summary>
        /// <param name="broadcastAddress">
        /// The address of the device to broadcast to. If not specified, the local broadcast address is 
        /// is used (i.e. 255.255.255.255)
        /// </param>
        /// <returns>
        /// true of the broadcasting process was able to open a port to listen over; otherwise, false.
        /// </returns>
        public bool DetectDevices(IPAddress broadcastAddress = null)
        {
            IsDetectDevicesRunning = true;
           // Returns false if a search is already running or the semaphore is taken.
           // IsDetectDevicesRunning has already been set to true at this point and is not reset on
           // this path.
           if ( _UdpDeviceBroadcastListener.IsBusy || !_CommSemaphore.WaitOne(0) ) return false;
            // A new list, so the one handed to the last search's completion handlers stays as it was.
            _DetectedDevices = new List<DallenoDeviceInfo>();
            bool bStarted = true;

            if (broadcastAddress == null)
            {
                broadcastAddress = IPAddress.Broadcast;
            }

            try
            {
                // Binds the local Tx port. Failing to bind, for example when the port is already
                // in use, ends the search: the method returns false.
                _BroadcastClient = new UdpClient(BroadcastTxPort);
                _BroadcastClient.EnableBroadcast = true;
                _DestinationEndPoint = new IPEndPoint(broadcastAddress, BroadcastRxPort);
                _ReceiveEndPoint = new IPEndPoint(IPAddress.Any, BroadcastRxPort);

                if (!_UdpDeviceBroadcastListener.IsBusy && !_UdpDeviceBroadcastListener.CancellationPending)
                {
                    // Start listening for broadcast responses.
                    _UdpDeviceBroadcastListener.RunWorkerAsync();
                }
            }
            catch (SocketException socketException)
            {
                // Note: the error code for UDP is 10060, so we won't know if there's an
                // end listener unless the device responds to the message.
                mg.Log( "DetectDevices(): Socket exception occurred while setting up broadcast for devices." + socketException.ToString() );
                bStarted = false;
            }
            catch (Exception exception)
            {
                mg.Log( "DetectDevices(): Error occurred while setting up broadcast for devices. " + exception.ToString() );
                bStarted = false;
            }

            // The semaphore only guards the setup. The listener keeps running on its own after it
            // is released.
            _CommSemaphore.Release();
            if (!bStarted)
            {
                IsDetectDevicesRunning = false;
                TriggerDetectionCompleted( _DetectedDevices );
            }
            return bStarted;
        }

        public void StopListener()
        {
            if ( _UdpDeviceBroadcastListener.IsBusy )
            {
                _UdpDeviceBroadcastListener.CancelAsync();
            }
        }
        /// <summary>
        /// Substring that a reply must contain to be accepted. It is reset to "BF" when
        /// IsSearchForBF is set.
        /// </summary>
        public string nameFlag = "BF";
        
        
        #endregion

        #region DeviceDiscoveryListener

        /// <summary>
        /// Listens for responses from connected PMMs upon broadcasting a device request.
        /// </summary>
        private void ListenForUdpBroadcasts(object sender, DoWorkEventArgs e)
        {
            var strIPAddress = "";
            // Replaces the list instead of clearing it. Lists already passed to
            // DeviceDetectionCompleted handlers are left unchanged.
            _DetectedDevices = new List<DallenoDeviceInfo>();

           
            var bFirst = true;
            if ( IsSearchForBF ) nameFlag = "BF";
            var SearchWatch = new Stopwatch();
            SearchWatch.Start();
            var SendWatch = new Stopwatch();
            SendWatch.Start();
            /*
             * Setting the socket timeout ensures that the client won't wait indefinitely if there's
             * no response to the broadcast message.
             */
            _BroadcastClient.Client.ReceiveTimeout = 1000; // milliseconds

            
            while ( !_UdpDeviceBroadcastListener.CancellationPending && SearchWatch.ElapsedMilliseconds < MaxSearchTime )
            {
 
                try
                {
                    // The request is sent at once, then again whenever more than 2000 ms have
                    // passed since the last send, which covers replies lost in transit.
                    if ( _BroadcastClient != null && ( bFirst || SendWatch.ElapsedMilliseconds > 2000 ) )
                    {
                        var senddata = Encoding.ASCII.GetBytes( "DALLENO" );
                        _BroadcastClient.Send( senddata, senddata.Length, _DestinationEndPoint );
                        SendWatch.Restart();
                        bFirst = false;
                        Console.WriteLine("Sending DALLENO");
                        System.Threading.Thread.Sleep( 100);
                    }
                    // Reads replies until the overall MaxSearchTime runs out. Only a timeout or an
                    // error returns control to the outer loop.
                    while ( SearchWatch.ElapsedMilliseconds < MaxSearchTime )
                    {
                        Console.WriteLine( "Before receive");

                        var receiveBytes = _BroadcastClient.Receive(ref _ReceiveEndPoint);
                        if ( receiveBytes.Length <= 0 ) break;
                            
                        var receivedData = Encoding.ASCII.GetString(receiveBytes);
                        Console.WriteLine( "ReceiveData = " + receivedData);
                        // Packets without nameFlag are ignored, including any echo of the DALLENO
                        // request received on this socket.
                        if ( !receivedData.Contains( nameFlag ) ) continue;

                        strIPAddress = _ReceiveEndPoint.Address.ToString();
                        Console.WriteLine("IP ADDress = " + strIPAddress);
                        var strName = strIPAddress + "  --  " + receivedData;
                        var pmmDevice = new DallenoDeviceInfo(strName, strIPAddress);
                       // With a serial number given, the first matching device is kept and the
                       // inner loop stops. Its answers to later sends are skipped.
                       if ( !string.IsNullOrEmpty( DeviceSerialNum ) )
                       {
                           if ( !pmmDevice.m_SN.Equals( DeviceSerialNum ) || _DetectedDevices.FindIndex(d => d.m_IP.Equals(pmmDevice.m_IP)) >= 0 ) continue;
                           _DetectedDevices.Add( pmmDevice );
                           TriggerNewPmmDevice( pmmDevice);
                           break;
                       }

                       // Without a serial filter, a reply from an IP that is already listed is
                       // skipped, so repeated replies produce one entry per device.
                       if ( _DetectedDevices.FindIndex(d => d.m_IP.Equals(pmmDevice.m_IP)) >= 0 ) continue;
                       _DetectedDevices.Add( pmmDevice );
                       TriggerNewPmmDevice( pmmDevice);


                    }
                }
                catch (SocketException socketException)
                {
                    if ( socketException.ErrorCode == (int)SocketError.TimedOut )
                    {
                        // Timeout has occurred. We won't notify about this because a timeout is 
                        // expected if no device responds to the broadcast.
                        mg.Log( "ListenForUdpBroadcasts(): No devices found within the timeout limit.");
                    }
                    else
                    {
                        mg.Log("ListenForUdpBroadcasts(): Socket exception occurred.");
                    }
                }
                catch (Exception)
                {
                    mg.Log("ListenForUdpBroadcasts(): Error occurred while broadcasting for PMM2 devices.");
                }

                if (_UdpDeviceBroadcastListener.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
            }

            // The completed event fires even when the search is cancelled. Handlers receive the
            // live list, not a copy.
            TriggerDetectionCompleted( _DetectedDevices );
            
            if (_UdpDeviceBroadcastListener.CancellationPending )
            {
                e.Cancel = true;
                _BroadcastClient.Close();
                return;
            }

            _BroadcastClient.Close();
        }

        /// <summary>
        /// Notifies that a new PMM has been detected.
        /// </summary>
        private void TriggerNewPmmDevice(DallenoDeviceInfo pmmDevice)
        {
           
            // FirstDevice is set only when the list holds exactly one device, that is, for the
            // first device found.
            if ( _DetectedDevices.Count == 1 ) FirstDevice =  _DetectedDevices[0];
            // Handlers run on a thread-pool task, so UI handlers have to marshal back to the
            // dispatcher themselves.
            Task.Factory.StartNew(() => NewDeviceDetected?.Invoke(this, pmmDevice));
        }

        /// <summary>
        /// Notifies when PMM device discovery has completed.
        /// </summary>
        private void TriggerDetectionCompleted(List<DallenoDeviceInfo> pmmDevices)
        {
            Task.Factory.StartNew(() => DeviceDetectionCompleted?.Invoke(this, pmmDevices));
        }

        #endregion
    }
}
