namespace Evernote.Core.ImportExport.OneNoteSupport
{
    /// <summary>
    /// The part of the notebook application's automation interface that the import calls. Each
    /// hierarchy and page comes back as XML in the application's "one" namespace.
    /// </summary>
    public interface IApplication
    {
        void GetHierarchy(string bstrStartNodeID, HierarchyScope hsScope, out string pbstrHierarchyXmlOut);

        void GetPageContent(string bstrPageID, out string pbstrPageXmlOut, PageInfo pageInfoToExport);

        void Publish(string bstrHierarchyID, string bstrTargetFilePath, PublishFormat pfPublishFormat, string bstrCLSIDofExporter);
    }
}
