using System;

namespace SolsaVia.Services
{
    /// <summary>
    /// An error the service reported. Its ExceptionType picks the subclass.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Maps the server's exception type, with or without its namespace, to the matching
        /// subclass; any other type gives a plain ServiceException.
        /// </summary>
        public static Exception CreateException(string message, string exceptionType, Exception innerException)
        {
            switch (exceptionType?.Substring(exceptionType.LastIndexOf('.') + 1))
            {
                case nameof(ApiServiceException):
                    return new ApiServiceException(message, innerException);
                case nameof(PlayerNotAllowedException):
                    return new PlayerNotAllowedException(message, innerException);
                case nameof(BookingLimitExceededException):
                    return new BookingLimitExceededException(message, innerException);
                default:
                    return new ServiceException(message, innerException);
            }
        }
    }

    /// <summary>
    /// A refusal whose message is meant for the user.
    /// </summary>
    public class ApiServiceException : ServiceException
    {
        public ApiServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class PlayerNotAllowedException : ServiceException
    {
        public PlayerNotAllowedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class BookingLimitExceededException : ServiceException
    {
        public BookingLimitExceededException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The service could not be reached; InnerException holds the network error.
    /// </summary>
    public class ServiceUnreachableException : Exception
    {
        public ServiceUnreachableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The service refused the token (HTTP 401).
    /// </summary>
    public class UnauthorizedAccessException : Exception
    {
        public UnauthorizedAccessException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
