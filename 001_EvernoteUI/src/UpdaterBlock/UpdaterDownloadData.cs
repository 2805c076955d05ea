namespace Evernote.UI.UpdaterBlock
{
    /// <summary>
    /// This structure is used to keep the manifest and the downloaded file path
    /// </summary>
    public struct UpdaterDownloadData
    {
        /// <summary>
        /// The manifest that describes the update; DownloadedFilePath points at the fetched file.
        /// </summary>
        public EvernoteUpdaterManifest Manifest;

        public string DownloadedFilePath;
    }
}
