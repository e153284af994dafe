// Stand-in for the missing product library PrireNor.Web.Services.Rest.SmartFoldersHandler.Model.ValueObject:
// a user's smart folder (a saved case filter, with the last period of months and days its cases are of) and the
// answer of its removal.
namespace PrireNor.Web.Services.Rest.SmartFoldersHandler.Model.ValueObject
{
    public partial class SmartFolderVO
    {
        public int Id { get; set; }
        public int IdUser { get; set; }
        public string Name { get; set; }
        public int IdWfClass { get; set; }
        public string ProcessName { get; set; }
        public string Filter { get; set; }
        public int Months { get; set; }
        public int Days { get; set; }
    }

    public partial class SmartFoldersRemoveResult
    {
        public int IdSmartFolder { get; set; }
        public bool Done { get; set; }
        public string Message { get; set; }
    }
}
