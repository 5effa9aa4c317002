// 替身：代替 ComponentOne 的 C1.C1Zip（NuGet 不提供），只含本项目调用的成员，工作交给 SharpZipLib。
// 每次调用时才打开压缩包，调用结束即关闭，不占用文件。
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace C1.C1Zip
{
    /// <summary>
    /// ZIP 文件
    /// </summary>
    public class C1ZipFile
    {
        private string m_FileName;
        private string m_Password;
        private C1ZipEntryCollection m_Entries;

        public C1ZipFile()
        {
            m_Entries = new C1ZipEntryCollection(this);
        }

        public C1ZipFile(string fileName) : this()
        {
            Open(fileName);
        }

        public C1ZipFile(string fileName, bool create) : this()
        {
            if (create)
            {
                new ZipOutputStream(File.Create(fileName)).Dispose();
            }
            Open(fileName);
        }

        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        public C1ZipEntryCollection Entries
        {
            get { return m_Entries; }
        }

        public void Open(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("找不到文件 " + fileName, fileName);
            }
            m_FileName = fileName;
        }

        /// <summary>
        /// Close does nothing in this stub, because every call opens and closes the archive itself.
        /// In C1Zip, Close releases the open zip file.
        /// </summary>
        public void Close()
        {
        }

        internal string FileName
        {
            get { return m_FileName; }
        }

        internal ZipFile OpenZip()
        {
            ZipFile zip = new ZipFile(m_FileName);
            if (!string.IsNullOrEmpty(m_Password))
            {
                zip.Password = m_Password;
            }
            return zip;
        }
    }

    /// <summary>
    /// ZIP 文件中的条目集合
    /// </summary>
    public class C1ZipEntryCollection : IEnumerable
    {
        private C1ZipFile m_Owner;

        internal C1ZipEntryCollection(C1ZipFile owner)
        {
            m_Owner = owner;
        }

        public int Count
        {
            get { return ReadEntries().Count; }
        }

        public C1ZipEntry this[int index]
        {
            get { return ReadEntries()[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return ReadEntries().GetEnumerator();
        }

        private List<C1ZipEntry> ReadEntries()
        {
            List<C1ZipEntry> entries = new List<C1ZipEntry>();
            using (ZipFile zip = m_Owner.OpenZip())
            {
                foreach (ZipEntry entry in zip)
                {
                    entries.Add(new C1ZipEntry(entry.Name, entry.IsCrypted));
                }
            }
            return entries;
        }

        public void Add(string fileName)
        {
            using (ZipFile zip = m_Owner.OpenZip())
            {
                zip.BeginUpdate();
                zip.Add(fileName, Path.GetFileName(fileName));
                zip.CommitUpdate();
            }
        }

        /// <summary>
        /// 添加文件夹的内容，条目名称相对于该文件夹
        /// </summary>
        public void AddFolder(string path, string searchPattern, bool includeSubdirs)
        {
            string root = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            SearchOption option = includeSubdirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            using (ZipFile zip = m_Owner.OpenZip())
            {
                zip.BeginUpdate();
                foreach (string dir in Directory.GetDirectories(root, "*", option))
                {
                    zip.AddDirectory(dir.Substring(root.Length));
                }
                foreach (string file in Directory.GetFiles(root, searchPattern, option))
                {
                    zip.Add(file, file.Substring(root.Length));
                }
                zip.CommitUpdate();
            }
        }

        public void Extract(string entryName, string destFileName)
        {
            using (ZipFile zip = m_Owner.OpenZip())
            using (Stream input = zip.GetInputStream(zip.GetEntry(entryName)))
            using (Stream output = File.Create(destFileName))
            {
                input.CopyTo(output);
            }
        }

        public void ExtractFolder(string path)
        {
            FastZip fastZip = new FastZip();
            fastZip.CreateEmptyDirectories = true;
            if (!string.IsNullOrEmpty(m_Owner.Password))
            {
                fastZip.Password = m_Owner.Password;
            }
            fastZip.ExtractZip(m_Owner.FileName, path, null);
        }
    }

    /// <summary>
    /// ZIP 文件中的条目
    /// </summary>
    public class C1ZipEntry
    {
        private string m_FileName;
        private bool m_IsEncrypted;

        internal C1ZipEntry(string fileName, bool isEncrypted)
        {
            m_FileName = fileName;
            m_IsEncrypted = isEncrypted;
        }

        public string FileName
        {
            get { return m_FileName; }
        }

        public bool IsEncrypted
        {
            get { return m_IsEncrypted; }
        }
    }

    /// <summary>
    /// 写入时压缩的流（zlib 格式）
    /// </summary>
    public class C1ZStreamWriter : DeflaterOutputStream
    {
        public C1ZStreamWriter(Stream baseStream) : base(baseStream)
        {
        }
    }

    /// <summary>
    /// 读取时解压的流（zlib 格式）
    /// </summary>
    public class C1ZStreamReader : InflaterInputStream
    {
        public C1ZStreamReader(Stream baseStream) : base(baseStream)
        {
        }
    }
}
