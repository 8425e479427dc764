using System;
using System.Collections.Generic;

namespace DungeonGenerator
{
	public class MapGraph
	{
		public enum MapNodeType
		{
			Start,
			End,
			Door,
			Room
		}

		public class MapNode
		{
			public MapNodeType Type;
			public List<Point> Points = new List<Point>();
			public List<MapNode> Edges = new List<MapNode>();
			public Point Position;
		}

		public class Bridge
		{
			public MapNode u;
			public MapNode v;
		}

		public List<MapNode> Nodes = new List<MapNode>();
		public List<MapNode> CollapsedNodes = new List<MapNode>();
		public List<MapNode> OpenNodes = new List<MapNode>();
		public MapNode m_currentNode;
		public List<Bridge> m_allBridges = new List<Bridge>();

		public List<MapNode> FindBridges()
		{
			throw new NotImplementedException();
		}
	}
}
