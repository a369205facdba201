/*
 * Pairs a release or family Id with the exception its selection raised.
 */
using System;

namespace Cyletec.Mugen
{
    public class SelectionException : Exception
    {
        public Guid Id { get; set; }
        public Exception Exception { get; set; }
    }
}
