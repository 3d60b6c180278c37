using System;

namespace Normetra.InspectionsApp.Data
{
    /// <summary>
    /// A file held in memory: a report or an attachment.
    /// </summary>
    public class Document : IFileContent
    {
        public Guid Id { get; set; }
        public string FileName { get; set; }
        public byte[] Content { get; set; }
        public string ContentType { get; set; }
        public DateTime DateAddedUtc { get; set; }
    }
}
