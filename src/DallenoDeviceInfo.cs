/*
 * Holds a device's info text, SN, IP and time since boot as strings for UI binding, and combines
 * them into DisplayString. Nothing here raises PropertyChanged on its own; a caller must call
 * NotifyPropertyChanged or OnPropertyChanged after changing a field.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace PelneRix
{
    public class DallenoDeviceInfo : INotifyPropertyChanged
    {
        //This props for binding UI
        private string m_InfoString = "";
        public string m_SN = "";
        public string m_IP = "";
        public string m_TimeSinceBoot = "(0)";
       

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string DisplayString
        {
            get
            {
                // With no SN the raw info string is shown; otherwise SN plus time since boot, e.g.
                // m_SN "A1" with the default gives "A1 (0)".
                if (m_SN == "")
                {
                    return m_InfoString;
                }
                else
                {
                    return m_SN + " " + m_TimeSinceBoot;
                }
            }
        }

        public IPAddress m_IpAddress;

        

        public DallenoDeviceInfo(String str, string ip)
        {
            m_InfoString = str;
            m_IP = ip;
            // When the text does not parse, TryParse leaves m_IpAddress null while m_IP still
            // keeps the raw text.
            IPAddress.TryParse(ip, out m_IpAddress);
        }
    }
}
