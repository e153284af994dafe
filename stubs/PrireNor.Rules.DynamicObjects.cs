// Stand-in for the missing product library PrireNor.Rules.DynamicObjects: a dynamic object whose members
// are kept in a dictionary (the values rules read and write by name).
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace PrireNor.Rules.DynamicObjects
{
    public partial class RuleDynamicObject : DynamicObject
    {
        private readonly Dictionary<string, object> _members = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get { return _members.TryGetValue(name, out var value) ? value : null; }
            set { _members[name] = value; }
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return _members.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _members[binder.Name] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() => _members.Keys;
    }
}
