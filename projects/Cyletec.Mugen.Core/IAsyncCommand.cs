using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A command that can execute asynchronously.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>
        /// Executes the command asynchronously, without parameters.
        /// </summary>
        Task ExecuteAsync();
    }

    /// <summary>
    /// A command that can execute asynchronously.
    /// </summary>
    /// <typeparam name="T">The parameter type.</typeparam>
    public interface IAsyncCommand<T> : ICommand
    {
        /// <summary>
        /// Executes the command asynchronously with the given parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        Task ExecuteAsync(T parameter);
    }
}
