// Replaces the maker's library NiloxUniversalLib (not served by any registry); written from its callers in IxsaTra.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;

namespace NiloxUniversalLib.GitHub
{
    /// <summary>
    /// A file entry of GitHub's contents API
    /// </summary>
    public class GitFile
    {
        public string name = "";
        public string path = "";
        public string sha = "";
        public long size = 0;
        public string download_url = "";
    }

    public class GitDirectory
    {
        public string path = "";
        public List<GitFile> files = new List<GitFile>();
        public List<GitDirectory> directories = new List<GitDirectory>();
    }

    public static class GitRequest
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Reads the repository from its root down; {api} is GITHUB_API_URL, else https://api.github.com
        /// </summary>
        public static GitDirectory GetAllFilesInRepository(string username, string repository)
        {
            string api = Environment.GetEnvironmentVariable("GITHUB_API_URL") ?? "https://api.github.com";
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.UserAgent.ParseAdd("NiloxUniversalLib");
                return getDirectory(client, api.TrimEnd('/') + "/repos/" + username + "/" + repository + "/contents/", "");
            }
        }

        private static GitDirectory getDirectory(HttpClient client, string contents, string path)
        {
            GitDirectory directory = new GitDirectory();
            directory.path = path;
            string json = client.GetStringAsync(contents + path).Result;
            foreach (JsonElement entry in JsonDocument.Parse(json).RootElement.EnumerateArray())
            {
                if (entry.GetProperty("type").GetString() == "dir")
                    directory.directories.Add(getDirectory(client, contents, entry.GetProperty("path").GetString()));
                else
                    directory.files.Add(entry.Deserialize<GitFile>(options));
            }
            return directory;
        }
    }
}
