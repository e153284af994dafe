// Stand-in for the missing product library PrireNor.Web.Services.Rest.ApplicationHandler.Model.ValueObject:
// an application as the application handler lists it.
namespace PrireNor.Web.Services.Rest.ApplicationHandler.Model.ValueObject
{
    public partial class ApplicationItemVO
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
    }
}
