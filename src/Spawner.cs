/*
 * Spawns networked enemies at intervals around its own position, on the master client only. Each
 * enemy gets a back-reference to this spawner and is counted in spawnedEnemies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Photon.Pun;

public class Spawner : MonoBehaviour
{
    public string prefab = "Zombie";
    [Range(0.1f, 50f)]
    public float time = 5.0f;
    [Range(1f, 50f)]
    public float radius = 5.0f;
    [Range(1, 50)]
    public int max = 10;

    public List<Enemy> spawnedEnemies;

    public bool on = true;

    void Start()
    {
        spawnedEnemies = new List<Enemy>();

        StartCoroutine(StartSpawning());
    }

    IEnumerator StartSpawning()
    {
        while (true)
        {
            // Spawning pauses while off, on a non-master client, or once max enemies are listed.
            if (on && PhotonNetwork.IsMasterClient && (spawnedEnemies.Count < max))
            {
                // Offsets lie in a square on the XZ plane at the spawner's height: with radius 5,
                // x and z each fall between -5 and 5.
                Vector3 position = new Vector3(Random.Range(-radius, radius), 0, Random.Range(-radius, radius));
                // Only the master client spawns; the network hands each enemy on to the other clients.
                var go = PhotonNetwork.Instantiate(PrefabManager.GetEnemyPrefab(prefab), position + transform.position, Quaternion.identity);
                var enemy = go.GetComponent<Enemy>();
                enemy.SetSpawner(this);
                spawnedEnemies.Add(enemy);
                // A realtime wait, so the delay ignores Time.timeScale.
                yield return new WaitForSecondsRealtime(time);
            }

            else
            {
                // While spawning is paused, the condition is checked again every frame.
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
