/*
 * Declares three log severities, valued 0 to 2 in order.
 */
namespace RSetup
{
    public enum LogLevel
    {
        /// <summary>
        /// Info is zero, so an unassigned LogLevel defaults to Info.
        /// </summary>
        Info,
        Warn,
        Error,
    }
}
