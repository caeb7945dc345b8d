/*
 * Each test builds a temporary tree holding a served repository folder and an empty working
 * folder, then serves the repository over HTTP on a free loopback port. run starts the assembly
 * that defines Manifest through dotnet in the working folder, with GITHUB_API_URL aimed at that
 * server, and returns its printed output. Tests run it once or twice, changing the repository or
 * the installed copy under work/app in between, then check the output and the files. Dispose stops
 * the server and deletes the tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace IxsaTra.Tests
{
    /// <summary>
    /// Runs the built program in a working folder of its own against the GitHub stand-in, on a repository that the test writes
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the random name gives every test its own
        /// tree.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ixsatra-" + Guid.NewGuid().ToString("N"));
        private readonly string repo;
        private readonly string work;
        private readonly HttpListener server;
        private readonly int port;

        public UpdaterTests()
        {
            // The server reads this as owner example-user, repository GalmenoAPP, folder app, and
            // the tests look for its files under work/app.
            repo = Path.Combine(root, "repos", "example-user", "GalmenoAPP", "app");
            work = Path.Combine(root, "work");
            Directory.CreateDirectory(repo);
            Directory.CreateDirectory(work);
            // The script writes its arguments to a temporary file and then renames it, so
            // started.txt appears only when complete, which the polling in UpToDateStartsGalmeno
            // relies on.
            File.WriteAllText(Path.Combine(repo, "Galmeno2.exe"), "#!/bin/sh\necho \"$@\" > started.tmp && mv started.tmp started.txt\n");
            File.WriteAllText(Path.Combine(repo, "data.txt"), "first");
            // Port 0 lets the system pick a free port, which is read back and released so that the
            // server can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = GitHubApi.Program.Serve(Path.Combine(root, "repos"), port);
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(root, true);
        }

        private string run()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", typeof(Manifest).Assembly.Location);
            start.WorkingDirectory = work;
            start.Environment["GITHUB_API_URL"] = "http://127.0.0.1:" + port;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                // With input closed at once, any console read in the program gets end of input
                // instead of waiting.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private string app(string name)
        {
            return Path.Combine(work, "app", name);
        }

        [Fact]
        public void InstallDownloadsEveryFileAndWritesTheManifest()
        {
            string output = run();

            Assert.Equal(File.ReadAllText(Path.Combine(repo, "Galmeno2.exe")), File.ReadAllText(app("Galmeno2.exe")));
            Assert.Equal("first", File.ReadAllText(app("data.txt")));
            Assert.True(File.Exists(Path.Combine(work, "manifest.galmeno")));
            // On a first install both repository files are new, giving two changes.
            Assert.Contains("Made 2 changes", output);
            Assert.Contains("DONE", output);
        }

        [Fact]
        public void UpdateDownloadsAFileWhoseShaChanged()
        {
            run();
            // "first" and "other" are both 5 bytes, so only the served blob SHA shows the change.
            File.WriteAllText(Path.Combine(repo, "data.txt"), "other");

            Assert.Contains("Made 1 changes", run());
            Assert.Equal("other", File.ReadAllText(app("data.txt")));
        }

        [Fact]
        public void RepairDownloadsAFileOfAnotherSize()
        {
            run();
            // This is 11 bytes against the listed 5 while the repository is unchanged, so the size
            // alone must bring the file back.
            File.WriteAllText(app("data.txt"), "broken file");

            run();
            Assert.Equal("first", File.ReadAllText(app("data.txt")));
        }

        [Fact]
        public void RemoveDeletesAFileTheRepositoryDoesntHave()
        {
            run();
            File.WriteAllText(app("old.txt"), "old");

            run();
            Assert.False(File.Exists(app("old.txt")));
        }

        [Fact]
        public void IgnoreSkipsPathsWithGalmeno()
        {
            File.WriteAllText(Path.Combine(repo, "settings.galmeno"), "ignored");

            run();
            Assert.False(File.Exists(app("settings.galmeno")));
            Assert.True(File.Exists(app("data.txt")));
        }

        [Fact]
        public void UpToDateStartsGalmeno()
        {
            run();
            // Files written as downloads lack the execute bit, which the script needs in order to
            // start.
            File.SetUnixFileMode(app("Galmeno2.exe"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            string output = run();
            Assert.DoesNotContain("Made", output);
            Assert.Contains("DONE", output);
            string started = Path.Combine(work, "started.txt");
            // The script may finish after the program exits, so the test polls up to 50 times at
            // 100 ms, five seconds in all.
            for (int i = 0; i < 50 && !File.Exists(started); i++)
                Thread.Sleep(100);
            Assert.Equal("-app-IxsaTra\n", File.ReadAllText(started));
        }

        [Fact]
        public void AFileOfTheManifestDeletedByHandIsDownloadedAgain()
        {
            run();
            File.Delete(app("data.txt"));

            Assert.Contains("doesnt exist anymore", run());
            Assert.Equal("first", File.ReadAllText(app("data.txt")));
        }
    }
}
