// Replacement for the EasyStorage library (no registry serves it), written from the game's calls:
// a save device that reads and writes files in the user's isolated storage, each container being
// a folder there.
using System.IO;
using System.IO.IsolatedStorage;

namespace EasyStorage
{
    /// <summary>
    /// Reads or writes one file through the stream it is handed.
    /// </summary>
    public delegate void FileAction(Stream stream);

    public interface IAsyncSaveDevice
    {
        bool IsReady { get; }

        void Save(string containerName, string fileName, FileAction saveAction);

        bool FileExists(string containerName, string fileName);

        void Load(string containerName, string fileName, FileAction loadAction);
    }

    /// <summary>
    /// Ready as soon as it is made; saves and loads run at once, on the caller's thread.
    /// </summary>
    public class IsolatedStorageSaveDevice : IAsyncSaveDevice
    {
        public bool IsReady
        {
            get { return true; }
        }

        public void Save(string containerName, string fileName, FileAction saveAction)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(containerName);
                using (Stream stream = store.CreateFile(Path.Combine(containerName, fileName)))
                {
                    saveAction(stream);
                }
            }
        }

        public bool FileExists(string containerName, string fileName)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(Path.Combine(containerName, fileName));
            }
        }

        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(Path.Combine(containerName, fileName), FileMode.Open, FileAccess.Read))
            {
                loadAction(stream);
            }
        }
    }
}
