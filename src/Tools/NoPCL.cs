/*
 * Minimal folder and file abstraction over plain paths. Init installs the global owner, falling
 * back to NoPCLImplementation, whose folders only hold a path and build file paths from it.
 */
using System.IO;
using NoPCL;

namespace NoPCL
{
    public abstract class PclFolder
    {
        public abstract string GetPath();
        public abstract PclFile OpenFileInfo(string name);
    }

    public abstract class PclFile
    {
        public abstract string GetPath();
    }

    public interface IApiOwner
    {
        PclFolder Folder_FromPath(string path);
    }

    public static class API
    {
        public static IApiOwner Owner;
    }
}

namespace NoPCLImp
{
    public class NoPCLImplementation : IApiOwner
    {
        public static void Init(IApiOwner owner)
        {
            // A null owner selects the built-in path implementation.
            API.Owner = owner ?? new NoPCLImplementation();
        }

        public PclFolder Folder_FromPath(string path)
        {
            return new PclFolderImp(path);
        }
    }

    public class PclFolderImp : PclFolder
    {
        string m_Path;

        public PclFolderImp(string path)
        {
            m_Path = path;
        }

        public override string GetPath()
        {
            return m_Path;
        }

        public override PclFile OpenFileInfo(string name)
        {
            // Only combines paths and does not touch the disk; a rooted name replaces the folder
            // path entirely.
            return new PclFileImp(Path.Combine(m_Path, name));
        }
    }

    public class PclFileImp : PclFile
    {
        string m_Path;

        public PclFileImp(string path)
        {
            m_Path = path;
        }

        public override string GetPath()
        {
            return m_Path;
        }
    }
}
