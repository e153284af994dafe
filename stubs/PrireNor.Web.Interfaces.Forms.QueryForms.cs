// Stand-in for the missing product library PrireNor.Web.Interfaces.Forms.QueryForms: the query forms
// (search forms) and their parameters.
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Forms.QueryForms
{
    public partial interface IQueryFormsManager
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class QueryFormsManager : IQueryFormsManager
    {
    }
}
