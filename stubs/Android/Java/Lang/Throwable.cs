// Stands in for java.lang.Throwable and Exception (Java exceptions are .NET exceptions in Xamarin) and java.net.SocketException, whose name the app tests for.
namespace Java.Lang
{
    public partial class Throwable : global::System.Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public partial class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }
}

namespace Java.Net
{
    public partial class SocketException : Java.Lang.Exception
    {
        public SocketException(string message) : base(message) { }
    }
}
