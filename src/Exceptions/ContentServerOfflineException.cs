/*
 * Exception type that passes a caller-supplied message to its base.
 */
using System;

namespace LandeTec.Exceptions
{
    public class ContentServerOfflineException : Exception
    {
        public ContentServerOfflineException(string message) : base(message)
        {
        }
    }
}
