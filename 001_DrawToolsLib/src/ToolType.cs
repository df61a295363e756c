namespace DrawToolsLib
{
    /// <summary>
    /// The tools of the drawing canvas, one value per tool. The toolbars choose a tool by parsing
    /// the name in a button's Tag, so the names must match the Tags exactly. Some tools are
    /// named in two spellings; each second spelling is the same value as the first.
    /// </summary>
    public enum ToolType
    {
        Pointer,
        Rectangle,
        Ellipse,
        Star,
        FreeForm,
        Line,
        PolyLine,
        Text,
        Picture,
        Pencil,
        Erase,
        LineCircle,
        CenterCircle,
        Bucket,
        Pipette,

        Selection = Pointer,
        Eraser = Erase,
        Line_Circle = LineCircle,
        Center_Circle = CenterCircle,
        Brush = Pencil,
        EraserBrush = Erase
    }
}
