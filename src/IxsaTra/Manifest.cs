/*
 * Synchronises a local folder with one folder of a GitHub repository, using a manifest file of
 * per-file SHAs kept in the working directory. The constructor takes three snapshots: the saved
 * manifest entries, the files now on disk and the repository files. Check compares these by file
 * name and queues work into the public fetch, update and delete collections. DeleteList,
 * DownloadList and UpdateList then drain those queues, editing the disk and localfilesCurrent.
 * Finally Check rescans the folder, copies matching repository SHAs onto the fresh entries,
 * rewrites the manifest and returns the summed queue sizes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;


using NiloxUniversalLib.GitHub;
using NiloxUniversalLib.Logging;
using NiloxUniversalLib.FIleManipulation;
using NiloxUniversalLib.Download;

namespace IxsaTra
{
    public class Manifest
    {

        private readonly string directorypath;
        /// <summary>
        /// Built from the working directory when the object is created, not from directorypath, so
        /// the manifest sits outside the synchronised folder.
        /// </summary>
        private readonly string manipath = Directory.GetCurrentDirectory() + "/manifest.galmeno";
        /// <summary>
        /// Entries read from the manifest file; null when no manifest file exists.
        /// </summary>
        private List<LocalFile> localfilesManifest = new List<LocalFile>();
        private List<LocalFile> localfilesCurrent = new List<LocalFile>();
        private List<GitFile> gitfiles = new List<GitFile>();

        /// <summary>
        /// Work queues filled by Check; each drain method clears its queue after processing, so
        /// items never carry over between passes.
        /// </summary>
        public List<GitFile> fetch = new List<GitFile>();
        /// <summary>
        /// Keyed by the local entry to replace; the value supplies the download URL and the new
        /// SHA.
        /// </summary>
        public Dictionary<LocalFile, GitFile> update = new Dictionary<LocalFile, GitFile>();
        public List<LocalFile> delete = new List<LocalFile>();

        /// <summary>
        /// directory must end with a path separator, because file paths are later built by plain
        /// concatenation of directorypath and a file name.
        /// </summary>
        public Manifest(string directory, string githubusername, string repository, string path)
        {
            this.directorypath = directory;
            localfilesManifest = loadManifest();
            // Needed because loadManifest returns null when no manifest file exists.
            if (localfilesManifest != null)
                localfilesManifest = localfilesManifest.OrderBy(f => f.name).ToList();

            // Constructing each LocalFile reads its size from disk, so this scan also captures the
            // sizes Check compares later.
            localfilesCurrent = getLocalFiles();
            localfilesCurrent = localfilesCurrent.OrderBy(f => f.name).ToList();

            // Holds only files directly in the repository directory whose path equals path; an
            // unmatched path gives an empty list.
            gitfiles = getGitFiles(githubusername, repository, path);
            gitfiles = gitfiles.OrderBy(f => f.name).ToList();


        }

        /// <summary>
        /// Returns the sum of queue sizes counted before ignored entries are skipped, so ignored
        /// items still add to the result. Each of the three passes ends by draining all queues, so
        /// later passes see the disk as earlier passes left it.
        /// </summary>
        public int Check(string[] ignore)
        {
            int up = 0;
            // The fetch pass runs only when the file counts differ, so a missing file is not
            // fetched here if an extra local file keeps the counts equal.
            if (localfilesCurrent.Count != gitfiles.Count)
            {



                //has fetches
                foreach (GitFile g in gitfiles)
                {
                    // A repository file whose name has no local match is queued for download.
                    if (localfilesCurrent.Where(f => f.name == g.name).ToList().Count == 0)
                    {
                        fetch.Add(g);
                    }
                }

                foreach (LocalFile lf in localfilesCurrent)
                {
                    if (gitfiles.Where(f => f.name == lf.name) == null)
                    {
                        delete.Add(lf);
                    }
                }



                up += DeleteList(ignore);
                up += DownloadList(ignore);
                up += UpdateList(ignore);
            }
            /**
             *  use the manifest to check updates
             * 
             */

            LocalFile local = null;
            // Skipped on a first run, when no manifest was found.
            if (localfilesManifest != null)
            {
                foreach (GitFile g in gitfiles)
                {
                    local = null;

                    foreach (LocalFile l in localfilesManifest)
                    {
                        if (g.name == l.name)
                        {
                            local = l;
                            break;
                        }
                    }

                    if (local != null)
                    {
                        // A different SHA means the repository copy changed since the manifest was
                        // written, so the local file is queued for replacement.
                        if (local.sha != g.sha)
                        {
                            update.Add(local, g);
                            Log.Info("File (" + local.name + ") doesnt has the same SHA as its clone in the repo");
                        }
                    }

                }


                up += DeleteList(ignore);
                up += DownloadList(ignore);
                up += UpdateList(ignore);
            }

            /**
             * LocalFiles 
             * 
             */

            foreach (LocalFile lf in localfilesCurrent)
            {
                // Local files with no repository match are queued for deletion below; if
                // getGitFiles returned an empty list, every non-ignored local file is deleted by
                // this pass.
                List<GitFile> matches = gitfiles.Where(g => g.name == lf.name).ToList();

                if (matches.Count == 1)
                {
                    //Get The right Git file
                    GitFile gitfile = matches[0];


                    // Example: a 1,024-byte local file whose repository entry reports 1,030 bytes
                    // is queued for redownload.
                    if (lf.size != gitfile.size)
                    {
                        //redownload file
                        update.Add(lf, gitfile);
                        Log.Warning("File(" + lf.name + ") doesnt has the right size redownloading");
                    }

                    lf.setGitFile(gitfile);
                    lf.setSHA(gitfile.sha);
                }
                else if (matches.Count == 0)
                    delete.Add(lf);
                else
                    Log.Error("More or less than one gitfiles with the name: " + lf.name);
            }

            up += DeleteList(ignore);
            up += DownloadList(ignore);
            up += UpdateList(ignore);

            // Rescans the folder so the manifest lists what is actually on disk after all passes.
            // The fresh entries carry no SHA until one is copied by name below, so files with no
            // repository match are saved with an empty SHA.
            localfilesCurrent = getLocalFiles();
            foreach (LocalFile lf in localfilesCurrent)
            {
                List<GitFile> matches = gitfiles.Where(gf => gf.name == lf.name).ToList();

                if (matches.Count > 0)
                    lf.sha = matches[0].sha;
            }


            Log.Info("Updated " + localfilesCurrent.Count + " SHA's");


            saveManifest(localfilesCurrent);

            return up;

        }
        /// <summary>
        /// Removes each queued file from disk and from localfilesCurrent, except paths matching an
        /// ignore entry. Ignored ones still leave the queue, since it is cleared at the end.
        /// </summary>
        public int DeleteList(string[] ignore)
        {
            int ret = delete.Count;
            foreach (LocalFile lf in delete)
            {
                if (testIgnore(lf.path, ignore))
                {
                    Log.File("[Update]Ignored: path(" + lf.path + ")");
                    continue;
                }

                if (System.IO.File.Exists(lf.path))
                {
                    System.IO.File.Delete(lf.path);
                    localfilesCurrent.RemoveAll(f => f.path == lf.path);
                    Log.File("Deleted: " + lf.path);
                }
                else
                    Log.Error("FIle " + lf + " could not be deleted");

            }
            delete.Clear();
            return ret;
        }
        /// <summary>
        /// The old file must exist, or FileNotFoundException ends the pass with the queue left
        /// uncleared.
        /// </summary>
        public int UpdateList(string[] ignore)
        {
            int ret = update.Count;
            foreach (LocalFile lf in update.Keys)
            {
                if (testIgnore(lf.path, ignore))
                {
                    Log.File("[Update]Ignored: path(" + lf.path + ")");
                    continue;
                }

                if (File.Exists(lf.path))
                {
                    File.Delete(lf.path);
                    localfilesCurrent.RemoveAll(f => f.path == lf.path);

                }
                else
                    throw new FileNotFoundException("File path(" + lf.path + ") not found");


                GitFile gitfile = update[lf];
                //Update current Files Object
                DownloaderSync downloader = new DownloaderSync();
                // Only the file name is kept: with directorypath "C:/x/app/" and repository path
                // "app/lib/a.dll", the file is written to "C:/x/app/a.dll".
                downloader.Download(new Uri(gitfile.download_url), directorypath + Path.GetFileName(gitfile.path));


                // Created after the download so its constructor finds the file and records the new
                // size.
                LocalFile nLF = new LocalFile(directorypath + Path.GetFileName(gitfile.path), Path.GetFileName(gitfile.path));
                nLF.setGitFile(gitfile);
                nLF.setSHA(gitfile.sha);

                localfilesCurrent.Add(nLF);


                Log.File("Updated: file(" + lf.path + ")");

            }
            update.Clear();
            return ret;
        }
        /// <summary>
        /// Downloads each queued repository file into directorypath, except ignored paths, and adds
        /// an entry carrying the repository SHA to localfilesCurrent.
        /// </summary>
        public int DownloadList(string[] ignore)
        {
            int ret = fetch.Count;
            foreach (GitFile gf in fetch)
            {
                if (testIgnore(gf.path, ignore))
                {
                    Log.File("[Download]Ignored: path(" + gf.path + ")");
                    continue;
                }
                var downloader = new DownloaderSync();


                downloader.Download(new Uri(gf.download_url), directorypath + Path.GetFileName(gf.path));
                Log.File("Downloaded: " + Path.GetFileName(gf.path) + ")");

                LocalFile lf = new LocalFile(directorypath + Path.GetFileName(gf.path), Path.GetFileName(gf.path));
                lf.setGitFile(gf);
                lf.setSHA(gf.sha);

                localfilesCurrent.Add(lf);

            }
            fetch.Clear();
            return ret;

        }
        /// <summary>
        /// Plain substring test, so ".galmeno" also matches "a.galmeno.bak"; an empty ignore array
        /// ignores nothing.
        /// </summary>
        private bool testIgnore(string path, string[] ignore)
        {
            foreach (string i in ignore)
            {
                if (path.Contains(i))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Reads the format written by saveManifest: a count, then path, name and SHA strings per
        /// entry. Entries whose file no longer exists are skipped, which also keeps the LocalFile
        /// constructor from throwing.
        /// </summary>
        public List<LocalFile> loadManifest()
        {
            if (!File.Exists(manipath))
                return null;



            List<LocalFile> localfilesMani = null;
            if (File.Exists(manipath))
            {
                FileManipulator fileManipulator = new FileManipulator();
                fileManipulator.loadFromFile(manipath);
                localfilesMani = new List<LocalFile>();
                int fileCount = fileManipulator.ReadInt(true);
                for (int j = 0; j < fileCount; j++)
                {
                    string path = fileManipulator.ReadString(true);
                    string name = fileManipulator.ReadString(true);
                    string sha = fileManipulator.ReadString(true);
                    if (!File.Exists(path))
                    {
                        Log.Warning("File:(" + path + ") doesnt exist anymore");
                        continue;
                    }

                    LocalFile lf = new LocalFile(path, name);
                    lf.setSHA(sha);


                    localfilesMani.Add(lf);

                }
            }
            else
            {
                Log.Debug("NO MANIFEST");
            }
            return localfilesMani;
        }
        /// <summary>
        /// Overwrites the manifest at manipath with the given entries in list order.
        /// </summary>
        public void saveManifest(List<LocalFile> files)
        {

            FileManipulator fileManipulator = new FileManipulator();
            fileManipulator.Write(files.Count);
            foreach (LocalFile lf in files)
            {
                fileManipulator.Write(lf.path);
                fileManipulator.Write(lf.name);
                fileManipulator.Write(lf.sha);
            }

            fileManipulator.saveToFile(manipath, true);
        }
        public List<LocalFile> getLocalFiles()
        {
            List<LocalFile> ret = new List<LocalFile>();
            // Searches all subfolders; each entry keeps its full path but is named by its bare
            // file name, which is what Check matches on.
            var files = Directory.GetFiles(directorypath, "*.*", SearchOption.AllDirectories);


            foreach (string path in files)
            {
                // Keeps manifest-type files out of the comparison.
                if (path.Contains(".galmeno"))
                    continue;

                ret.Add(new LocalFile(path, Path.GetFileName(path)));
            }


            return ret;
        }
        public List<GitFile> getGitFiles(string githubusername, string repository, string path)
        {
            List<GitFile> ret = new List<GitFile>();
            // Requests the whole repository listing and keeps the files of the first directory
            // whose path equals path exactly.
            GitDirectory repo = GitRequest.GetAllFilesInRepository(githubusername, repository);
            foreach (GitDirectory directory in repo.directories)
            {
                if (directory.path == path)
                {
                    ret.AddRange(directory.files);
                    break;
                }
            }
            return ret;
        }
    }
}
