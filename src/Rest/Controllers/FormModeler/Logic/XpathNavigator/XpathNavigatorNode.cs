/*
 * Describes one node of a tree for an XPath navigator: each node carries display, rendering and
 * data metadata plus a child list of the same type, so a whole tree hangs from
 * XpathNavigatorData.nodes. Properties are plain pass-throughs to backing fields with no checks.
 */
using System;
using System.Collections.Generic;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.XpathNavigator
{
    class XpathNavigatorNode
    {
        /// <summary>
        /// Starts as an empty list, so a new node has no children rather than a null list unless
        /// the setter assigns null.
        /// </summary>
        private List<XpathNavigatorNode> _nodes = new List<XpathNavigatorNode>();

        private Guid _guid;
        private string _displayName;
        /// <summary>
        /// Flag-like values here and in _isDragabble are strings, not booleans, so they carry
        /// whatever text the builder assigns and serialize as JSON strings.
        /// </summary>
        private string _canHasChildren;
        private string _renderType;
        private string _style;
        private string _xpath;
        private string _isDragabble;
        /// <summary>
        /// Value-type members take defaults when unset: _maxLength is 0, _isEncrypted is false and
        /// _guid is Guid.Empty.
        /// </summary>
        private int _maxLength;
        /// <summary>
        /// Nullable, so a node with no related entity or context scope carries null rather than
        /// Guid.Empty.
        /// </summary>
        private Guid? _guidRelatedEntity;
        private Guid? _contextScope;
        private string _entityContext;
        private string _predefinedValues;
        private bool _isEncrypted;

        public Guid guid
        {
            get {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        public string displayName{
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }
        public string canHasChildren
        {
            get
            {
                return _canHasChildren;
            }
            set
            {
                _canHasChildren = value;
            }
        }
        public string renderType
        {
            get
            {
                return _renderType;
            }
            set
            {
                _renderType = value;
            }
        }
        public string style
        {
            get
            {
                return _style;
            }
            set
            {
                _style = value;
            }
        }
        public string xpath
        {
            get
            {
                return _xpath;
            }
            set
            {
                _xpath = value;
            }
        }
        public string isDragabble
        {
            get
            {
                return _isDragabble;
            }
            set
            {
                _isDragabble = value;
            }
        }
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
        public int maxLength
        {
            get
            {
                return _maxLength;
            }
            set
            {
                _maxLength = value;
            }
        }
        /// <summary>
        /// The only auto-property and the only name starting upper case, so a serializer that keeps
        /// member names emits it as "DataType" while every other key is lower camel case.
        /// </summary>
        public string DataType { get; set; }

        public Guid? guidRelatedEntity
        {
            get
            {
                return _guidRelatedEntity;
            }
            set
            {
                _guidRelatedEntity = value;
            }
        }

        public Guid? contextScope
        {
            get
            {
                return _contextScope;
            }
            set
            {
                _contextScope = value;
            }
        }

        public string entityContext
        {
            get
            {
                return _entityContext;
            }
            set
            {
                _entityContext = value;
            }
        }

        public string predefinedValues
        {
            get
            {
                return _predefinedValues;
            }
            set
            {
                _predefinedValues = value;
            }
        }

        public bool isEncrypted
        {
            get
            {
                return _isEncrypted;
            }
            set
            {
                _isEncrypted = value;
            }
        }
    }
}
