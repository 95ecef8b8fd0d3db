// Class made to store the paths of prefabs because photon needs the paths to work.
public class PrefabManager
{
    /// <summary>
    /// Photon spawns from a Resources path, so these build relative paths such as
    /// "PhotonPrefabs/Enemies/Zombie".
    /// </summary>
    public static string GetParticalPrefab(string particalName) => GetPrefab("Particals/" + particalName);
    public static string GetEnemyPrefab(string enemyName) => GetPrefab("Enemies/" + enemyName);
    public static string GetProjectilePrefab(string projectileName) => GetPrefab("Projectiles/" + projectileName);
    /// <summary>
    /// Resources paths take '/' on every platform, so peers on any platform load the same name.
    /// </summary>
    public static string GetPrefab(string prefabName) => "PhotonPrefabs/" + prefabName;
}
