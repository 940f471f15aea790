/// <summary>
/// The picture passed to MenuController.PicCallback; the scripts name it and read nothing from it.
/// </summary>
public class PicInfo
{
}
