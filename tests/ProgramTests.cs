/*
 * End-to-end tests that run the built DeployTemplate.exe under Mono against a throwaway directory
 * standing in for the user's home and config folders. Each test lays out fake Visual Studio
 * folders and source zips, calls Run with an install or uninstall switch, then checks which files
 * reached the BELLATIA template folder and what the log holds. Run waits for the process to finish
 * and asserts exit code 0, so later assertions see the finished result.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DeployTemplate.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own temp root and no
        /// files are shared.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory().FullName;
        private string Home => Path.Combine(root, "home");
        /// <summary>
        /// For example, Dest("Visual Studio 2015") gives root/home/Visual Studio
        /// 2015/Templates/ProjectTemplates/Visual C#/BELLATIA.
        /// </summary>
        private string Dest(string vs) => Path.Combine(Home, vs, "Templates", "ProjectTemplates", "Visual C#", "BELLATIA");
        /// <summary>
        /// Stops at ProjectTemplates, so the tests show whether the tool creates the Visual
        /// C#/BELLATIA part itself.
        /// </summary>
        private void VisualStudio(string vs) => Directory.CreateDirectory(Path.Combine(Home, vs, "Templates", "ProjectTemplates"));

        // Runs the built exe under Mono as a user does, with a fresh HOME and XDG_CONFIG_HOME.
        private string Run(params string[] args)
        {
            // Climbs four levels from the test output folder to the src project's Debug net48
            // output, so that project must be built first.
            string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/DeployTemplate.exe"));
            var psi = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
            psi.ArgumentList.Add(exe);
            foreach (string arg in args) psi.ArgumentList.Add(arg);
            // Makes Mono ignore case and backslash differences in paths the program uses.
            psi.Environment["MONO_IOMAP"] = "all";
            psi.Environment["HOME"] = Home;
            psi.Environment["XDG_CONFIG_HOME"] = Path.Combine(root, "config");
            using Process p = Process.Start(psi);
            // Output is read before WaitForExit so a full pipe cannot stall the child process.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output;
        }

        private string Source(string folder, params string[] zips)
        {
            Directory.CreateDirectory(folder);
            // Each zip's content is its own name, so assertions can tell which file was copied.
            foreach (string zip in zips) File.WriteAllText(Path.Combine(folder, zip), zip);
            return folder;
        }

        [Fact]
        public void InstallCopiesTemplatesIntoVisualStudioFoldersAndLogs()
        {
            string src = Source(Path.Combine(root, "src"), "BELLATIA_Console_Template.zip", "BELLATIAWeb_Template.zip", "Other.zip");
            VisualStudio("Visual Studio 2015");
            // This folder has no Templates/ProjectTemplates, so it must stay empty.
            Directory.CreateDirectory(Path.Combine(Home, "Visual Studio 2013"));

            Run("/install", src);

            Assert.Equal("BELLATIA_Console_Template.zip", File.ReadAllText(Path.Combine(Dest("Visual Studio 2015"), "BELLATIA_Console_Template.zip")));
            Assert.Equal("BELLATIAWeb_Template.zip", File.ReadAllText(Path.Combine(Dest("Visual Studio 2015"), "BELLATIAWeb_Template.zip")));
            Assert.False(File.Exists(Path.Combine(Dest("Visual Studio 2015"), "Other.zip")));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Home, "Visual Studio 2013")));
            string log = File.ReadAllText(Path.Combine(src, "BELLATIA_SDK_DeployTemplate.log"));
            Assert.Contains("Source directory passed in: " + src, log);
            Assert.Contains("BELLATIA_Console_Template.zip successfully copied to ", log);
            Assert.Contains("BELLATIAWeb_Template.zip successfully copied to ", log);
        }

        [Fact]
        public void InstallWithNoFolderReadsTheApplicationDataTemplates()
        {
            // With no folder argument, the tool reads templates from this directory under
            // XDG_CONFIG_HOME.
            Source(Path.Combine(root, "config", "BELLATIA SDK for .NET", "Templates"), "BELLATIA_Default_Template.zip");
            VisualStudio("Visual Studio 2015");

            Run("/install");

            Assert.True(File.Exists(Path.Combine(Dest("Visual Studio 2015"), "BELLATIA_Default_Template.zip")));
        }

        [Fact]
        public void InstallErrorPaths()
        {
            VisualStudio("Visual Studio 2015");
            string src = Source(Path.Combine(root, "src"), "Other.zip");

            // With only a non-matching zip, neither a destination folder nor a log is created.
            Run("/install", src);
            Assert.False(Directory.Exists(Dest("Visual Studio 2015")));
            Assert.False(File.Exists(Path.Combine(src, "BELLATIA_SDK_DeployTemplate.log")));

            string missing = Path.Combine(root, "missing");
            // A missing source folder still exits with 0 but prints its path.
            Assert.Contains(missing, Run("/install", missing));
        }

        [Fact]
        public void UninstallRemovesTheInstalledZipsOnly()
        {
            string src = Source(Path.Combine(root, "src"), "BELLATIA_Console_Template.zip");
            VisualStudio("Visual Studio 2015");
            VisualStudio("Visual Studio 2017");
            Run("/install", src);
            // A non-zip file checks that uninstall deletes only the zips.
            File.WriteAllText(Path.Combine(Dest("Visual Studio 2015"), "notes.txt"), "keep");

            Run("/uninstall");

            Assert.Empty(Directory.GetFiles(Dest("Visual Studio 2015"), "*.zip"));
            Assert.Empty(Directory.GetFiles(Dest("Visual Studio 2017"), "*.zip"));
            Assert.True(File.Exists(Path.Combine(Dest("Visual Studio 2015"), "notes.txt")));
        }
    }
}
