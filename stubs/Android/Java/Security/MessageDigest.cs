// Stands in for java.security.MessageDigest (SHA-256 by default; Glide feeds its cache keys to it).
namespace Java.Security
{
    public partial class MessageDigest : Java.Lang.Object
    {
        private readonly global::System.IO.MemoryStream _input = new global::System.IO.MemoryStream();

        public static MessageDigest GetInstance(string algorithm) => new MessageDigest();

        public void Update(byte[] input) => _input.Write(input, 0, input.Length);

        public byte[] Digest() => global::System.Security.Cryptography.SHA256.HashData(_input.ToArray());
    }
}
