// The bonus part of scenes "MainGame" and "MainGameLocal": the pickups and their manager, a spawner
// (online), the obstacle prefabs placed by ObstacleManager and the thrown pan and carrot items.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using static MainGameScene;

public static class BonusSceneParts
{
    static readonly string[] Tags = { "Pan", "Carrot", "Pillow", "SneezingPowder", "Soap", "Turret", "Portal", "Parasprite" };

    public static void AddTo(bool online)
    {
        // A row of pickups 20 units north of the centre, out of the spawn circle
        var Bonuses = new List<ObtainableBonus>();
        for (int i = 0; i < Tags.Length; i++)
        {
            GameObject Bonus = new GameObject(Tags[i]);
            Bonus.transform.position = new Vector3(-14 + 4 * i, 0, 20);
            Bonuses.Add(Pickup(Bonus, Tags[i]));
        }
        if (online)
        {
            GameObject ManagerObject = new GameObject("BonusManager");
            ManagerObject.AddComponent<NetworkObject>();
            BonusManager Manager = ManagerObject.AddComponent<BonusManager>();
            BonusSpawner Spawner = new GameObject("Spawner").AddComponent<BonusSpawner>();
            Spawner.transform.position = new Vector3(0, 0, -20);
            Set(Spawner, "BonusPrefab", Pickup(GameObject.CreatePrefab("SpawnedPan"), "Pan").gameObject);
            Set(Manager, "AllBonuses", Bonuses);
            Set(Manager, "AllSpawners", new List<BonusSpawner> { Spawner });
        }
        else
        {
            Set(new GameObject("BonusManagerLocal").AddComponent<BonusManagerLocal>(), "AllBonuses", Bonuses);
        }

        // Obstacles by bonus number; the pan and carrot (0, 1) are thrown, not placed
        var Obstacles = new List<GameObject> { null, null, Obstacle("Pillows", 1.5f), Obstacle("SneezingPowder", 2),
            Obstacle("SoapRoad", 0), Turret(), Obstacle("Portal", 1.5f), Obstacle("Parasprite", 0.5f) };
        Obstacles[3].AddComponent<SneezingPowder>();
        Obstacles[4].AddComponent<SoapRoadBehaviour>();
        Obstacles[6].AddComponent<Portal>();
        Obstacles[7].AddComponent<Parasprite>();
        Set(new GameObject("ObstacleManager").AddComponent<ObstacleManager>(), "Obstacles", Obstacles);
    }

    // The thrown pan or carrot; the pan also carries ObtainableBonus, as a player may walk over it
    public static GameObject ThrownItem(string tag)
    {
        GameObject Item = GameObject.CreatePrefab("Thrown" + tag);
        Item.tag = tag;
        Item.AddComponent<SphereCollider>().isTrigger = true;
        Item.AddComponent<ItemBehaviour>();
        if (tag == "Pan") { Item.AddComponent<ObtainableBonus>(); }
        return Item;
    }

    static ObtainableBonus Pickup(GameObject Bonus, string tag)
    {
        Bonus.tag = tag;
        SphereCollider Collider = Bonus.AddComponent<SphereCollider>();
        Collider.isTrigger = true;
        Collider.radius = 1;
        Bonus.AddComponent<MeshRenderer>();
        return Bonus.AddComponent<ObtainableBonus>();
    }

    // Radius 0: no collider, as the soap road lets cupcakes through
    static GameObject Obstacle(string name, float radius)
    {
        GameObject Prefab = GameObject.CreatePrefab(name);
        Prefab.tag = "Obstacle";
        if (radius == 0) { return Prefab; }
        SphereCollider Collider = Prefab.AddComponent<SphereCollider>();
        Collider.isTrigger = true;
        Collider.radius = radius;
        return Prefab;
    }

    // Cannon and base models, four particle systems for the break, three sounds and its cupcake
    static GameObject Turret()
    {
        GameObject Prefab = Obstacle("Turret", 1.5f);
        var Parts = new List<GameObject>();
        foreach (string name in new[] { "Cannon", "Base", "Smoke", "Cream", "Crumbs", "Sparks" })
        {
            Parts.Add(Child(name, Prefab.transform));
        }
        Parts[0].AddComponent<MeshRenderer>();
        Parts[1].AddComponent<MeshRenderer>();
        for (int i = 2; i < 6; i++) { Parts[i].AddComponent<ParticleSystem>(); }

        Turret Turret = Prefab.AddComponent<Turret>();
        foreach (string Sound in new[] { "Throw", "Hit", "Destruct" }) { Set(Turret, Sound, Prefab.AddComponent<AudioSource>()); }
        Set(Turret, "Cupcake", CupcakePrefab());
        Set(Turret, "Cannon", Parts[0].transform);
        return Prefab;
    }
}
