namespace edcPlugins
{
    /// <summary>
    /// The file being inserted and how far it got; the same object is the user token of InsertAsync and
    /// CancelAsync, so the progress and completion events carry it back.
    /// </summary>
    public class UploadProgress
    {
        public string file;
        public string path;
        public int percent;
    }
}
