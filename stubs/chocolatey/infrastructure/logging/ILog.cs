// Stand-in for chocolatey.lib, which no package registry serves: the logger it writes to.
namespace chocolatey.infrastructure.logging
{
    /// <summary>
    /// Receives what the operations do and each failure.
    /// </summary>
    public interface ILog
    {
        void Info(string message);

        void Error(string message);
    }
}
