using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace TELREVIO.Core.Utils
{
    /// <summary>
    /// The newest version the update address announces: its version, its changes and the address
    /// of its download page.
    /// </summary>
    public class UpdateResult
    {
        public Version Version { get; private set; }
        public List<string> Changes { get; private set; }
        public string URL { get; private set; }

        public UpdateResult(Version version, List<string> changes, string url)
        {
            Version = version;
            Changes = changes;
            URL = url;
        }
    }

    /// <summary>
    /// Reads the update file at UpdateAddress (an http(s) address, a file:// address or a file
    /// path), for example:
    /// &lt;update&gt;&lt;version&gt;1.1&lt;/version&gt;&lt;url&gt;...&lt;/url&gt;&lt;changes&gt;&lt;change&gt;...&lt;/change&gt;&lt;/changes&gt;&lt;/update&gt;
    /// </summary>
    public static class UpdateChecker
    {
        // The UI thread waits for Checked, so a read that takes longer counts as unreachable.
        private const int TIMEOUT_MS = 3000;

        private static volatile bool isChecked;
        private static volatile UpdateResult result;

        /// <summary>
        /// The address of the update file, from the program's settings.
        /// </summary>
        public static string UpdateAddress { get; set; }

        /// <summary>
        /// Set once a check has ended, whatever its outcome.
        /// </summary>
        public static bool Checked
        {
            get { return isChecked; }
        }

        /// <summary>
        /// The announced version when it is newer than the running program, otherwise null.
        /// </summary>
        public static UpdateResult Result
        {
            get { return result; }
        }

        /// <summary>
        /// The version of the running program.
        /// </summary>
        internal static Version CurrentVersion { get; set; } =
            (Assembly.GetEntryAssembly() ?? typeof(UpdateChecker).Assembly).GetName().Version;

        /// <summary>
        /// Starts the check on a worker thread and returns at once.
        /// </summary>
        public static void CheckForUpdateAsync()
        {
            isChecked = false;
            result = null;
            string address = UpdateAddress;
            Task.Run(() =>
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(address))
                    {
                        Task<UpdateResult> read = Task.Run(() => Read(address));
                        if (read.Wait(TIMEOUT_MS) && read.Result.Version > CurrentVersion)
                        {
                            result = read.Result;
                        }
                    }
                }
                catch (Exception)
                {
                    // Unreachable or not an update file: no newer version is known.
                }
                finally
                {
                    isChecked = true;
                }
            });
        }

        private static UpdateResult Read(string address)
        {
            Uri uri;
            if (!Uri.TryCreate(address, UriKind.Absolute, out uri))
            {
                uri = new Uri(Path.GetFullPath(address));
            }
            XElement update = XDocument.Load(uri.AbsoluteUri).Root;
            return new UpdateResult(new Version((string)update.Element("version")),
                update.Elements("changes").Elements("change").Select(c => c.Value.Trim()).ToList(),
                (string)update.Element("url"));
        }
    }
}
