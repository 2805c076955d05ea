using System;
using System.Runtime.InteropServices;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Entities
{
    /// <summary>
    /// The note record the native note loader fills in. A class, so that it can be read with
    /// Marshal.PtrToStructure(...) as NoteInfoInternal. Dates are OLE automation dates, and 0 means
    /// none.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class NoteInfoInternal
    {
        public int UID;
        public int NotebookUID;
        [MarshalAs(UnmanagedType.BStr)] public string Content;
        [MarshalAs(UnmanagedType.BStr)] public string Title;
        [MarshalAs(UnmanagedType.BStr)] public string Author;
        public double DateCreated;
        public double DateUpdated;
        public double DueDate;
        [MarshalAs(UnmanagedType.BStr)] public string Source;
        [MarshalAs(UnmanagedType.BStr)] public string SourceApp;
        [MarshalAs(UnmanagedType.BStr)] public string SourceURL;
        public double Altitude;
        public double Latitude;
        public double Longitude;
        public uint NoteSize;
        [MarshalAs(UnmanagedType.I1)] public bool SyncRequired;
        [MarshalAs(UnmanagedType.I1)] public bool Deleted;
        [MarshalAs(UnmanagedType.BStr)] public string GeoCountry;
        [MarshalAs(UnmanagedType.BStr)] public string GeoAdminLevel1;
        [MarshalAs(UnmanagedType.BStr)] public string GeoAdminLevel2;
        [MarshalAs(UnmanagedType.BStr)] public string GeoAdminLevel3;
        /// <summary>
        /// Tag names separated by commas.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)] public string Tags;
    }

    /// <summary>
    /// Managed copy of a loaded note record.
    /// </summary>
    public class NoteInfo
    {
        internal NoteInfo(NoteInfoInternal info)
        {
            UID = info.UID;
            NotebookUID = info.NotebookUID;
            Content = info.Content;
            Title = info.Title;
            Author = info.Author;
            DateCreated = info.DateCreated.DateTimeFromDouble();
            DateUpdated = info.DateUpdated.DateTimeFromDouble();
            DueDate = info.DueDate.DateTimeFromDouble(true);
            Source = info.Source;
            SourceApp = info.SourceApp;
            SourceURL = info.SourceURL;
            Altitude = info.Altitude;
            Latitude = info.Latitude;
            Longitude = info.Longitude;
            NoteSize = info.NoteSize;
            SyncRequired = info.SyncRequired;
            Deleted = info.Deleted;
            GeoCountry = info.GeoCountry;
            GeoAdminLevel1 = info.GeoAdminLevel1;
            GeoAdminLevel2 = info.GeoAdminLevel2;
            GeoAdminLevel3 = info.GeoAdminLevel3;
            Tags = info.Tags;
        }

        public int UID { get; private set; }
        public int NotebookUID { get; private set; }
        public string Content { get; private set; }
        public string Title { get; private set; }
        public string Author { get; private set; }
        public DateTime DateCreated { get; private set; }
        public DateTime DateUpdated { get; private set; }
        public DateTime? DueDate { get; private set; }
        public string Source { get; private set; }
        public string SourceApp { get; private set; }
        public string SourceURL { get; private set; }
        public double Altitude { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public uint NoteSize { get; private set; }
        public bool SyncRequired { get; private set; }
        public bool Deleted { get; private set; }
        public string GeoCountry { get; private set; }
        public string GeoAdminLevel1 { get; private set; }
        public string GeoAdminLevel2 { get; private set; }
        public string GeoAdminLevel3 { get; private set; }
        public string Tags { get; private set; }
    }
}
