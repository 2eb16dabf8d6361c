// Stands in for java.security.MessageDigest (Glide feeds its cache keys to it).
namespace Java.Security
{
    public partial class MessageDigest : Java.Lang.Object
    {
        private readonly global::System.IO.MemoryStream _input = new global::System.IO.MemoryStream();

        public void Update(byte[] input) => _input.Write(input, 0, input.Length);
    }
}
