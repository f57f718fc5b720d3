// Stand-in for the cloud risk service client's exceptions.
namespace ScaAppClient.Exceptions;

public class ScaAppClientException : Exception
{
    public ScaAppClientException(string message, Exception? innerException = null) : base(message, innerException) { }
}

public class AuthenticationFailedException : ScaAppClientException
{
    public AuthenticationFailedException(string message) : base(message) { }
}

public class UnexpectedAuthenticationResponseException : ScaAppClientException
{
    public UnexpectedAuthenticationResponseException(string message) : base(message) { }
}

public class SsoNotSupportedException : ScaAppClientException
{
    public SsoNotSupportedException(string message) : base(message) { }
}

public class ForbiddenException : ScaAppClientException
{
    public ForbiddenException(string message) : base(message) { }
}
