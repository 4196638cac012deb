/*
 * Application exception carrying a message plus an inner exception or a numeric result code;
 * ExceptionType marks which result-code failures occurred.
 */
using System;

namespace Garvanex.Infrastructure.Exceptions
{
    public class GarvanexException : Exception
    {
        public GarvanexException(string message) :base (message)
        {
        }

        /// <summary>
        /// Only this constructor sets ExceptionType; the others leave it at the enum's default
        /// value.
        /// </summary>
        public GarvanexException(string message, int hResult):base(message)
        {
            HResult = hResult;
            ExceptionType = GarvanexExceptionType.CsResult;
        }

        public GarvanexException(string message, Exception innerException) :base (message, innerException)
        {
        }

        public GarvanexExceptionType ExceptionType { get; set; }
    }
}
