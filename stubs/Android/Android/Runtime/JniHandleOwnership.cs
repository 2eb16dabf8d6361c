// Stands in for Android.Runtime (JNI handle ownership of the binding constructors, the [Register] attribute).
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.All)]
    public sealed partial class RegisterAttribute : global::System.Attribute
    {
        public RegisterAttribute(string name) { }
    }
}

namespace Android.Runtime
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Parameter | global::System.AttributeTargets.ReturnValue)]
    public sealed partial class GeneratedEnumAttribute : global::System.Attribute { }
}
