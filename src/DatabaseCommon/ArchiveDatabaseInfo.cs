using System;

namespace TELRAVIK.VLM.DatabaseCommon
{
    /// <summary>
    /// Describes an archive database: its id, the end date of the newest data it holds, and its file.
    /// </summary>
    public class ArchiveDatabaseInfo
    {
        public ArchiveDatabaseInfo(Guid id, DateTime newestEndDate, string filePath)
        {
            Id = id;
            NewestEndDate = newestEndDate;
            FilePath = filePath;
        }

        public Guid Id { get; }

        public DateTime NewestEndDate { get; }

        public string FilePath { get; }
    }
}
