/*
 * Exception type that signals an operation was refused because no usable network connection was
 * available.
 */
using System;

namespace RapidServiceRequest.Services
{
    public class NoNetworkConnectionException : Exception
    {
        public NoNetworkConnectionException()
        {
        }

        public NoNetworkConnectionException(string message) : base(message)
        {
        }
    }
}
