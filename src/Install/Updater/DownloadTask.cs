/*
 * Holds the state of one file download: its source URI, size, hash, progress, validation flag and
 * any exception, plus where the file lands. The temporary path puts a tilde before
 * OriginalFilename in the temp directory, so name "a.zip" under temp "t" gives "t\~a.zip". The
 * target path uses the plain name under the target directory.
 */
using System;
using System.IO;

namespace Install.Updater
{
    public class DownloadTask
    {
        private readonly string _targetDirectory;
        private readonly string _tempDirectory;

        public DownloadTask(Uri uri, string targetDirectory, string tempDirectory)
        {
            Uri = uri;
            _targetDirectory = targetDirectory;
            _tempDirectory = tempDirectory;
        }

        public long FileLength { get; set; }

        public string OriginalFilename { get; set; }

        public string Filename { get; set; }

        public string Md5 { get; set; }

        public bool Validated { get; set; }

        public Exception Exception { get; set; }

        public Uri Uri { get; }

        public long BytesWritten { get; set; }

        public bool Started { get; set; }

        public string GetTempPath()
        {
            return Path.Combine(_tempDirectory, "~" + OriginalFilename);
        }

        public virtual string GetTargetPath()
        {
            return Path.Combine(_targetDirectory, OriginalFilename);
        }
    }
}
