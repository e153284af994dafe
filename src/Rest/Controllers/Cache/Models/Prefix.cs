/*
 * Carries a prefix and a key, both "*" unless assigned.
 */
namespace PrivaTo.Rest.Controllers.Cache.Models
{
public class Prefix
    {
        public string sPrefix { get; set; } = "*";
        public string sKey { get; set; } = "*";
    }
}
