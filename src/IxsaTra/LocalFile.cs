using NiloxUniversalLib.GitHub;
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace IxsaTra
{
    /// <summary>
    /// Describes one file on disk. The file must exist when the object is built, because the
    /// constructor reads its size and throws FileNotFoundException otherwise.
    /// </summary>
    public class LocalFile
    {
        /// <summary>
        /// The Filename (Include the file extension)
        /// </summary>
        public string name = "";
        /// <summary>
        /// The Full QUALIFIED Path to the File
        /// </summary>
        public string path = "";
        /// <summary>
        /// The Size of the File
        /// </summary>
        public long size = 0;
        /// <summary>
        /// SHA Strirng from Github 
        /// </summary>
        public string sha = "";

        /// <summary>
        /// The Github Information File/Object
        /// </summary>
        public GitFile git = null;
        public LocalFile(string path, string name)
        {
            this.path = path;
            this.name = name;
            loadInfo();

        }
        public void setGitFile(GitFile gitFile)
        {
            git = gitFile;
        }
        public void setSHA(string sha)
        {
            this.sha = sha;
        }
        /// <summary>
        /// Takes the size from disk. Manifest compares this size with the GitHub size to decide on
        /// a redownload.
        /// </summary>
        public void loadInfo()
        {
            if (File.Exists(path))
            {
                FileInfo fi = new FileInfo(path);
                size = fi.Length;
            }
            else
            {
                throw new FileNotFoundException("File path(" + path + ") not found");
            }
        }
    }
}
