// Stand-in for the instrument (a device that cannot be had here), compiled into the main project:
// a simulated three-phase source. It computes its readings and waveform samples from the
// nominal values below; the program creates it at start (MainWindow).
using System;

namespace PelneRix
{
    public class SimInstrument : BaseInstrument
    {
        public double m_Volts = 120;
        public double m_Amps = 5;
        /// <summary>
        /// Angle by which each current lags its voltage, in degrees.
        /// </summary>
        public double m_LagDeg = 30;
        public int m_SamplesPerCycle = 32;
        public int m_Cycles = 2;

        /// <summary>
        /// Sample n of a phase: channel k of a kind is k x 120 degrees behind the first.
        /// </summary>
        private double Sample(bool bCurrent, int phase, int n)
        {
            double rms = bCurrent ? m_Amps : m_Volts;
            double deg = 360.0 * n / m_SamplesPerCycle - phase * 120 - (bCurrent ? m_LagDeg : 0);
            return rms * Math.Sqrt(2) * Math.Sin(deg * Math.PI / 180);
        }

        /// <summary>
        /// Fills the table with m_Cycles cycles of samples, a column per channel of the comma list;
        /// channels whose name starts with I are currents.
        /// </summary>
        public override void GetWaveform(ref FormTable table, string Chans)
        {
            string[] chans = Chans.Split(',');
            table.TableRows.Clear();
            for (int n = 0; n < m_SamplesPerCycle * m_Cycles; n++)
            {
                TableRow row = table.Add();
                for (int k = 0; k < chans.Length; k++)
                    row[chans[k]].Value = Sample(chans[k].StartsWith("I", StringComparison.OrdinalIgnoreCase), k, n).ToString("F3");
            }
        }

        /// <summary>
        /// Va..Vc and Ia..Ic are the RMS of one cycle of samples, VaAng..IcAng their angles; null for
        /// any other tag.
        /// </summary>
        public override string ReadVar(string tag)
        {
            if (tag == null || (tag.Length != 2 && tag.Length != 5))
                return null;
            bool bCurrent = char.ToUpper(tag[0]) == 'I';
            int phase = "abc".IndexOf(char.ToLower(tag[1]));
            if ((!bCurrent && char.ToUpper(tag[0]) != 'V') || phase < 0)
                return null;
            if (tag.Length == 5)
            {
                if (!tag.EndsWith("Ang", StringComparison.OrdinalIgnoreCase))
                    return null;
                double angle = -phase * 120 - (bCurrent ? m_LagDeg : 0);
                return (angle <= -180 ? angle + 360 : angle).ToString("F1");
            }
            double sum = 0;
            for (int n = 0; n < m_SamplesPerCycle; n++)
                sum += Sample(bCurrent, phase, n) * Sample(bCurrent, phase, n);
            return Math.Sqrt(sum / m_SamplesPerCycle).ToString("F2");
        }
    }
}
