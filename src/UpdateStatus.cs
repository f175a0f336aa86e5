namespace PrinoLin
{
    /// <summary>
    /// The live state of an UpdaterEngine run, read by Game.Refresh.
    /// </summary>
    class UpdateStatus
    {
        public enum task { none, checking, downloading, aborted, error }

        public task status = task.none;

        /// <summary>0 to 100 over the files of the list.</summary>
        public int CheckProgress;

        /// <summary>0 to 100 over the bytes of the stale files.</summary>
        public int DownloadProgress;
    }
}
