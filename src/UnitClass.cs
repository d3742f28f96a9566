namespace PelneRix
{
    /// <summary>
    /// A display unit: its name, the scale from the base unit and the decimals it shows.
    /// </summary>
    public class UnitClass
    {
        public string m_Name;
        public double m_k = 1;
        public int m_Decimals = 2;

        public UnitClass(string name)
        {
            m_Name = name;
        }
    }
}
