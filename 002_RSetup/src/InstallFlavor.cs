using System.Windows;

using IWshRuntimeLibrary;

namespace RSetup
{
    /// <summary>
    /// Members take implicit values 0 to 6 in order, so reordering changes each flavor's number.
    /// </summary>
    public enum InstallFlavor
    {
        Sql,
        Client,
        Server,
        MslSql,
        MslServer,
        None,
        Default,
    }
}
