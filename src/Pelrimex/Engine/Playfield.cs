/*
 * Holds a Width by Height grid with 1-based cells, plus enemies, bumpers, mines and the aim. The
 * index methods map cells to a row-major 0-based index, and MoveOne steps a walker along a row.
 */
using System.Collections.Generic;

namespace Pelrimex.Engine;

public class Playfield
{
    public readonly int Width;
    public readonly int Height;

    public Enemy[] Enemies;
    public Bumper[] Bumpers;
    public HashSet<(int X, int Y)> Mines;
    public int AimX;
    public int AimY;
    
    /// X position of the (technical) left and right walls
    public int LeftWall;
    public int RightWall;

    public int[] FallenGargoyles;

    public int PosToIndex(int x, int y)
    {
        // The walls sit at columns 0 and Width + 1, so they map to -1.
        if (x <= 0 || x > Width) return -1;
        if (y <= 0 || y > Height) return -1;
        // With Width 5, cell (2, 3) gives 1 + 2*5 = 11, and IndexToPos(11) returns (2, 3).
        return (x - 1) + (y - 1) * Width;
    }

    public (int X, int Y) IndexToPos(int index)
    {
        return (index % Width + 1, index / Width + 1);
    }

    public Playfield(int width, int height, Enemy[] enemies, Bumper[] bumpers, HashSet<(int X, int Y)> mines, int aimX, int aimY)
    {
        Width = width;
        Height = height;
        Enemies = enemies;
        Bumpers = bumpers;
        Mines = mines;
        AimX = aimX;
        AimY = aimY;
        LeftWall = 0;
        RightWall = width + 1;
        FallenGargoyles = new int[0];
    }

    public (int NewX, bool NewFacingLeft) MoveOne(int x, bool facingLeft)
    {
        if (x == 1)
        {
            facingLeft = false;
        } else if (x >= Width)
        {
            facingLeft = true;
        }
        
        // Facing flips at column 1 or Width before the step, so from column 5 with Width 5 the
        // walker moves to 4.
        x += facingLeft ? -1 : 1;

        if (x == 1)
        {
            facingLeft = false;
        } else if (x >= Width)
        {
            facingLeft = true;
        }
        
        return (x, facingLeft);
    }
}
