// Replacement of PCLStorage (not served on NuGet) over System.IO: only the members that
// jalriRel's GaltaZoFileTransfer and FenreRa's BitmapHandler call. LocalStorage is the
// local application data folder, as PCLStorage's desktop implementation has it.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum FileAccess { Read, ReadAndWrite }

    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DesktopFileSystem();

        private class DesktopFileSystem : IFileSystem
        {
            public IFolder LocalStorage => new FileSystemFolder(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create));
        }
    }

    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        /// <summary>
        /// The cancellation token is ignored here and in every method of FileSystemFolder, and the
        /// work is done before a completed task is returned; PCLStorage's own desktop version
        /// checks the token.
        /// </summary>
        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? File.OpenRead(Path)
                : File.Open(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
            return Task.FromResult(stream);
        }
    }

    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path)) throw new FileNotFoundException("File does not exist: " + path, path);
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (File.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists) throw new IOException("File already exists: " + path);
                if (option == CreationCollisionOption.GenerateUniqueName)
                {
                    string stem = System.IO.Path.GetFileNameWithoutExtension(desiredName), ext = System.IO.Path.GetExtension(desiredName);
                    for (int n = 2; File.Exists(path); n++) path = System.IO.Path.Combine(Path, stem + " (" + n + ")" + ext);
                }
                if (option == CreationCollisionOption.ReplaceExisting) File.Delete(path);
            }
            if (!File.Exists(path)) File.Create(path).Dispose();
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists) throw new IOException("Folder already exists: " + path);
                if (option == CreationCollisionOption.ReplaceExisting) Directory.Delete(path, true);
                if (option == CreationCollisionOption.GenerateUniqueName)
                {
                    string stem = path;
                    for (int n = 2; Directory.Exists(path); n++) path = stem + " (" + n + ")";
                }
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }
    }
}
