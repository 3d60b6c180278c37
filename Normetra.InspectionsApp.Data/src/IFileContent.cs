/*
 * Describes a stored file: id, name, raw bytes, content type and UTC time added.
 */
using System;

namespace Normetra.InspectionsApp.Data
{
    public interface IFileContent
    {
        Guid Id { get; set; }
        string FileName { get; set; }
        byte[] Content { get; set; }
        string ContentType { get; set; }
        DateTime DateAddedUtc { get; set; }
    }
}
