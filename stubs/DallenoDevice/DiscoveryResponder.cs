// Stand-in for a discovery-answering instrument, written for this project: it answers the
// "DALLENO" datagrams that MsUdpDeviceDetector sends, so discovery can be run without hardware.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DallenoDevice
{
    /// <summary>
    /// Listens on a UDP end point and answers each "DALLENO" datagram, to its sender, with an
    /// identity text.
    /// </summary>
    public class DiscoveryResponder : IDisposable
    {
        private const string m_Request = "DALLENO";
        private readonly IPEndPoint m_EndPoint;
        private readonly byte[] m_Answer;
        private UdpClient m_Client;
        private CancellationTokenSource m_Cancel;
        private Task m_Loop;
        private int m_AnswerCount;

        public DiscoveryResponder(IPEndPoint endPoint, string identity = "BF-SIM 0001")
        {
            m_EndPoint = endPoint;
            m_Answer = Encoding.ASCII.GetBytes(identity);
        }

        /// <summary>
        /// How many requests have been answered since Start.
        /// </summary>
        public int AnswerCount
        {
            get
            {
                return Volatile.Read(ref m_AnswerCount);
            }
        }

        /// <summary>
        /// Binds the end point and starts answering.
        /// </summary>
        public void Start()
        {
            m_Client = new UdpClient(m_EndPoint);
            m_Cancel = new CancellationTokenSource();
            m_Loop = AnswerLoop(m_Cancel.Token);
        }

        /// <summary>
        /// Stops answering and releases the port.
        /// </summary>
        public void Stop()
        {
            if (m_Client != null)
            {
                m_Cancel.Cancel();
                try
                {
                    m_Loop.Wait();
                }
                catch (AggregateException)
                {
                }
                m_Client.Dispose();
                m_Cancel.Dispose();
                m_Client = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task AnswerLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                UdpReceiveResult received;
                try
                {
                    received = await m_Client.ReceiveAsync(token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (SocketException)
                {
                    // Windows reports an earlier answer's unreachable port here; keep listening.
                    continue;
                }
                if (Encoding.ASCII.GetString(received.Buffer) == m_Request)
                {
                    await m_Client.SendAsync(m_Answer, m_Answer.Length, received.RemoteEndPoint);
                    Interlocked.Increment(ref m_AnswerCount);
                }
            }
        }
    }
}
