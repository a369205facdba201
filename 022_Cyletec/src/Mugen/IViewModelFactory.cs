using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Interface for object creation
    /// </summary>
    public interface IViewModelFactory
    {
        /// <summary>
        /// Create view model object
        /// </summary>
        /// <typeparam name="TViewModel">Type of the view model</typeparam>
        /// <param name="args">List of arguments</param>
        /// <returns>The view model object</returns>
        TViewModel GetViewModel<TViewModel>(params Tuple<string, object>[] args) where TViewModel : ViewModelBase;
    }
}
