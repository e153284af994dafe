/*
 * Success flag plus parameters; Parameters starts empty so actions can add items without creating
 * the list.
 */
using System.Collections.Generic;

namespace PrivaTo.Rest.Controllers.FormModeler.Model
{
    public class Result
    {
        public bool Success { get; set; }
        public List<BasParameterItem> Parameters { get; set; } = new List<BasParameterItem>();
    }
}
