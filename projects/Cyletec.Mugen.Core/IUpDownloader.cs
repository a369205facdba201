/*
 * Describes a transfer service that holds a base URL, a cache location, server login info and its
 * clients. Some overloads return an IXferStatus for polling or waiting. Others return an IClient
 * and report through completion and progress handlers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    public interface IUpDownloader
    {
        bool IsAuthenticated { get; }

        string BaseUrl { get; set; }

        string CacheLocation { get; set; }

        IList<IClient> Clients { get; set; }

        IServerInfo Server { get; set; }

        IXferStatus Download( string url, string file );

        IXferStatus Download( IFile piece );

        IXferStatus Upload( string url, string file );

        IClient Download( string url, RunWorkerCompletedEventHandler completedHandler,
            ProgressChangedEventHandler progressHandler, string file, bool autoStart = true, object userobj = null );

        IClient Download( IFile piece, RunWorkerCompletedEventHandler completedHandler,
            ProgressChangedEventHandler progressHandler, bool autoStart = true, object userobj = null );

        /// <summary>
        /// This cancels one IClient, such as one returned by the handler-based overloads, while
        /// CancelAll needs no argument.
        /// </summary>
        void Cancel( IClient client );

        void CancelAll();
    }
}
