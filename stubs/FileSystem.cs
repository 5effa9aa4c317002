// 替身：代替 Microsoft.VisualBasic.FileIO（Debian 的 Mono 没有其运行时程序集），只含本项目调用的成员。
using System.IO;

namespace Microsoft.VisualBasic.FileIO
{
    public enum DeleteDirectoryOption
    {
        ThrowIfDirectoryNonEmpty = 4,
        DeleteAllContents = 5,
    }

    public class FileSystem
    {
        public static void DeleteDirectory(string directory, DeleteDirectoryOption onDirectoryNotEmpty)
        {
            Directory.Delete(directory, onDirectoryNotEmpty == DeleteDirectoryOption.DeleteAllContents);
        }

        public static void DeleteFile(string file)
        {
            // A missing file is ignored here, unlike Visual Basic's FileSystem.DeleteFile, which
            // throws FileNotFoundException.
            File.Delete(file);
        }
    }
}
