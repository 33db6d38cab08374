/*
 * On the server, keeps up to maxMonsters of one monster type inside this object's BoxCollider2D.
 * Server start fills the spawner to maxMonsters at once; after that Update adds one monster per
 * random interval while below the limit. Each monster gets its data before network spawn and is
 * moved into the spawner's scene. Destroyed monsters become null entries that are pruned every
 * frame.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(BoxCollider2D))]
public class MonsterSpawner : NetworkBehaviour
{
    [SerializeField] private GameObject monsterPrefab;

    [Tooltip("Minimum number of seconds between monster spawns")]
    [SerializeField] private float spawnIntervalInSecondsMin = 8f;
    [Tooltip("Maximum number of seconds between monster spawns")]
    [SerializeField] private float spawnIntervalInSecondsMax = 12f;
    [Tooltip("Number of monsters to have spawned at once for this spawner")]
    [SerializeField] private int maxMonsters = 5;
    [Tooltip("Type of monster to spawn")]
    [SerializeField] private MonsterData monsterType;

    private BoxCollider2D area;
    private float nextSpawnTime;
    private readonly SyncList<GameObject> spawnedMonsters = new SyncList<GameObject>();

    public override void OnStartServer()
    {
        area = GetComponent<BoxCollider2D>();
        // The first timed spawn comes one interval after start, on top of the initial fill.
        nextSpawnTime = Time.time + GetNextSpawnInterval();

        // The initial fill ignores the timer.
        for (int i = 0; i < maxMonsters; i++)
        {
            SpawnMonster();
        }
    }

    [ServerCallback]
    private void Update()
    {
        if (!NetworkServer.active) return;

        // The timer only resets on a spawn, so while full it stays in the past and a freed slot is
        // refilled on the frame after cleanup.
        if (Time.time >= nextSpawnTime && spawnedMonsters.Count < maxMonsters)
        {
            SpawnMonster();
            nextSpawnTime = Time.time + GetNextSpawnInterval();
        }

        CleanupNullMonsters();
    }

    private void SpawnMonster()
    {
        Vector2 spawnPos = GetRandomPointInArea();
        var monster = Instantiate(monsterPrefab, spawnPos, Quaternion.identity);
        MonsterController monsterController = monster.GetComponent<MonsterController>();
        if (monsterController == null)
        {
            Debug.LogError("Monster prefab does not have a MonsterController component.");
            Destroy(monster);
            return;
        }

        // Set before Spawn so the synced monsterData goes out with the spawn and the controller's
        // OnStartServer can read it.
        monsterController.InitMonsterData(monsterType);

        // Make sure the monster is in the same scene as the spawner
        SceneManager.MoveGameObjectToScene(monster, this.gameObject.scene);
        NetworkServer.Spawn(monster);

        spawnedMonsters.Add(monster);
    }

    /// <summary>
    /// Example: position (10,0), offset (0,1), size (4,2) gives x in [8,12] and y in [0,2].
    /// </summary>
    private Vector2 GetRandomPointInArea()
    {
        Vector2 center = (Vector2)transform.position + area.offset;
        Vector2 halfSize = area.size * 0.5f;

        float x = Random.Range(center.x - halfSize.x, center.x + halfSize.x);
        float y = Random.Range(center.y - halfSize.y, center.y + halfSize.y);
        return new Vector2(x, y);
    }

    /// <summary>
    /// Float Random.Range includes both ends, so with the defaults the interval lies between 8 and
    /// 12 seconds.
    /// </summary>
    private float GetNextSpawnInterval() => Random.Range(spawnIntervalInSecondsMin, spawnIntervalInSecondsMax);

    /// <summary>
    /// Walks backwards so RemoveAt does not skip the entry after a removed one; destroyed objects
    /// compare equal to null.
    /// </summary>
    private void CleanupNullMonsters()
    {
        for (int i = spawnedMonsters.Count - 1; i >= 0; i--)
        {
            if (spawnedMonsters[i] == null)
            {
                spawnedMonsters.RemoveAt(i);
            }
        }
    }
}
