// Stands in for the CoreGraphics geometry value the Mac files pass around (CGRect).
namespace CoreGraphics;

public struct CGRect
{
    public CGRect(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public double X { get; set; }

    public double Y { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }

    public static readonly CGRect Empty = default;
}
