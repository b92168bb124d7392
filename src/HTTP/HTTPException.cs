/*
 * Exception type that carries only a message, passed to Exception.
 */
using System;
namespace HTTP {
    public class HTTPException : Exception {

        public HTTPException(String message):base(message)
        {
        }
    }
}
