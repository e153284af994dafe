/*
 * Holds the top-level list of navigator nodes, each of which nests its own children through the
 * same nodes property.
 */
using System.Collections.Generic;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.XpathNavigator
{
    class XpathNavigatorData
    {
        private List<XpathNavigatorNode> _nodes = new List<XpathNavigatorNode>();
        public List<XpathNavigatorNode> nodes
        {
            get
            {
                return _nodes;
            }
            set
            {
                _nodes = value;
            }
        }
    }
}
