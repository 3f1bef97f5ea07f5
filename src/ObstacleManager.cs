using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Traffic for the levels that have it (endless mode and the dodge-cars objective): traffic cars
/// are placed on random lanes along the waypoints ahead of the player as the track unrolls, and
/// removed once they are behind. A traffic car the player swerves away from at the last moment
/// and then passes counts as a near miss.
/// </summary>
public class ObstacleManager : MonoBehaviour
{
    public static ObstacleManager instance;

    [Header("Traffic")]
    [Tooltip("Car prefabs used as traffic; each needs a collider tagged Vehicle on its Car object")]
    public GameObject[] trafficPrefabs;
    [Tooltip("Traffic is placed on waypoints up to this far ahead of the player")]
    public float spawnAheadDistance = 1200f;
    [Tooltip("No traffic is placed nearer the player than this (it starts half way back, and a traffic car starting nearer than 500 removes itself)")]
    public float minSpawnDistance = 1000f;
    [Tooltip("Distance along the track from one traffic car to the next")]
    public float minSpacing = 150f;
    public float maxSpacing = 350f;
    [Tooltip("Traffic this far behind the player is removed")]
    public float despawnBehindDistance = 150f;

    [Header("Near Miss")]
    [Tooltip("Length of the zone just behind a traffic car, beside its lane")]
    public float nearMissZoneLength = 10f;
    public float laneHalfWidth = 2f;

    [Header("Clearing")]
    [Tooltip("DestroyNearbyObstacles removes traffic within this distance")]
    public float clearRadius = 150f;

    private bool spawning;
    private Waypoint spawnCursor;
    private float distanceToNextSpawn;
    private List<Car> obstacles = new List<Car>();
    private HashSet<Car> enteredNearMissZone = new HashSet<Car>();
    private HashSet<Car> passedByPlayer = new HashSet<Car>();

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Starts placing traffic along the waypoints from startNode forward, on levels with traffic.
    /// </summary>
    public void StartObstacleSpawn(Waypoint startNode)
    {
        spawning = Global.CurrentLevelInfo.gameMode == GameMode.Endless || Global.CurrentLevelInfo.mileStone == MileStone.DodgeCars;
        spawnCursor = startNode;
        distanceToNextSpawn = Random.Range(minSpacing, maxSpacing);
    }

    public void DestroyNearbyObstacles(Vector3 position)
    {
        for (int i = obstacles.Count - 1; i >= 0; i--)
        {
            if (obstacles[i] == null || Vector3.Distance(obstacles[i].transform.position, position) < clearRadius)
            {
                RemoveObstacle(i);
            }
        }
    }

    /// <summary>
    /// Removes all traffic and places no more.
    /// </summary>
    public void Cleanup()
    {
        spawning = false;

        for (int i = obstacles.Count - 1; i >= 0; i--)
        {
            RemoveObstacle(i);
        }
    }

    void Update()
    {
        if (!spawning || Car.currentPlayer == null)
        {
            return;
        }

        PlaceTrafficAhead(Car.currentPlayer.transform.position);
        UpdateTraffic(Car.currentPlayer);
    }

    void PlaceTrafficAhead(Vector3 playerPosition)
    {
        // Walks the cursor forward while the next waypoint is within reach; the track ahead is
        // only linked a few kits at a time, so the walk stops at the end of the linked track.
        while (spawnCursor != null)
        {
            Waypoint next = spawnCursor.nodeForward;

            if (next == null || !next.gameObject.activeInHierarchy)
            {
                break;
            }

            float distanceFromPlayer = Vector3.Distance(playerPosition, next.transform.position);

            if (distanceFromPlayer > spawnAheadDistance)
            {
                break;
            }

            distanceToNextSpawn -= Vector3.Distance(spawnCursor.transform.position, next.transform.position);
            spawnCursor = next;

            if (distanceToNextSpawn <= 0f && distanceFromPlayer > minSpawnDistance)
            {
                Waypoint lane = RandomLane(spawnCursor);

                // The car is met about here, or up to a node gap before, so the node behind must
                // take traffic too.
                if (!lane.noObstacles && !lane.nodeBackward.noObstacles && !lane.midAirNode && !lane.isSplitLane)
                {
                    Spawn(lane, playerPosition);
                    distanceToNextSpawn = Random.Range(minSpacing, maxSpacing);
                }
            }
        }
    }

    Waypoint RandomLane(Waypoint node)
    {
        while (node.nodeLeft != null)
        {
            node = node.nodeLeft;
        }

        List<Waypoint> lanes = new List<Waypoint>();

        for (; node != null; node = node.nodeRight)
        {
            lanes.Add(node);
        }

        return lanes[Random.Range(0, lanes.Count)];
    }

    /// <summary>
    /// Traffic drives at half the player's speed, so a car to be met at a waypoint starts half way
    /// back from it to the player, as a child of the waypoint there, which is where it takes its
    /// first node from.
    /// </summary>
    void Spawn(Waypoint node, Vector3 playerPosition)
    {
        float half = Vector3.Distance(playerPosition, node.transform.position) / 2f;

        while (Vector3.Distance(playerPosition, node.nodeBackward.transform.position) > half)
        {
            node = node.nodeBackward;
        }

        GameObject prefab = trafficPrefabs[Random.Range(0, trafficPrefabs.Length)];
        GameObject traffic = Instantiate(prefab, node.transform);
        traffic.transform.position = node.transform.position;
        traffic.transform.rotation = node.transform.rotation;

        Car car = traffic.GetComponent<Car>();
        car.isObstacleCar = true;
        obstacles.Add(car);
    }

    void UpdateTraffic(Car player)
    {
        Vector3 playerPosition = player.transform.position;

        for (int i = obstacles.Count - 1; i >= 0; i--)
        {
            Car traffic = obstacles[i];

            // Gone (it removes itself when it starts too near the player) or switched off with a
            // track kit that was taken back into the pool.
            if (traffic == null || !traffic.gameObject.activeInHierarchy)
            {
                RemoveObstacle(i);
                continue;
            }

            Vector3 offset = playerPosition - traffic.transform.position;

            if (Vector3.Dot(offset, player.transform.forward) > despawnBehindDistance)
            {
                RemoveObstacle(i);
                continue;
            }

            float along = Vector3.Dot(offset, traffic.transform.forward);
            float side = Vector3.Dot(offset, traffic.transform.right);

            // Out of the car's lane just behind it: the player counts the dodge if it changed lane
            // an instant before.
            if (!enteredNearMissZone.Contains(traffic) && along < 0f && along > -nearMissZoneLength && Mathf.Abs(side) >= laneHalfWidth)
            {
                enteredNearMissZone.Add(traffic);
                player.AddDodgedCar(traffic.transform);
            }

            if (enteredNearMissZone.Contains(traffic) && !passedByPlayer.Contains(traffic) && along > 0f)
            {
                passedByPlayer.Add(traffic);
                player.OnPassedObstacleCar();
            }
        }
    }

    void RemoveObstacle(int index)
    {
        Car traffic = obstacles[index];
        obstacles.RemoveAt(index);
        enteredNearMissZone.Remove(traffic);
        passedByPlayer.Remove(traffic);

        if (traffic != null)
        {
            Destroy(traffic.gameObject);
        }
    }
}
