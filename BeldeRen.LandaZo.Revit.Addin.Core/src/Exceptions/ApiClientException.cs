/*
 * Exception that carries the numeric status code of a failed API call alongside its message.
 */
using System;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Exceptions
{
    public class ApiClientException : Exception
    {
        public int StatusCode { get; }

        public ApiClientException(int statusCode, string message) : base(message)
        {
            this.StatusCode = statusCode;
        }
    }
}
