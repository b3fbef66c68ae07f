namespace Pelrimex.Engine;

public enum BumperTile
{
    None = 0, // Doesn't bounce

    // Single wall
    Left = 1 << 3, // Wall is on left side, bounce right
    /// <summary>
    /// Up and Down hold the bounce direction, not the wall side as Left and Right do.
    /// </summary>
    Up = 1 << 2, // Wall is on top, bounce up
    Right = 1 << 1, // Wall is on right side, bounce left
    Down = 1 << 0, // Wall is on bottom, bounce down

    // Corners
    LeftUp = Left + Up,
    UpRight = Up + Right,
    RightDown = Right + Down,
    DownLeft = Down + Left
}
