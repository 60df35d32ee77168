/// <summary>
/// The material indexes of the car chosen in the menu, handed on to the level.
/// </summary>
public class Engine
{
    public static int bodyMaterialIndex;
    public static int doorMaterialIndex;
    public static bool isHaveRightDoor;
}
