/// <summary>
/// Plain data with no behavior: a per-kind configuration record, a per-placement record with grid
/// cell, rotation and destroyed flag, and four enums.
/// </summary>
public struct GlobalObstacleConfig
{
    public int index;
    public string name;
    public int w, h;
    public string colorHex;
    public int voxelCount;
    public int humanCount;
    public int XSize;   // W가로
    public int YSize;   // H세로
    public int ZSize;   // 두께
    public bool breakable;  // 부서지는 지형
    public int point;
}
/// <summary>
/// A default-initialized MushroomType field is None, the first member.
/// </summary>
public enum MushroomType { None, Red, Blue, Green, Purple }
public enum ShootType { Missile, Homming, Bullet }
public enum SceneMode { Game, CharacterSelect }
public enum NavigationMode { Dpad, Wide, LeftRight, DpadTab, Swipe }

public struct ObstacleData
{
    public int index;
    public int w, h;
    public string name;
    public int col, row, rotation;
    public bool destroyed;
    public string colorHex;
    public int human;
}
