namespace PelneRix
{
    /// <summary>
    /// Names of the values kept under HKCU\SOFTWARE\PelneRix.
    /// </summary>
    public enum RegKey { XAML_FILE }

    /// <summary>
    /// Database engine of mg.m_DatabaseConnStr.
    /// </summary>
    public enum ENGINE_TYPE { ENG_UNKNOWN }
}
