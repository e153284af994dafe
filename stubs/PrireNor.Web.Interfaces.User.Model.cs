// Stand-in for the missing product library PrireNor.Web.Interfaces.User.Model: user report rows.
namespace PrireNor.Web.Interfaces.User.Model
{
    /// <summary>A row of the users-by-profile report.</summary>
    public partial class UserProfileReportVO
    {
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Domain { get; set; }
        public string Email { get; set; }
    }
}
