using HTTP;

namespace RestKit
{
    /// <summary>
    /// The requests the game makes to the account server.
    /// </summary>
    public enum RequestTask
    {
        CreateKid,
        UpdateKid,
        DeleteKid,
        FetchKids,
        DriverLicense
    }

    /// <summary>
    /// The account server's answer to one request: its body, or the error when the request failed
    /// (an HTTPException whose message starts with the status code, such as "401 Unauthorized").
    /// </summary>
    public class ResponseRequest
    {
        private readonly RequestTask task;
        private readonly string response;
        private readonly HTTPException error;

        public ResponseRequest(RequestTask task, string response, HTTPException error)
        {
            this.task = task;
            this.response = response;
            this.error = error;
        }

        public bool SuccessRequest()
        {
            return error == null;
        }

        public HTTPException Error()
        {
            return error;
        }

        public RequestTask TypeTask()
        {
            return task;
        }

        public string Response()
        {
            return response;
        }
    }

    public static class CheckErrorResponse
    {
        /// <summary>
        /// An answer refused for its token (status 401) throws; other errors are left to the caller.
        /// </summary>
        public static void CheckUnauthorizedException(HTTPException error)
        {
            if (error != null && error.Message.StartsWith("401"))
            {
                throw new UnauthorizedAccessException(error.Message);
            }
        }
    }

    /// <summary>
    /// The account's token was refused: the player has to log in again.
    /// </summary>
    public class UnauthorizedAccessException : System.Exception
    {
        public UnauthorizedAccessException(string message) : base(message)
        {
        }

        public new string Message()
        {
            return base.Message;
        }
    }
}
