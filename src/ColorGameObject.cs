/// <summary>
/// The platform colours, in the order of the colour tables (MenuController.colorZoneColors).
/// </summary>
public enum ColorGameObject
{
    COLOR_RED,
    COLOR_BLUE,
    COLOR_YELLOW,
    COLOR_PINK,
    COLOR_ORANGE,
    COLOR_TEAL,
    COLOR_GREEN
}
