// The car prefabs the vehicle table names, registered under their prefab names.
using System.Collections.Generic;
using System.Linq;
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>Car identities by the vehicle table's prefab name (what each prefab's carIdentifier holds).</summary>
    static readonly Dictionary<string, CarName> carIdentifiers = new Dictionary<string, CarName>
    {
        { "Character_McQueen", CarName.Lightning }, { "Character_JacksonStorm", CarName.Storm },
        { "Character_Cruz", CarName.Cruz }, { "Character_DJ", CarName.DJ }, { "Character_Mater", CarName.Mater },
        { "Character_RiverScott", CarName.RivertScott }, { "Character_Ramone", CarName.Ramone },
        { "Character_Louise", CarName.Louise }, { "Character_Broadside", CarName.Broadside }, { "Character_APB", CarName.APB },
    };

    static void RegisterCars()
    {
        TextAsset table = Resources.Load<TextAsset>("LevelsCSV/Vehicles");
        string[] rows = table.text.Replace("\r", "").Split('\n').Where(l => l.Trim().Length > 0).Skip(1).ToArray();
        for (int i = 0; i < rows.Length; i++)
        {
            string[] cells = rows[i].Split(',');
            string prefabName = cells[0].Trim();
            Engine.RegisterPrefab(prefabName, CarPrefab(prefabName, i, int.Parse(cells[1])));
        }
    }

    /// <summary>
    /// A car as its prefab holds it: the Car with its editor values, a body, four wheels that find the ground,
    /// the points the ground rays start from, blank effects, and a box collider on a kinematic body tagged Vehicle.
    /// </summary>
    static GameObject CarPrefab(string prefabName, int carIndex, int baseSpeed)
    {
        GameObject root = Engine.NewPrefab(prefabName);
        root.tag = "Vehicle";
        Car car = root.AddComponent<Car>();
        car.carIdentifier = carIdentifiers[prefabName];
        car.carIndex = carIndex;
        car.name = prefabName.Replace("Character_", "");
        car.maxSpeed = baseSpeed;
        car.accelCurve = AnimationCurve.Linear(0f, 40f, 1f, 10f);
        car.contrailAlpha = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        car.groundLayer = 1 << Global.groundLayer;

        BoxCollider box = root.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.75f, 0f);
        box.size = new Vector3(2f, 1.5f, 4.5f);
        Rigidbody body = root.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;

        // The model: the animator, the body's renderer with its material, the bones the shadow and garage use.
        GameObject model = Node("Model", root.transform);
        car.carAnimator = model.AddComponent<Animator>();
        SkinnedMeshRenderer bodyRenderer = Add<SkinnedMeshRenderer>("Body", model.transform);
        bodyRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
        car.carRenderer = bodyRenderer;
        car.rootBone = Node("RootBone", model.transform).transform;
        car.garageLookatObject = Node("GarageLookat", model.transform).transform;
        car.garageLookatObject.localPosition = new Vector3(0f, 1f, 0f);
        car.headlightContainer = Node("Headlights", model.transform);
        car.fancyShadowTrans = Node("Shadow", root.transform).transform;

        // Ground rays: the first from the car's centre, one from each wheel, whose positions the car then sets.
        List<Transform> extents = new List<Transform>();
        GameObject centre = Node("Centre", root.transform);
        centre.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        extents.Add(Node("Extent", centre.transform).transform);
        Vector3[] wheelSpots = { new Vector3(-0.9f, 0.4f, 1.4f), new Vector3(0.9f, 0.4f, 1.4f), new Vector3(-0.9f, 0.4f, -1.4f), new Vector3(0.9f, 0.4f, -1.4f) };
        string[] wheelNames = { "Wheel_FL", "Wheel_FR", "Wheel_RL", "Wheel_RR" };
        for (int w = 0; w < wheelSpots.Length; w++)
        {
            WheelRotator wheel = Add<WheelRotator>(wheelNames[w], root.transform);
            wheel.transform.localPosition = wheelSpots[w];
            wheel.car = car;
            wheel.rotationVector = Vector3.right;
            wheel.speedMultiplier = 20f;
            wheel.clampHeight = 0.6f;
            extents.Add(Node("Extent", wheel.transform).transform);
        }
        car.extentTransforms = extents.ToArray();

        // Effects: blank, under one object of their own (the garage switches the dust's parent off).
        Transform fx = Node("FX", root.transform).transform;
        car.dustPFX = Add<ParticleSystem>("Dust", fx);
        car.landingPFX = Add<ParticleSystem>("Landing", fx);
        car.laneChangeLeftPFX = Add<ParticleSystem>("LaneChangeLeft", fx);
        car.laneChangeRightPFX = Add<ParticleSystem>("LaneChangeRight", fx);
        car.maxBoostPFX = Add<ParticleSystem>("MaxBoost", fx);
        car.oilEmitterPFX = Add<ParticleSystem>("Oil", fx);
        car.contrailPFX = Add<ParticleSystem>("Contrail", fx);
        Add<ParticleSystem>("ContrailTip", car.contrailPFX.transform);
        car.boostTrails = new[] { Add<ParticleSystem>("BoostTrail_L", fx), Add<ParticleSystem>("BoostTrail_R", fx) };
        car.boostFXObject = Node("Boost", fx.gameObject.transform);
        car.burnoutDustPFX = Node("BurnoutDust", fx);
        Add<ParticleSystem>("DustEmitter", car.burnoutDustPFX.transform);
        car.burnoutPFX = Node("Burnout", fx);
        car.driftLeftFX = Node("DriftLeft", fx);
        car.driftRightFX = Node("DriftRight", fx);
        car.collisionPFXLeft = Node("CollisionLeft", fx);
        car.collisionPFXRight = Node("CollisionRight", fx);
        car.nearMissPFX = Node("NearMiss", fx);
        car.pickupPFX = Node("Pickup", fx);
        car.smashFX = Node("Smash", fx);
        car.smashFX.SetActive(false);
        car.wheelTrails = new[] { Add<SmoothTrail>("Trail_L", fx), Add<SmoothTrail>("Trail_R", fx) };
        return root;
    }
}
