// Stand-in for the missing product library PrireNor.EntityManager.Entities: records of entity rows, here the
// uploaded file of a file attribute.
using PrireNor.PAL;

namespace PrireNor.EntityManager.Entities
{
    public partial class FileUploadRecord : IFileUploadRecord
    {
        private readonly byte[] _data;

        public FileUploadRecord(long id, string fileName, byte[] data)
        {
            Id = id;
            FileName = fileName;
            _data = data;
        }

        public long Id { get; }

        public string FileName { get; }

        public string getFileName() => FileName;

        /// <summary>The bytes as the product's (Java-ported) layer hands them: sbyte[]; null when empty.</summary>
        public sbyte[] getData()
        {
            if (_data == null)
            {
                return null;
            }

            var data = new sbyte[_data.Length];
            System.Buffer.BlockCopy(_data, 0, data, 0, _data.Length);
            return data;
        }
    }
}

namespace PrireNor.EntityManager.Entities
{
    public partial class FileUploadRecord
    {
        public long getId() => Id;
    }
}
