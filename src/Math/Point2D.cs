namespace MelbeMex.Sys.Math
{
    /// <summary>
    /// A point in two dimensions.
    /// </summary>
    public class Point2D
    {
    }
}
