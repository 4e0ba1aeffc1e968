/*
 * Stand-in for PCLStorage, which no registry serves. It holds only the members the core calls and
 * does the real work on System.IO: LocalStorage is a folder of this program under the user's local
 * application data, and a name given to a folder is taken relative to it unless it is a full path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    public enum CreationCollisionOption
    {
        /// <summary>
        /// The library's CreationCollisionOption also has GenerateUniqueName, ReplaceExisting and
        /// FailIfExists. Here OpenIfExists is the only value, and CreateFolderAsync ignores its
        /// option and always opens or creates the folder, which is what OpenIfExists does in the
        /// library.
        /// </summary>
        OpenIfExists
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    /// <summary>
    /// The library's folder methods also take an optional CancellationToken; the methods here take
    /// none.
    /// </summary>
    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFolder> GetFolderAsync(string name);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IList<IFolder>> GetFoldersAsync();
        Task<IList<IFile>> GetFilesAsync();
        Task DeleteAsync();
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DesktopFileSystem();
    }

    internal class DesktopFileSystem : IFileSystem
    {
        /// <summary>
        /// Read on every use, so that it follows the environment the program runs in.
        /// </summary>
        public IFolder LocalStorage
        {
            get
            {
                var name = (Assembly.GetEntryAssembly() ?? typeof(FileSystem).Assembly).GetName().Name;
                var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), name);
                Directory.CreateDirectory(path);
                return new Folder(path);
            }
        }

        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            return Task.FromResult<IFolder>(Directory.Exists(path) ? new Folder(path) : null);
        }
    }

    public class File : IFile
    {
        public File(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? System.IO.File.Open(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read)
                : System.IO.File.Open(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
            return Task.FromResult(stream);
        }
    }

    public class Folder : IFolder
    {
        public Folder(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
        public string Path { get; }

        private string Combine(string name) => System.IO.Path.Combine(Path, name);

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = Combine(name);
            if (Directory.Exists(path))
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            return Task.FromResult(System.IO.File.Exists(path) ? ExistenceCheckResult.FileExists : ExistenceCheckResult.NotFound);
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = Combine(name);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException(path);
            return Task.FromResult<IFolder>(new Folder(path));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            // OpenIfExists: an existing folder is opened as it is.
            var path = Combine(desiredName);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new Folder(path));
        }

        public Task<IList<IFolder>> GetFoldersAsync()
        {
            return Task.FromResult<IList<IFolder>>(Directory.GetDirectories(Path).Select(x => (IFolder)new Folder(x)).ToList());
        }

        public Task<IList<IFile>> GetFilesAsync()
        {
            return Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(x => (IFile)new File(x)).ToList());
        }

        public Task DeleteAsync()
        {
            if (Directory.Exists(Path))
                Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }
}
