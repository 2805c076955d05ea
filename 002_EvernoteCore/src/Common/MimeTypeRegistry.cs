namespace Evernote.Common.Windows
{
    /// <summary>
    /// MIME types the resource viewers compare against; the values are lower case.
    /// </summary>
    public static class MimeTypeRegistry
    {
        public const string TYPE_PDF = "application/pdf";
    }
}
