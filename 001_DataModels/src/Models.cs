using System.Text.RegularExpressions;

namespace DataModels
{
    /// <summary>
    /// Metadata for an uploaded VEDL report document.
    /// </summary>
    public class DocumentMetadata
    {
        public int? VedlAlarmsDefinition { get; set; }
        public string? LanguageCode { get; set; }
        public string? Creator { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Keywords { get; set; }
    }

    /// <summary>
    /// What the client sends when requesting an upload URL.
    /// </summary>
    public class UploadUrl
    {
        /// <summary>
        /// Defaults to an empty string rather than null, so callers can pass it to
        /// Sanitiser.SanitiseString without a null check.
        /// </summary>
        public string FileName { get; set; } = "";
        public long SizeBytes { get; set; }
        public string ContentType { get; set; } = "";

        /// <summary>
        /// Optional. When it is absent, no document metadata is supplied with the upload request.
        /// </summary>
        public DocumentMetadata? Metadata { get; set; }
    }

    /// <summary>
    /// The response given to the client when issuing an upload URL.
    /// </summary>
    public class PostBlobUrl
    {
        public string Url { get; set; }
        public string BlobName { get; set; }

        public string CustomerFileReference { get; set; }

        /// <summary>
        /// ID of the database document row created for this upload. Send it back
        /// to the blob-created trigger so it does not have to guess which row a
        /// blob belongs to (and cannot create a duplicate when one already exists).
        /// </summary>
        public int DocumentId { get; set; }
    }

    public class FileUploaded
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public long? Size { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ContentType { get; set; }
        public string BlobName { get; set; }
        public string BlobContainer { get; set; }
        public string CustomerFileReference { get; set; }

        /// <summary>
        /// ID of the database document row created when the upload URL was issued.
        /// When present the blob-created trigger uses that row instead of inferring
        /// the row from the blob path.
        /// </summary>
        public int DocumentId { get; set; }

    }

    /// <summary>
    /// Replaces every character that is not a word character, dot or hyphen with an underscore, so
    /// "a b/c.txt" becomes "a_b_c.txt". In .NET, \w also matches non-ASCII letters and digits, so
    /// those are kept. An empty string comes back empty. Regex.Replace throws on a null input.
    /// </summary>
    public static class Sanitiser
    {
        public static string SanitiseString(string input)
        {
            input = Regex.Replace(input, @"[^\w\.-]", "_");         // Replace invalid chars
            return input;
        }
    }
}
