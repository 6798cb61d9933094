// Stand-in for the content store that holds the files' bytes: bytes by key, in a folder that
// appsettings.json names.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ContentStoreStub
{
    public class ContentStore
    {
        private readonly string folder;

        public ContentStore(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public void Put(string key, byte[] bytes)
        {
            File.WriteAllBytes(PathOf(key), bytes);
        }

        /// <summary>
        /// Appends to the bytes under the key; answers their length then.
        /// </summary>
        public long Append(string key, byte[] bytes)
        {
            using (FileStream stream = new FileStream(PathOf(key), FileMode.Append))
            {
                stream.Write(bytes, 0, bytes.Length);
                return stream.Length;
            }
        }

        /// <summary>
        /// The bytes under the key, or null.
        /// </summary>
        public byte[] Get(string key)
        {
            string path = PathOf(key);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void Delete(string key)
        {
            File.Delete(PathOf(key));
        }

        private string PathOf(string key)
        {
            return Path.Combine(folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))));
        }
    }
}
