namespace OverlayGridSystem
{
    /// <summary>
    /// When a cover segment's icon shows on the overlay grid.
    /// </summary>
    public enum CoverIconStyle
    {
        None,
        AlwaysOn
    }
}
