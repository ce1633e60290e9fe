// Stand-in for Microsoft.Xna.Framework.Storage, which MonoGame does not have. The storage device is
// a folder on disk under the user's local application data folder, and each container is a
// sub-folder of it named after the container; its files are real files.
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string root;

        StorageDevice(string root) { this.root = root; }

        /// <summary>
        /// Fixed at true in this stub, while XNA's StorageDevice.IsConnected reports whether the
        /// device is still attached, so callers here never see a device go away.
        /// </summary>
        public bool IsConnected { get { return true; } }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Begin(new StorageDevice(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create), "Gateways")), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(root, displayName);
            Directory.CreateDirectory(folder);
            return Begin(new StorageContainer(folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }

        static IAsyncResult Begin(object value, AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult(state) { Value = value };
            if (callback != null)
                callback(result);
            return result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;

        internal StorageContainer(string folder) { this.folder = folder; }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(Path.Combine(folder, file), mode, access, share);
        }

        public void Dispose() { }
    }
}
