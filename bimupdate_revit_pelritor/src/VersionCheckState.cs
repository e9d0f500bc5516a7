namespace bimupdate_revit_pelritor
{
    /// <summary>
    /// The version state of one family, as SummaryDialog lists it.
    /// </summary>
    public enum UpToDate
    {
        Unknown,
        TestVersion,
        UpToDate,
        NewVersionAvailable
    }

    /// <summary>
    /// What the version check found for one family.
    /// </summary>
    public class VersionCheckState
    {
        public string familyName = "";
        public UpToDate upToDate = UpToDate.Unknown;
        /// <summary>
        /// Where the update is downloaded from; empty when there is none.
        /// </summary>
        public string downloadUrl = "";
    }

    /// <summary>
    /// Raised when the update of a family has been downloaded into aDownloadedFile. aFileName is the
    /// file name that the server gave in Content-Disposition, or empty.
    /// </summary>
    internal delegate void FamilyDownloadedHandler(VersionCheckState aState, string aDownloadedFile, string aFileName, string aFamilyName);
}
