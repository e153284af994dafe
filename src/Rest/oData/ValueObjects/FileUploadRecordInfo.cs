/*
 * Holds an uploaded file's name and its data as a string.
 */
namespace PrivaTo.Rest.oData.ValueObjects
{
    public class FileUploadRecordInfo
    {
        public string FileName { get; set; }
        public string FileData { get; set; }
    }
}
