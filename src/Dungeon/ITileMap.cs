using System.Collections.Generic;

/// <summary>
/// This is a data representation of a space split up into a grid, with
/// each grid space having its own entry - similar to an image.
/// 
/// There is no requirement that the grid space be _visually_ split up
/// into tiles, just that the space is a grid of equal-sized cells.
/// </summary>
public interface ITileMap
{
	int Width { get; }
	int Height { get; }
	IEnumerable<Point> TileLocations { get; }
	List<Point> Neighbours(Point p);
	
	 /// <summary>
	 /// The cost table is passed in, so the same map can be priced with different tables.
	 /// </summary>
	 byte GetCost(byte[] costs, Point fromPoint, Point toPoint);
}
