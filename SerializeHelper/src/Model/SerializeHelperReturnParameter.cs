/*
 * Result object shared by Serializer and Deserializer. Successful gives the outcome; on failure,
 * Error holds the exception message and Exception holds the exception.
 */
using System;

namespace SerializeHelper.Model
{
    public class SerializeHelperReturnParameter
    {
        public string Error { get; set; }
        public bool Successful { get; set; }
        public Exception Exception { get; set; }

        public SerializeHelperReturnParameter(bool successful, string error = null, Exception exception = null)
        {
            Error = error;
            Successful = successful;
            Exception = exception;
        }
    }
}
