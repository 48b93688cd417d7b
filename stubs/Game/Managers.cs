// Stand-in for the game (Stick Fight): the managers - game state, the map, the players, the
// screen shake, time, matchmaking and the resources (the player prefab).
using System.Collections.Generic;
using UnityEngine;

// The game's state: fight or menu, the current map, loading.
public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public static bool inFight;
    public static bool stillInMenu = true;

    public MapInfo currentMapInfo;
    public bool isLoading;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}

// A map: where the players spawn.
public class MapInfo : MonoBehaviour
{
    public Transform[] spawnPoints;
}

// The players in the game.
public class ControllerHandler : MonoBehaviour
{
    public static ControllerHandler Instance;

    public List<Controller> players = new List<Controller>();

    // A new list of the joined players, dead or alive, on each read.
    public List<Controller> ActivePlayers
    {
        get { return players.FindAll(delegate(Controller c) { return c != null; }); }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}

// The camera shake; shakes add up into a total.
public class ScreenshakeHandler : MonoBehaviour
{
    public static ScreenshakeHandler Instance;

    public Vector3 totalShake;
    public int shakeCount;

    public void AddShake(Vector3 shake)
    {
        totalShake += shake;
        shakeCount++;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}

// Whether the match is played over the network.
public static class MatchmakingHandler
{
    public static bool IsNetworkMatch;
}

// The game's clock speed.
public static class TimeHandler
{
    private static float time = 1f;

    public static float managerTime
    {
        get { return time; }
        set
        {
            time = value;
            Time.timeScale = value;
        }
    }
}

namespace LevelEditor
{
    // The game's loaded resources: the player prefab.
    public class ResourcesManager : MonoBehaviour
    {
        public static ResourcesManager Instance;

        public GameObject CharacterObject;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
