/*
 * Small layout enums: a corner position, a rotation direction, an orientation and one of four
 * sides.
 */
namespace HMI.Utils
{
    public enum ObjectPosition
    {
        Left_Bottom,
        Right_Top
    }

    public enum RotationDirection
    {
        Clockwise,
        CounterClockwise
    }

    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public enum Side
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
