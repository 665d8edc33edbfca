/*
 * Serializable tree node for a connected system: each node has an anchor point and connectable, a
 * parent link, child nodes and single connections. The constructor creates both lists empty and
 * marks the node Normal, so callers add to the lists and never replace them.
 */
using System;
using System.Collections.Generic;

using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Models
{
	[Serializable()]
	public class SystemNode
	{
		#region Public Properties
		
		public Point AnchorPoint { get; set; }
		
		public IConnectable AnchorConnectable { get; set; }
		
		public bool IsConnectableTypeChange { get; set; }
		
		public NodeType NodeType { get; set; }
		
		public SystemNode ParentNode { get; set; }
		
		public List<SystemNode> ChildNodes { get; private set; }

		public List<Connection> SingleConnections { get; private set; }
		#endregion Public Properties

		#region Constructors
		public SystemNode()
		{
			ChildNodes = new List<SystemNode>();
			SingleConnections = new List<Connection>();
			NodeType = NodeType.Normal;
		}
		#endregion Constructors

		public override string ToString()
		{
			// AnchorPoint must be set before this is called, since only AnchorConnectable has a
			// null fallback; coordinates print with four decimals, so 1.23456 shows as 1.2346.
			return string.Format("'{0}' ({1:0.0000},{2:0.0000},{3:0.0000}) NodeType:{4}", AnchorConnectable == null ? "Null" : AnchorConnectable.Description, AnchorPoint.X, AnchorPoint.Y, AnchorPoint.Z, NodeType);

		}
	}
}
