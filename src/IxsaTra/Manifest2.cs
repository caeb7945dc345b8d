/*
 * Check requests the complete file tree of a GitHub repository, given by user name and repository
 * name, through GitRequest.GetAllFilesInRepository.
 */
using NiloxUniversalLib.FIleManipulation;
using NiloxUniversalLib.GitHub;
using NiloxUniversalLib.Logging;
using System.IO.Compression;

namespace IxsaTra
{
    public class Manifest2
    {
        public Manifest2()
        {
        }
        public void Check(string localpath, string GitHubUsername, string GitHubRepositoryname)
        {
            GitDirectory gitDirectory = GitRequest.GetAllFilesInRepository(GitHubUsername, GitHubRepositoryname);

        }
    }
}
