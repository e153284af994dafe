// Stand-in for the missing product library PrireNor.Defs.DTO: data-transfer objects (a process's
// default assignee).
using System;

namespace PrireNor.Defs.DTO
{
    /// <summary>The default assignee of a process.</summary>
    public partial class DefaultWFClassUser
    {
        public int IdWfClass { get; set; }
        public int IdUser { get; set; }
        public Guid UserGuid { get; set; }
        public string UserName { get; set; }
    }
}
