// Stands in for the Windows Phone platform: the app's local folder, kept under PHONE_HOME/local.
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using WindowsPhone;

namespace Windows.Storage
{
    /// <summary>
    /// Only two of the platform's options: GenerateUniqueName and FailIfExists are absent.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting,
        OpenIfExists,
    }

    public enum FileAccessMode
    {
        Read,
        ReadWrite,
    }

    public sealed class ApplicationData
    {
        private static readonly ApplicationData current = new ApplicationData();

        public static ApplicationData Current
        {
            get { return current; }
        }

        public StorageFolder LocalFolder
        {
            get { return new StorageFolder(Path.Combine(PhoneSettings.Home, "local")); }
        }
    }

    public sealed class StorageFolder
    {
        private readonly string path;

        internal StorageFolder(string path)
        {
            this.path = path;
            Directory.CreateDirectory(path);
        }

        public Task<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            string folder = Path.Combine(path, desiredName);
            if (options == CreationCollisionOption.ReplaceExisting && Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            return Task.FromResult(new StorageFolder(folder));
        }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string file = Path.Combine(path, desiredName);
            FileMode mode = options == CreationCollisionOption.ReplaceExisting ? FileMode.Create : FileMode.OpenOrCreate;
            new FileStream(file, mode).Dispose();
            return Task.FromResult(new StorageFile(file));
        }
    }

    public sealed class StorageFile
    {
        private readonly string path;

        internal StorageFile(string path)
        {
            this.path = path;
        }

        public Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            FileStream stream = accessMode == FileAccessMode.Read
                ? new FileStream(path, FileMode.Open, FileAccess.Read)
                : new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            return Task.FromResult<IRandomAccessStream>(new StreamAdapter(stream));
        }

        public Task DeleteAsync()
        {
            // File.Delete does nothing when the file is already gone, where the platform's
            // DeleteAsync fails with FileNotFoundException.
            File.Delete(path);
            return Task.CompletedTask;
        }
    }
}
