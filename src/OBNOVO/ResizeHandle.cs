namespace OBNOVO
{
    /// <summary>The corner grab handle of a selected PTS button being resized.</summary>
    public enum ResizeHandle
    {
        None,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
