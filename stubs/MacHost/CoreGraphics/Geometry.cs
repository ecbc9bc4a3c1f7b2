// Stands in for the CoreGraphics geometry values the Mac files pass around (CGRect, CGPoint).
namespace CoreGraphics;

public struct CGPoint
{
    public CGPoint(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; set; }

    public double Y { get; set; }

    public static readonly CGPoint Empty = default;
}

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
