// Stand-in for Dart.Snmp (commercial SNMP library, not served): the MIB a manager knows. Standard
// nodes are built in; imported nodes name an OID and its syntax, which FormatValue follows.
using System;
using System.Collections.Generic;

namespace Dart.Snmp
{
    public class MibNodes
    {
        private readonly Dictionary<string, MibNode> _nodes = new Dictionary<string, MibNode>();

        public MibNodes()
        {
            Add("1.3.6.1.2.1.1.1", "sysDescr", "DisplayString");
        }

        public void Add(string oid, string name, string syntax)
        {
            _nodes[oid] = new MibNode(oid, name, syntax);
        }

        public Variable CreateVariable(NodeName name)
        {
            switch (name)
            {
                case NodeName.SysDescription:
                    return new Variable("1.3.6.1.2.1.1.1.0");
                default:
                    throw new ArgumentOutOfRangeException(nameof(name));
            }
        }

        /// <summary>
        /// The node an instance OID belongs to: the longest known prefix.
        /// </summary>
        internal MibNode Find(string oid)
        {
            for (var id = oid; id.Length > 0; id = id.Substring(0, Math.Max(id.LastIndexOf('.'), 0)))
            {
                if (_nodes.TryGetValue(id, out var node))
                {
                    return node;
                }
            }
            return null;
        }
    }

    internal sealed class MibNode
    {
        public MibNode(string oid, string name, string syntax)
        {
            Oid = oid;
            Name = name;
            Syntax = syntax;
        }

        public string Oid { get; }

        public string Name { get; }

        public string Syntax { get; }
    }
}
