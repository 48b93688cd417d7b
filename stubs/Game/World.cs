// Stand-in for the game (Stick Fight): the world the game's scenes would hold, built in code
// (host's part): the player prefab with its weapons, the managers, the map and the pause menu,
// a blank placeholder for the gift box art, plus joining players, walls and level loads for the
// tests and the example.
using System.Collections.Generic;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class World
{
    private const int UiLayer = 5;

    private static GameObject prefabs;
    private static GameObject pauseMenu;
    private static readonly List<GameObject> kept = new List<GameObject>();
    private static readonly List<GameObject> walls = new List<GameObject>();
    private static readonly List<Object> assets = new List<Object>();
    private static List<Spec> sheet;
    private static Material weaponMaterial;
    private static Material lineMaterial;

    // The four player colours, in player order.
    private static readonly Color[] palette =
    {
        new Color(1f, 0.82f, 0.2f),
        new Color(0.25f, 0.55f, 1f),
        new Color(0.95f, 0.25f, 0.2f),
        new Color(0.3f, 0.85f, 0.35f)
    };

    // The root of the pause menu (PauseManager on it).
    public static GameObject PauseMenu
    {
        get { return pauseMenu; }
    }

    // Builds the game's objects (tearing down an earlier world first) and puts the game in its
    // start state: in the menu, not paused, local, normal speed.
    public static void Build()
    {
        TearDown();
        PauseManager.isPaused = false;
        GameManager.inFight = false;
        GameManager.stillInMenu = true;
        MatchmakingHandler.IsNetworkMatch = false;
        TimeHandler.managerTime = 1f;

        sheet = Sheet();
        MakeAssets();

        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        Object.DontDestroyOnLoad(prefabs);
        // The game's gift box art (resource "PacketGFX"): a blank placeholder cube.
        GameObject packet = GameObject.CreatePrimitive(PrimitiveType.Cube);
        packet.name = "PacketGFX";
        packet.transform.SetParent(prefabs.transform, false);
        Resources.Assets["PacketGFX"] = packet;

        GameObject explosion = MakeExplosion();
        GameObject player = MakePlayer(explosion);

        GameObject resources = Kept("ResourcesManager");
        resources.AddComponent<LevelEditor.ResourcesManager>().CharacterObject = player;
        LevelEditor.ResourcesManager.Instance = resources.GetComponent<LevelEditor.ResourcesManager>();

        GameObject map = Kept("Map");
        MapInfo info = map.AddComponent<MapInfo>();
        info.spawnPoints = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject point = new GameObject("SpawnPoint " + (i + 1));
            point.transform.SetParent(map.transform, false);
            point.transform.localPosition = new Vector3(0f, 0f, -6f + 4f * i);
            info.spawnPoints[i] = point.transform;
        }
        GameObject manager = Kept("GameManager");
        GameManager.Instance = manager.AddComponent<GameManager>();
        GameManager.Instance.currentMapInfo = info;

        ControllerHandler.Instance = Kept("ControllerHandler").AddComponent<ControllerHandler>();
        ScreenshakeHandler.Instance = Kept("ScreenshakeHandler").AddComponent<ScreenshakeHandler>();

        MakePauseMenu();
    }

    // Destroys the pause menu and builds a fresh one; its WeaponSelectionHandler starts next frame.
    public static void ReloadMenu()
    {
        if (pauseMenu != null) Object.DestroyImmediate(pauseMenu);
        pauseMenu = null;
        MakePauseMenu();
    }

    // A copy of the player prefab at spawn point playerId with its own actions and pad.
    public static Controller Join(int playerId)
    {
        GameObject prefab = LevelEditor.ResourcesManager.Instance != null ? LevelEditor.ResourcesManager.Instance.CharacterObject : null;
        if (prefab == null) throw new System.InvalidOperationException("World.Build() has not run.");
        Transform[] points = GameManager.Instance != null && GameManager.Instance.currentMapInfo != null
            ? GameManager.Instance.currentMapInfo.spawnPoints : null;
        Vector3 at = Vector3.zero;
        if (points != null && points.Length > 0) at = points[Mathf.Clamp(playerId, 0, points.Length - 1)].position;

        GameObject go = Object.Instantiate(prefab, at, Quaternion.identity);
        go.name = "Player " + (playerId + 1);
        Object.DontDestroyOnLoad(go);
        SetLayer(go.transform, 8 + playerId);
        Color color = palette[((playerId % palette.Length) + palette.Length) % palette.Length];
        foreach (SpriteRenderer sr in go.GetComponentsInChildren<SpriteRenderer>(true)) sr.color = color;
        foreach (LineRenderer lr in go.GetComponentsInChildren<LineRenderer>(true)) lr.startColor = lr.endColor = color;

        Renderers drawing = go.GetComponentInChildren<Renderers>(true);
        if (drawing != null) drawing.Redraw();

        Controller c = go.GetComponent<Controller>();
        c.playerID = playerId;
        CharacterActions actions = new CharacterActions();
        actions.Device = new InputDevice("Pad " + (playerId + 1));
        c.TakeControl(actions);
        if (ControllerHandler.Instance != null) ControllerHandler.Instance.players.Add(c);
        return c;
    }

    // Destroys every joined player and empties the list.
    public static void RemovePlayers()
    {
        ControllerHandler handler = ControllerHandler.Instance;
        if (handler == null) return;
        foreach (Controller c in handler.players)
            if (c != null) Object.DestroyImmediate(c.gameObject);
        handler.players.Clear();
    }

    // Static level geometry: a box collider on the default layer, no body.
    public static GameObject AddWall(Vector3 center, Vector3 size)
    {
        GameObject wall = new GameObject("Wall");
        wall.layer = 0;
        wall.transform.position = center;
        wall.AddComponent<BoxCollider>().size = size;
        walls.Add(wall);
        return wall;
    }

    // Loads a level: raises SceneManager.sceneLoaded.
    public static void LoadLevel()
    {
        EngineHost.LoadScene("Level");
    }

    // ---- building ----------------------------------------------------------

    private static void TearDown()
    {
        RemovePlayers();
        // What the last world left flying or lying about.
        Clear<RayCastForward>();
        Clear<SpawnObjectAfterDelay>();
        Clear<Explosion>();
        Clear<WeaponPickUp>();
        foreach (GameObject w in walls) if (w != null) Object.DestroyImmediate(w);
        walls.Clear();
        if (pauseMenu != null) Object.DestroyImmediate(pauseMenu);
        pauseMenu = null;
        foreach (GameObject g in kept) if (g != null) Object.DestroyImmediate(g);
        kept.Clear();
        if (prefabs != null) Object.DestroyImmediate(prefabs);
        prefabs = null;
        foreach (Object a in assets) if (a != null) Object.DestroyImmediate(a);
        assets.Clear();
    }

    private static void Clear<T>() where T : Component
    {
        foreach (T c in Object.FindObjectsOfType<T>())
            if (c != null) Object.DestroyImmediate(c.gameObject);
    }

    // A world object that lasts across level loads.
    private static GameObject Kept(string name)
    {
        GameObject go = new GameObject(name);
        Object.DontDestroyOnLoad(go);
        kept.Add(go);
        return go;
    }

    // A child object, made under its parent before anything is added to it.
    private static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    private static void SetLayer(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        for (int i = 0; i < t.childCount; i++) SetLayer(t.GetChild(i), layer);
    }

    private static AudioClip shotClip, heavyClip, laserClip, swingClip, drawClip, dropClip;

    private static void MakeAssets()
    {
        weaponMaterial = Asset(new Material(Shader.Find("Standard")), "WeaponMaterial");
        weaponMaterial.color = new Color(0.15f, 0.15f, 0.15f);
        Asset(new Material(Shader.Find("Standard")), "Blink").color = new Color(0.4f, 0.7f, 1f);
        Asset(new Material(Shader.Find("Standard")), "Explosive").color = new Color(0.9f, 0.3f, 0.1f);
        Asset(new Material(Shader.Find("Standard")), "gray").color = new Color(0.5f, 0.5f, 0.5f);
        lineMaterial = Asset(new Material(Shader.Find("Sprites/Default")), "PlayerLine");
        shotClip = Clip("Shot", 4410);
        heavyClip = Clip("Heavy Shot", 8820);
        laserClip = Clip("Laser Shot", 2205);
        swingClip = Clip("Swing", 4410);
        drawClip = Clip("Draw", 2205);
        dropClip = Clip("Drop", 2205);
    }

    private static T Asset<T>(T asset, string name) where T : Object
    {
        asset.name = name;
        assets.Add(asset);
        return asset;
    }

    private static AudioClip Clip(string name, int samples)
    {
        AudioClip clip = AudioClip.Create(name, samples, 1, 44100, false);
        float[] data = new float[samples];
        for (int i = 0; i < samples; i++)
            data[i] = Mathf.Sin(i * 0.05f) * (1f - (float)i / samples);
        clip.SetData(data, 0);
        assets.Add(clip);
        return clip;
    }

    private static GameObject MakeExplosion()
    {
        GameObject go = Child("Explosion", prefabs.transform, Vector3.zero);
        Explosion e = go.AddComponent<Explosion>();
        e.radius = 4f;
        e.force = 15f;
        e.nonPlayerForce = 300f;
        e.damage = 40f;
        e.fall = 0.3f;
        e.screenShakeForce = 1f;
        return go;
    }

    // ---- the player ------------------------------------------------------------

    private static GameObject MakePlayer(GameObject explosion)
    {
        GameObject player = Child("Player", prefabs.transform, Vector3.zero);
        player.AddComponent<Controller>();
        player.AddComponent<Fighting>();
        player.AddComponent<CharacterInformation>();
        player.AddComponent<HealthHandler>();
        player.AddComponent<BlockHandler>();
        RigidbodySettings settings = player.AddComponent<RigidbodySettings>();

        Transform root = player.transform;
        GameObject hip = Part(root, "Hip", new Vector3(0f, 0.5f, 0f), new Vector3(0.3f, 0.25f, 0.35f), 0f, 1f);
        hip.AddComponent<Hip>();
        GameObject torso = Part(root, "Torso", new Vector3(0f, 1f, 0f), new Vector3(0.3f, 0.6f, 0.35f), 0f, 1f);
        torso.AddComponent<Torso>();
        GameObject head = Part(root, "Head", new Vector3(0f, 1.6f, 0f), Vector3.zero, 0.25f, 0.6f);
        head.AddComponent<Head>();
        GameObject leftHand = Part(root, "LeftHand", new Vector3(0f, 1f, -0.45f), Vector3.zero, 0.1f, 0.3f);
        leftHand.AddComponent<LeftHand>();
        GameObject rightHand = Part(root, "RightHand", new Vector3(0f, 1f, 0.45f), Vector3.zero, 0.1f, 0.3f);
        GameObject leftLeg = Part(root, "LeftLeg", new Vector3(0f, 0.2f, -0.15f), new Vector3(0.12f, 0.4f, 0.12f), 0f, 0.5f);
        GameObject rightLeg = Part(root, "RightLeg", new Vector3(0f, 0.2f, 0.15f), new Vector3(0.12f, 0.4f, 0.12f), 0f, 0.5f);
        GameObject[] bodies = { hip, torso, head, leftHand, rightHand, leftLeg, rightLeg };
        settings.dragHandlers = new DragHandler[bodies.Length];
        for (int i = 0; i < bodies.Length; i++) settings.dragHandlers[i] = bodies[i].GetComponent<DragHandler>();

        Child("AimTarget", root, new Vector3(0f, 1f, 0f)).AddComponent<AimTarget>();
        MakeRenderers(root, bodies);

        GameObject holder = Child("Weapons", root, new Vector3(0f, 1f, 0.45f));
        holder.AddComponent<Weapons>();
        for (int i = 0; i < sheet.Count; i++) MakeWeapon(holder.transform, i, sheet[i], explosion);
        return player;
    }

    // A body part: Rigidbody, BodyPart, a box (size) or sphere (radius) collider, DragHandler.
    private static GameObject Part(Transform root, string name, Vector3 at, Vector3 size, float radius, float mass)
    {
        GameObject go = Child(name, root, at);
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.drag = 1f;
        rb.angularDrag = 1f;
        go.AddComponent<BodyPart>();
        if (radius > 0f) go.AddComponent<SphereCollider>().radius = radius;
        else go.AddComponent<BoxCollider>().size = size;
        go.AddComponent<DragHandler>();
        return go;
    }

    // Sprites on the head and hands, and world-space lines along the limbs.
    private static void MakeRenderers(Transform root, GameObject[] bodies)
    {
        GameObject go = Child("Renderers", root, Vector3.zero);
        Renderers r = go.AddComponent<Renderers>();
        r.bodies = new Transform[bodies.Length];
        for (int i = 0; i < bodies.Length; i++) r.bodies[i] = bodies[i].transform;

        // Body indices: 0 hip, 1 torso, 2 head, 3 left hand, 4 right hand, 5 left leg, 6 right leg.
        string[] lineNames = { "Spine", "Left Arm", "Right Arm", "Left Leg", "Right Leg" };
        int[][] joined = { new[] { 0, 1, 2 }, new[] { 1, 3 }, new[] { 1, 4 }, new[] { 0, 5 }, new[] { 0, 6 } };
        List<int> flat = new List<int>();
        r.lines = new LineRenderer[lineNames.Length];
        r.lineStarts = new int[lineNames.Length];
        r.lineCounts = new int[lineNames.Length];
        for (int l = 0; l < lineNames.Length; l++)
        {
            LineRenderer lr = Child(lineNames[l] + " Line", go.transform, Vector3.zero).AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.sharedMaterial = lineMaterial;
            lr.startWidth = lr.endWidth = 0.12f;
            lr.numCapVertices = 4;
            lr.positionCount = joined[l].Length;
            r.lines[l] = lr;
            r.lineStarts[l] = flat.Count;
            r.lineCounts[l] = joined[l].Length;
            flat.AddRange(joined[l]);
        }
        r.lineBodies = flat.ToArray();

        string[] spriteNames = { "Head Sprite", "Left Hand Sprite", "Right Hand Sprite" };
        int[] spriteOn = { 2, 3, 4 };
        r.sprites = new SpriteRenderer[spriteNames.Length];
        for (int s = 0; s < spriteNames.Length; s++)
        {
            GameObject sprite = Child(spriteNames[s], go.transform, bodies[spriteOn[s]].transform.localPosition);
            sprite.transform.localScale = Vector3.one * (s == 0 ? 0.5f : 0.2f);
            r.sprites[s] = sprite.AddComponent<SpriteRenderer>();
            r.sprites[s].sharedMaterial = lineMaterial;
        }
        r.spriteBodies = spriteOn;
        r.Redraw();
    }

    // ---- weapons ------------------------------------------------------------------

    private static void MakeWeapon(Transform holder, int index, Spec s, GameObject explosion)
    {
        GameObject go = Child(index + " " + s.Name, holder, Vector3.zero);
        go.SetActive(false);

        Child("handPosition", go.transform, new Vector3(0f, -0.05f, -0.05f));
        Vector3 size = !s.Gun ? new Vector3(0.06f, 0.08f, 1f)
            : s.Heavy ? new Vector3(0.15f, 0.2f, 0.8f) : new Vector3(0.08f, 0.15f, 0.5f);
        float centre = size.z * 0.5f - 0.1f;
        GameObject mesh = GameObject.CreatePrimitive(PrimitiveType.Cube);
        mesh.name = "Mesh";
        mesh.transform.SetParent(go.transform, false);
        mesh.transform.localPosition = new Vector3(0f, 0f, centre);
        mesh.transform.localScale = size;
        mesh.GetComponent<MeshRenderer>().sharedMaterial = weaponMaterial;

        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = s.Heavy ? 1f : 0.5f;
        go.AddComponent<BodyPart>().isGun = true;

        Weapon w = go.AddComponent<Weapon>();
        w.isGun = s.Gun;
        w.cd = s.Cd;
        w.startBullets = s.Gun ? s.Ammo : 0;
        w.Rarity = s.Rarity;
        w.fullAuto = s.Auto;
        w.isEnergyBased = s.Energy > 0f;
        w.secondsOfUse = s.Energy;
        w.isCharged = s.Charge > 0f;
        w.maxChargeTime = s.Charge;
        w.shootAllBullets = s.Pellets > 1 && s.Ammo <= 2;
        w.shotsBeforeReload = s.Burst;
        w.reloadTime = s.Burst > 0 ? 0.3f : 0f;
        w.spread = s.Spread;
        w.recoil = s.Recoil;
        w.torsoRecoil = s.Recoil * 0.5f;
        w.movementMultiplier = s.Move;
        w.swingForceMultiplier = s.Swing;
        w.swingTime = s.SwingTime;
        w.positionForce = s.Heavy ? 1500f : 1000f;
        w.rotationForce = s.Heavy ? 800f : 500f;
        w.clips = new[] { !s.Gun ? swingClip : s.Round.Contains("Laser") ? laserClip : s.Heavy ? heavyClip : shotClip };
        w.drawSounds = new[] { drawClip };
        w.dropSound = new[] { dropClip };
        w.volumeFix = s.Heavy ? 0.8f : 1f;
        w.pitchFix = s.Heavy ? 0.9f : 1f;

        if (s.Gun)
        {
            float muzzle = size.z - 0.05f;
            for (int p = 0; p < s.Pellets; p++)
            {
                GameObject shoot = Child(s.Pellets > 1 ? "Shoot " + (p + 1) : "Shoot", go.transform, new Vector3(0f, 0.03f, muzzle));
                if (s.Pellets > 1)
                    shoot.transform.localRotation = Quaternion.Euler(Mathf.Lerp(-8f, 8f, (float)p / (s.Pellets - 1)), 0f, 0f);
                shoot.AddComponent<Shoot>();
            }
            w.projectile = MakeRound(s, explosion);
        }
        else
        {
            PunchForce punch = go.AddComponent<PunchForce>();
            punch.damageMultiplier = s.Punch;
            punch.forceMultiplier = s.Swing;
        }
        w.weaponDrop = MakePickup(index, s);
    }

    // A gun's round: ProjectileCollision and RayCastForward (and, for a grenade, its fuse).
    private static GameObject MakeRound(Spec s, GameObject explosion)
    {
        GameObject go = Child(s.Round, prefabs.transform, Vector3.zero);
        ProjectileCollision pc = go.AddComponent<ProjectileCollision>();
        pc.damage = s.Damage;
        pc.force = s.Force;
        pc.damageType = s.Kind;
        pc.bounces = s.Bounces;
        if (s.Blast) pc.spawnObject = explosion;
        RayCastForward ray = go.AddComponent<RayCastForward>();
        ray.speed = s.Speed;
        ray.mask = ~0;
        ray.lifeTime = s.Fuse > 0f ? s.Fuse + 1f : 3f;
        if (s.Fuse > 0f)
        {
            SpawnObjectAfterDelay fuse = go.AddComponent<SpawnObjectAfterDelay>();
            fuse.objectToSpawn = explosion;
            fuse.delay = s.Fuse;
        }
        return go;
    }

    // A weapon's pickup: WeaponPickUp, Rigidbody and a grab cube.
    private static GameObject MakePickup(int index, Spec s)
    {
        GameObject go = Child(s.Name + " Pickup", prefabs.transform, Vector3.zero);
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = 1f;
        rb.drag = 0.5f;
        rb.angularDrag = 0.5f;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        go.AddComponent<WeaponPickUp>().id = index;
        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.name = "Cube";
        cube.transform.SetParent(go.transform, false);
        cube.transform.localScale = s.Gun ? new Vector3(0.3f, 0.3f, 0.6f) : new Vector3(0.2f, 0.2f, 1f);
        cube.GetComponent<MeshRenderer>().sharedMaterial = weaponMaterial;
        return go;
    }

    // ---- the pause menu -------------------------------------------------------------

    private static GameObject Ui(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.layer = UiLayer;
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    private static TextMeshProUGUI Label(Transform parent, string text)
    {
        TextMeshProUGUI label = Ui("Label", parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static void MakePauseMenu()
    {
        pauseMenu = Ui("PauseMenu", null);
        Object.DontDestroyOnLoad(pauseMenu);
        PauseManager pause = pauseMenu.AddComponent<PauseManager>();

        GameObject select = Ui("WeaponSelect", pauseMenu.transform);
        CodeStateAnimation anim = select.AddComponent<CodeStateAnimation>();
        anim.state1 = true;
        pause.SetWeaponAnim(anim);

        GameObject rows = Ui("Rows", select.transform);
        GameObject button = Ui("Button", rows.transform);
        button.AddComponent<Image>();
        button.AddComponent<Button>();
        Label(button.transform, "WEAPONS");
        Ui("Selector", rows.transform).AddComponent<Image>();

        List<Spec> weapons = sheet ?? Sheet();
        foreach (string row in Rows)
        {
            GameObject tag = Ui(row, rows.transform);
            tag.AddComponent<WeaponCategoryTAG>();
            tag.AddComponent<Toggle>().isOn = true;
            Label(tag.transform, row.ToUpperInvariant());
            GameObject grid = Ui("Grid", tag.transform);
            foreach (Spec s in weapons)
            {
                if (s.Row != row) continue;
                GameObject item = Ui(s.Name, grid.transform);
                item.AddComponent<Toggle>().isOn = s.On;
                Label(item.transform, s.Name);
            }
        }
        // WeaponSelectionHandler last, so its Start (next frame) finds the rows built.
        select.AddComponent<WeaponSelectionHandler>();
    }
}
