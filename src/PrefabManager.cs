using System.IO;

// Class made to store the paths of prefabs because photon needs the paths to work.
public class PrefabManager
{
    /// <summary>
    /// Photon spawns from a Resources path, so these build relative paths such as
    /// "PhotonPrefabs/Enemies/Zombie".
    /// </summary>
    public static string GetParticalPrefab(string particalName) => GetPrefab(Path.Combine("Particals", particalName));
    public static string GetEnemyPrefab(string enemyName) => GetPrefab(Path.Combine("Enemies", enemyName));
    public static string GetProjectilePrefab(string projectileName) => GetPrefab(Path.Combine("Projectiles", projectileName));
    /// <summary>
    /// Path.Combine uses the platform separator, so a Windows build yields backslashes in the path.
    /// </summary>
    public static string GetPrefab(string prefabName) => Path.Combine("PhotonPrefabs", prefabName);
}
