// Stand-in for the maker's BELDERIX.API.Core library, which no package registry serves: only the
// members that the project calls through ILogger.
namespace BELDERIX.API.Core.Logging
{
    /// <summary>
    /// Receives the messages that are shown to the user.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes an information message.
        /// </summary>
        void WriteInformation(string message);

        /// <summary>
        /// Writes a warning message.
        /// </summary>
        void WriteWarning(string message);

        /// <summary>
        /// Writes an error message.
        /// </summary>
        void WriteError(string message);
    }
}
