/*
 * Installs or removes project template zip files for each Visual Studio documents folder under the
 * user's Documents directory, depending on the first command-line argument. Main picks the
 * operation and the source folder. Deploy copies every matching zip from that folder into a
 * Templates\ProjectTemplates\Visual C#\BELLATIA subfolder and logs each copy in the source folder.
 * Remove deletes the zips from those same subfolders.
 */
using System;

using System.IO;

namespace DeployTemplate
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments, or an unrecognized operation, the program exits without doing
            // anything.
            if (args.Length >= 1)
            {
                // The first character is dropped before comparing, so "/Install" or "-install"
                // both become "install".
                string op = args[0].Substring(1).ToLower();
                if (op.Equals("install"))
                {
                    if (args.Length >= 2)
                    {
                        // An explicit second argument overrides the default source folder.
                        Deploy(args[1]);
                    }
                    else
                    {
                        // The default source is a fixed subfolder under the roaming application
                        // data folder.
                        Deploy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BELLATIA SDK for .NET\\Templates"));
                    }
                }
                else if (op.Equals("uninstall"))
                {
                    Remove();
                }
            }
        }

        /// <summary>
        /// Copy zip template files to %UserProfile%\My Documents\Visual Studio 20??\Templates\
        /// </summary>
        private static void Deploy(string srcFolder)
        {
            try
            {
                String[] templates = Directory.GetFiles(srcFolder, @"BELLATIA*Template.zip");
                // With no matching zip, nothing is copied and no log file is created.
                if (templates.Length > 0)
                {
                    string myDocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // Every Documents subfolder whose name starts with "Visual Studio" is treated
                    // as a separate copy target.
                    string[] vsDocs = Directory.GetDirectories(myDocs, "Visual Studio*"); // 2010, 2012, 2013, 2015

                    // The log file is used for guiding users in the event any errors come up during the install
                    string log = Path.Combine(srcFolder, "BELLATIA_SDK_DeployTemplate.log");
                    // Passing false overwrites the log from any earlier run instead of appending
                    // to it.
                    using (StreamWriter sw = new StreamWriter(log, false))
                    {
                        sw.WriteLine("Source directory passed in: {0}", srcFolder);

                        string destFile = null;
                        foreach (string template in templates)
                        {
                            string templateShortName = Path.GetFileName(template);

                            // Each template is copied into every version folder, so two templates
                            // and three versions make six copies.
                            foreach (string version in vsDocs)
                            {
                                string destFolder = Path.Combine(version, "Templates\\ProjectTemplates\\");
                                // Version folders without Templates\ProjectTemplates are skipped,
                                // and nothing is written to the log for them.
                                if (Directory.Exists(destFolder))
                                {
                                    // VS 2010+
                                    destFolder = Path.Combine(destFolder, "Visual C#\\");
                                    if (!Directory.Exists(destFolder))
                                    {
                                        Directory.CreateDirectory(destFolder);
                                    }

                                    destFolder = Path.Combine(destFolder, "BELLATIA\\");
                                    if (!Directory.Exists(destFolder))
                                    {
                                        Directory.CreateDirectory(destFolder);
                                    }

                                    destFile = Path.Combine(destFolder, templateShortName);

                                    sw.WriteLine("About to copy: " + template + " to " + destFile);

                                    // Passing true replaces an existing template of the same name.
                                    File.Copy(template, destFile, true);

                                    sw.WriteLine(template + " successfully copied to " + destFile);
                                    // Flushing after each copy keeps the log on disk up to the
                                    // last successful copy if a later copy throws.
                                    sw.Flush();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The first failure ends the whole run and skips the remaining copies, and its
                // message goes only to the console, not to the log.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Remove zip files from %UserProfile%\My Documents\Visual Studio 20??\Templates\
        /// </summary>
        private static void Remove()
        {
            try
            {
                string myDocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string[] vsDocs = Directory.GetDirectories(myDocs, "Visual Studio*"); // 2010, 2012, 2013, 2015

                foreach (string version in vsDocs)
                {
                    // This is the same folder that Deploy builds step by step.
                    string templatesFolder = Path.Combine(version, @"Templates\ProjectTemplates\Visual C#\BELLATIA\");
                    if (Directory.Exists(templatesFolder))
                    {
                        // Every zip in the folder is deleted, not only names matching the install
                        // pattern, while the folders themselves are left in place.
                        string[] templates = Directory.GetFiles(templatesFolder, @"*.zip");
                        foreach (string template in templates)
                        {
                            File.Delete(template);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The first failed deletion stops all remaining deletions.
                Console.WriteLine(ex.Message);
            }
        }
    }
}
