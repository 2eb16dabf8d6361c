// Stands in for Android.Runtime (JNI handle ownership of the binding constructors).
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }
}

namespace Android.Runtime
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Parameter | global::System.AttributeTargets.ReturnValue)]
    public sealed partial class GeneratedEnumAttribute : global::System.Attribute { }
}
