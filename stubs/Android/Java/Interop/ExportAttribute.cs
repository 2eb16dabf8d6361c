// Stands in for Java.Interop's [Export] attribute (the app imports the namespace).
namespace Java.Interop
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Method)]
    public sealed partial class ExportAttribute : global::System.Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { }
    }
}
