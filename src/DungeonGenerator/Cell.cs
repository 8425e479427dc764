/*
 * Represents a maze cell for the dungeon generator. Walls and doors are stored as 4-bit masks, one
 * bit per Direction, and a new cell starts with all four walls and no doors. Queries classify a
 * cell as solid, empty, corridor or dead end.
 */
namespace DungeonGenerator
{
    public class Cell
    {
        public bool Visited;
        public int Walls;
        public int Doors;

        public Cell()
        {
            Visited = false;
            // Assumes Direction values 0 to 3, which gives the full mask 0x0F that IsSolid and
            // IsCorridor compare against.
            Walls = (1 << (int)Direction.North) |
                (1 << (int)Direction.East) |
                (1 << (int)Direction.South) |
                (1 << (int)Direction.West);
            Doors = 0;
        }

        public bool HasAnyDoor
        {
            get { return Doors != 0; }
        }

        public bool HasDoor(Direction dir)
        {
            var value = 1 << (int)dir;
            return value == (Doors & value);
        }

        public bool HasWall(Direction dir)
        {
            var value = 1 << (int)dir;
            return value == (Walls & value);
        }

        /// <summary>
        /// Setting a door also sets the wall bit, so a door always lies in a wall; clearing a door
        /// leaves the wall in place.
        /// </summary>
        public void SetDoor(Direction dir) { SetWall(dir); Doors |= ((1) << (int)dir); }
        public void ClearDoor(Direction dir) { Doors &= ~((1) << (int)dir); }

        public void SetWall(Direction dir) { Walls |= ((1) << (int)dir); }
        public void ClearWall(Direction dir) { Walls &= ~((1) << (int)dir); }

        public bool IsSolid
        {
            get { return (Doors == 0 && Walls == 0x0F); }
        }

        public bool IsEmpty
        {
            get { return (Doors == 0 && Walls == 0x00); }
        }

        public bool IsCorridor
        {
            // True whenever any wall is missing, which includes empty cells.
            get { return Walls != 0x0F; }
        }

        public bool IsDeadEnd
        {
            get
            {
                // A dead end has exactly three walls and no doors.
                return GetDeadEnd() != -1
                    && Doors == 0x00;
            }
        }

        public int GetDeadEnd()
        {
            for (int i = 0; i < 4; ++i)
            {
                // Returns the single open side: Walls 1011 in binary equals ~(1 << 2) & 0xF, so
                // the result is 2.
                if (Walls == (~((1 << i)) & 0xF))
                {
                    return i;
                }
            }

            return -1;
        }
    }

}
