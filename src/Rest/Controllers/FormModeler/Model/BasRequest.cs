/*
 * Carries one forms modeler request: the action type that picks its handler, string parameters,
 * and a Tag that multi-requests copy into the matching response.
 */
using System;
using System.Collections.Generic;
using PrivaTo.Rest.Controllers.FormModeler.Logic;

namespace PrivaTo.Rest.Controllers.FormModeler.Model
{
    public class BasRequest
    {
        public FormsModelerAction ActionType { get; set; }
        public List<BasParameterItem> Parameters { get; set; } = new List<BasParameterItem>();
        public Guid Tag { get; set; }
    }
}
