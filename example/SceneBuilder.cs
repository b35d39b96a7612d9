// The start's scene: Unity's part of the game and no more. It creates the scene's objects, wires the
// inspector fields the scripts read and registers the prefabs they load by path.
using System;
using System.Collections.Generic;
using OperatorComponents;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using UnityEngine.UI;
using XCharts;

/// <summary>
/// Exposes the components a run may want to change or read, so the configure callback can set
/// inspector values and Program can read the GameManager's episode count and map HP afterwards.
/// </summary>
public class SceneBuilder
{
    public GameManager GameManager;
    public AgentComponent AgentComponent;
    public ArknightSensorComponent ArknightSensorComponent;
    public AgentTestComponent AgentTestComponent;
    public PlainAgentComponent PlainAgentComponent;
    public PlainAgentSensorComponent PlainAgentSensorComponent;
    public GeneratorAgentComponent GeneratorAgentComponent;
    public GeneratorSetting GeneratorSetting;
    public WaveGeneratorAgentComponent WaveGeneratorAgentComponent;
    public OperatorHpHeatmapComponent OperatorHpHeatmapComponent;
    public PerspectiveSwitch PerspectiveSwitch;

    /// <summary>
    /// Sizes the action branches below: a row and a column branch each get 15 options, and a plain
    /// cell index gets 15 * 15 = 225.
    /// </summary>
    public const int MAX_MAP_SIZE = 15;
    /// <summary>
    /// With 12 operators, the branch built as 2 + MAX_OPERATORS_IN_TEAM * 4 has 2 + 48 = 50
    /// options.
    /// </summary>
    public const int MAX_OPERATORS_IN_TEAM = 12;

    /// <summary>
    /// Each key is an operator code that registerPrefabs looks up in the operator table. A code
    /// added here must therefore exist in that table, and its value is the component type put on
    /// that operator's prefab.
    /// </summary>
    static readonly Dictionary<string, Type> s_OperatorComponents = new Dictionary<string, Type>
    {
        {"Vanilla", typeof(VanillaComponent)}, {"Plume", typeof(PlumeComponent)},
        {"Beagle", typeof(BeagleComponent)}, {"Cardigan", typeof(CardiganComponent)},
        {"Melantha", typeof(MelanthaComponent)}, {"Kroos", typeof(KroosComponent)},
        {"Adnachiel", typeof(AdnachielComponent)}, {"Orchid", typeof(OrchidComponent)},
        {"Steward", typeof(StewardComponent)}, {"Lava", typeof(LavaComponent)},
        {"Ansel", typeof(AnselComponent)}, {"Hibiscus", typeof(HibiscusComponent)},
        {"Rangers", typeof(RangersComponents)},
    };

    /// <summary>
    /// Builds the scene as Unity loads it: every inspector field is set before any Awake runs.
    /// configure runs last, before Awake, for the inspector values a run changes.
    /// </summary>
    public static SceneBuilder Build(Action<SceneBuilder> configure = null)
    {
        // The prefabs are registered before the scene is built, so any Resources.Load made while
        // the scene's scripts initialise finds its path.
        var scene = new SceneBuilder();
        registerPrefabs();
        // The wiring runs inside EngineLoop.BuildScene. The returned builder still holds every
        // component it wired, which is how callers reach GameManager after the run.
        EngineLoop.BuildScene(() => scene.build(configure));
        return scene;
    }

    void build(Action<SceneBuilder> configure)
    {
        // A camera object tagged MainCamera, placed 10 up and 10 back and pitched 65 degrees down.
        // The same camera is handed to PerspectiveSwitch and GameManager.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 10, -10);
        camera.transform.rotation = Quaternion.Euler(65, 0, 0);

        // All six managers share the Managers object, while GameManager gets its own object. That
        // object is created here, but its component is added only after every part it references
        // exists.
        var managers = new GameObject("Managers");
        var gameManagerObject = new GameObject("GameManager");
        var attackManager = managers.AddComponent<AttackManager>();
        var operatorManager = managers.AddComponent<OperatorManager>();
        var gameUIManager = managers.AddComponent<GameUIManager>();
        var mapManager = managers.AddComponent<MapManager>();
        var waveManager = managers.AddComponent<WaveManager>();
        var enemyManager = managers.AddComponent<EnemyManager>();

        // Canvas with the texts, the cost bar and the cost component.
        var canvasObject = new GameObject("Canvas");
        // The RectTransform is added before the Canvas, so the canvas object is a UI object from
        // the start.
        canvasObject.AddComponent<RectTransform>();
        var canvas = canvasObject.AddComponent<Canvas>();
        var canvasGroup = canvasObject.AddComponent<CanvasGroup>();
        gameUIManager.Canvas = canvas;
        gameUIManager.TimeSpendText = text(canvasObject, "TimeSpend", "");
        gameUIManager.MapHPText = text(canvasObject, "MapHP", "");
        gameUIManager.EnemiesCounter = text(canvasObject, "EnemiesCounter", "");
        // The state text starts as "Solving". The cost text and the other texts start empty for
        // the scripts to fill.
        gameUIManager.StateText = text(canvasObject, "State", "Solving");
        var costObject = child(canvasObject, "Cost");
        var cost = costObject.AddComponent<CostComponent>();
        cost.CostText = text(costObject, "CostText", "");
        cost.CostBar = child(costObject, "CostBar").AddComponent<Slider>();
        cost.gameUIManager = gameUIManager;
        gameUIManager.CostComponent = cost;

        var mapObject = new GameObject("Map");
        mapManager.MapGameObeject = mapObject;
        // The prefab string for each block type is its enum name. registerPrefabs registers
        // "Prefabs/Map/" plus the same name and skips Last the same way, so every mapped name has
        // a factory.
        foreach (BlockType type in Enum.GetValues(typeof(BlockType)))
            if (type != BlockType.Last) mapManager.BlockTypeToPrefabStringMap[type] = type.ToString();
        mapManager.WithoutBlockComponentBlockTypeSet = new HashSet<BlockType>
            { BlockType.Invalid, BlockType.Start, BlockType.End, BlockType.DroneStart };

        // The agents: present but disabled, as GameManager.runningModeInit expects.
        var agentObject = new GameObject("Agent");
        AgentComponent = agentObject.AddComponent<AgentComponent>();
        AgentComponent.enabled = false;
        AgentComponent.GameUIManager = gameUIManager;
        AgentComponent.OperatorManager = operatorManager;
        AgentComponent.MapManager = mapManager;
        // At inference the solver decides at most once per 1 unit of
        // TimeBetweenDecisionsAtInference.
        AgentComponent.TimeBetweenDecisionsAtInference = 1f;
        ArknightSensorComponent = agentObject.AddComponent<ArknightSensorComponent>();
        ArknightSensorComponent.enabled = false;
        ArknightSensorComponent.ObservationType = ArknightObservationType.Vector;
        // The solver's three discrete branches have 15, 15 and 50 options.
        behavior(agentObject, "Solver", ActionSpec.MakeDiscrete(MAX_MAP_SIZE, MAX_MAP_SIZE, 2 + MAX_OPERATORS_IN_TEAM * 4));
        // The test component shares the solver's object but, unlike the agent and sensor, is left
        // enabled.
        AgentTestComponent = agentObject.AddComponent<AgentTestComponent>();
        AgentTestComponent.OperatorManager = operatorManager;
        AgentTestComponent.MapManager = mapManager;

        var plainAgentObject = new GameObject("PlainAgent");
        PlainAgentComponent = plainAgentObject.AddComponent<PlainAgentComponent>();
        PlainAgentComponent.enabled = false;
        PlainAgentComponent.GameUIManager = gameUIManager;
        PlainAgentComponent.OperatorManager = operatorManager;
        PlainAgentComponent.MapManager = mapManager;
        PlainAgentComponent.TimeBetweenDecisionsAtInference = 1f;
        PlainAgentSensorComponent = plainAgentObject.AddComponent<PlainAgentSensorComponent>();
        PlainAgentSensorComponent.enabled = false;
        PlainAgentSensorComponent.ObservationType = ArknightObservationType.Vector;
        // The plain solver instead uses four branches of 50, 225, 225 and 12 options. Its two cell
        // branches cover all 15 * 15 positions as one index each.
        behavior(plainAgentObject, "PlainSolver", ActionSpec.MakeDiscrete(2 + MAX_OPERATORS_IN_TEAM * 4, MAX_MAP_SIZE * MAX_MAP_SIZE, MAX_MAP_SIZE * MAX_MAP_SIZE, MAX_OPERATORS_IN_TEAM));

        var generatorObject = new GameObject("Generator");
        GeneratorAgentComponent = generatorObject.AddComponent<GeneratorAgentComponent>();
        GeneratorAgentComponent.enabled = false;
        var generatorSensorComponent = generatorObject.AddComponent<GeneratorSensorComponent>();
        generatorSensorComponent.enabled = false;
        GeneratorSetting = generatorObject.AddComponent<GeneratorSetting>();
        // The setting and the generator's agent and sensor start disabled like the solver agents.
        // The setting's values are still read when the Generator behavior is built at the end.
        GeneratorSetting.enabled = false;
        // One passable region, so that every start reaches every end; level test is in range.
        GeneratorSetting.Representation = Representation.Wide;
        GeneratorSetting.PassableRegionsRange = (1, 1);
        GeneratorSetting.StartRange = (2, 4);
        GeneratorSetting.EndRange = (2, 4);
        // Low and High each need between 4 and 40 cells. That is out of at most 225 on a 15 by 15
        // map.
        GeneratorSetting.BlockTypeToCountsRangeMap[BlockType.Low] = (4, 40);
        GeneratorSetting.BlockTypeToCountsRangeMap[BlockType.High] = (4, 40);

        var waveGeneratorObject = new GameObject("WaveGenerator");
        WaveGeneratorAgentComponent = waveGeneratorObject.AddComponent<WaveGeneratorAgentComponent>();
        WaveGeneratorAgentComponent.WaveManager = waveManager;
        WaveGeneratorAgentComponent.MapManager = mapManager;
        WaveGeneratorAgentComponent.TimeBetweenDecisionsAtInference = 1f;
        // Its start and end branches index the map's start and end lists unmasked, so they take the
        // fewest starts and ends that a generated map has.
        behavior(waveGeneratorObject, "WaveGenerator", new ActionSpec(2, new[] { 26, 101, 11, GeneratorSetting.StartRange.Item1, GeneratorSetting.EndRange.Item1 }));

        PerspectiveSwitch = new GameObject("PerspectiveSwitch").AddComponent<PerspectiveSwitch>();
        PerspectiveSwitch.mainCamera = camera;

        // From here on, GameManager gets its references to every manager and agent. Each of them
        // then gets a reference back, so both sides are set before Awake.
        var gameManager = gameManagerObject.AddComponent<GameManager>();
        GameManager = gameManager;
        gameManager.AttackManager = attackManager;
        gameManager.OperatorManager = operatorManager;
        gameManager.GameUIManager = gameUIManager;
        gameManager.MapManager = mapManager;
        gameManager.WaveManager = waveManager;
        gameManager.EnemyManager = enemyManager;
        gameManager.AgentComponent = AgentComponent;
        gameManager.PlainAgentComponent = PlainAgentComponent;
        gameManager.GeneratorAgentComponent = GeneratorAgentComponent;
        // The generator agent reaches the wave generator directly. In TrainMapAndWave it starts it
        // once a map is generated.
        GeneratorAgentComponent.GameManager = gameManager;
        GeneratorAgentComponent.WaveGeneratorAgentComponent = WaveGeneratorAgentComponent;
        generatorSensorComponent.GameManager = gameManager;
        gameManager.CanvasGroup = canvasGroup;
        gameManager.MainCamera = camera;
        gameManager.UseExternalHyperParamaters = true;
        // The defaults run the solver alone at inference, with the VisualAction solver, on level
        // "test". configure can still change any of these.
        gameManager.RunningMode = RunningMode.SolverOnly_Inference;
        gameManager.SolverType = SolverType.VisualAction;
        gameManager.Level = "test";
        attackManager.GameManager = gameManager;
        operatorManager.GameManager = gameManager;
        gameUIManager.GameManager = gameManager;
        mapManager.GameManager = gameManager;
        waveManager.GameManager = gameManager;
        enemyManager.GameManager = gameManager;
        AgentComponent.GameManager = gameManager;
        ArknightSensorComponent.GameManager = gameManager;
        AgentTestComponent.GameManager = gameManager;
        PlainAgentComponent.GameManager = gameManager;
        PlainAgentSensorComponent.GameManager = gameManager;

        // The charts start after GameManager.Start, which builds the observation grids they read.
        var chartManager = new GameObject("Charts").AddComponent<ChartManager>();
        chartManager.MapManager = mapManager;
        chartManager.OperatorManager = operatorManager;
        // One HeatmapChart per chart name, each on its own child named after the chart, keyed by
        // that name in ChartNameToHeatmapChartMap.
        foreach (var chartName in new[] { ChartName.OperatorHp, ChartName.EnemyHp, ChartName.ManualActivateSkillStates, ChartName.BlockType })
            chartManager.ChartNameToHeatmapChartMap[chartName] = child(chartManager.gameObject, chartName.ToString()).AddComponent<HeatmapChart>();
        gameManager.ChartManager = chartManager;
        operatorManager.ChartManager = chartManager;

        var heatmapObject = new GameObject("OperatorHpHeatmap");
        // The HeatmapChart is added to the same object before OperatorHpHeatmapComponent.
        heatmapObject.AddComponent<HeatmapChart>();
        OperatorHpHeatmapComponent = heatmapObject.AddComponent<OperatorHpHeatmapComponent>();
        OperatorHpHeatmapComponent.MapManager = mapManager;
        // MaxValue 1 sets the heatmap's upper bound to 1.
        OperatorHpHeatmapComponent.MaxValue = 1;

        // configure runs after every field above is set, so whatever it assigns wins. Program uses
        // it to set ObservationType on both solver sensor components.
        configure?.Invoke(this);
        // The generator's branches follow the representation, which configure may change.
        behavior(generatorObject, "Generator", GeneratorSetting.Representation switch
        {
            Representation.Wide => ActionSpec.MakeDiscrete(MAX_MAP_SIZE, MAX_MAP_SIZE, GeneratorAgentComponent.NUM_DST_BLOCK_TYPES),
            Representation.Narrow => ActionSpec.MakeDiscrete(GeneratorAgentComponent.NUM_DST_BLOCK_TYPES),
            _ => ActionSpec.MakeDiscrete(GeneratorAgentComponent.NUM_TURTLE_MOVES + GeneratorAgentComponent.NUM_DST_BLOCK_TYPES),
        });
    }

    /// <summary>
    /// Each agent object gets its own BehaviorParameters. The name given here is the behavior name
    /// ML-Agents groups the agent under, and the spec fixes its action branches.
    /// </summary>
    static void behavior(GameObject agent, string name, ActionSpec actionSpec)
    {
        var parameters = agent.AddComponent<BehaviorParameters>();
        parameters.BehaviorName = name;
        parameters.BrainParameters.ActionSpec = actionSpec;
    }

    /// <summary>
    /// Creates an object parented under parent.
    /// </summary>
    static GameObject child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// Adds a Text on a new child with its starting string. The scripts keep the returned reference
    /// and update it.
    /// </summary>
    static Text text(GameObject parent, string name, string value)
    {
        var t = child(parent, name).AddComponent<Text>();
        t.text = value;
        return t;
    }

    /// <summary>
    /// The child gets a RectTransform before its Image, like the other UI parts.
    /// </summary>
    static Image image(GameObject parent, string name)
    {
        var go = child(parent, name);
        go.AddComponent<RectTransform>();
        return go.AddComponent<Image>();
    }

    /// <summary>
    /// Creates a root UI object with a RectTransform and no parent, used as the top of each UI
    /// prefab factory.
    /// </summary>
    static GameObject uiObject(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        return go;
    }

    /// <summary>
    /// The prefabs the scripts load with Resources.Load, each with the parts they look up.
    /// </summary>
    static void registerPrefabs()
    {
        // Registers one factory per block type except Last. Each factory builds a new object every
        // time it is called.
        foreach (BlockType type in Enum.GetValues(typeof(BlockType)))
        {
            if (type == BlockType.Last) continue;
            // The foreach variable is a fresh variable on every iteration, so each factory keeps
            // its own type.
            Resources.Register("Prefabs/Map/" + type, () =>
            {
                var go = new GameObject(type.ToString());
                // Every block prefab has a child named Plane with a MeshRenderer using the
                // Standard shader. That renderer is handed to the block's component.
                var plane = child(go, "Plane").AddComponent<MeshRenderer>();
                plane.material = new Material(Shader.Find("Standard"));
                // ShockDevice blocks get ShockDeviceComponent with Effect and Device children.
                // Every other type gets a plain BlockComponent.
                if (type == BlockType.ShockDevice)
                {
                    var device = go.AddComponent<ShockDeviceComponent>();
                    device.Effect = child(go, "Effect");
                    device.Device = child(go, "Device");
                    device.PlaneMeshRenderer = plane;
                }
                else
                {
                    go.AddComponent<BlockComponent>().PlaneMeshRenderer = plane;
                }
                return go;
            });
        }

        // Costs are part of the card prefabs in Unity; here they come from the operator table.
        var operatorInfoDict = new OperatorInfoLoader().LoadOperatorInfo();
        foreach (var pair in s_OperatorComponents)
        {
            string code = pair.Key;
            Type componentType = pair.Value;
            // The operator prefab path uses the table's PrefabName, while the card and UI paths
            // below use the code itself.
            Resources.Register("Prefabs/Operator/" + operatorInfoDict[code].StaticOperatorInfo.PrefabName, () =>
            {
                var go = new GameObject(code);
                go.AddComponent<LineRenderer>();
                go.AddComponent<SpriteRenderer>();
                child(go, "SkillIcon").AddComponent<SpriteRenderer>();
                // The type comes from s_OperatorComponents, so each operator prefab carries its
                // own component next to the renderers.
                go.AddComponent(componentType);
                return go;
            });
            // The cost is read once here and captured as an int, so each card factory writes that
            // number into its Cost text.
            int cost = operatorInfoDict[code].StaticOperatorInfo.Cost;
            Resources.Register("Prefabs/UI/" + code + "_StandBy", () =>
            {
                var go = uiObject(code + "_StandBy");
                go.AddComponent<CanvasGroup>();
                var card = go.AddComponent<OperatorCardComponent>();
                card.Cost = text(go, "Cost", cost.ToString());
                card.Time = text(go, "Time", "");
                card.BlackMask = image(go, "BlackMask");
                card.RedMask = image(go, "RedMask");
                return go;
            });
            Resources.Register("Prefabs/UI/" + code + "_UI", () =>
            {
                var go = uiObject(code + "_UI");
                go.AddComponent<Image>();
                return go;
            });
        }

        foreach (var enemyInfo in new EnemyInfoLoader().Load().Values)
        {
            var info = enemyInfo;
            Resources.Register("Prefabs/Enemy/" + info.PrefabName, () =>
            {
                var go = new GameObject(info.PrefabName);
                go.AddComponent<LineRenderer>();
                go.AddComponent<SpriteRenderer>();
                // The Enemy_D prefix is checked first, so such an enemy becomes DroneEnemy
                // whatever its attack type. Otherwise LongDistance gives RangedFloorEnemy and
                // every other type gives MeleeFloorEnemy.
                if (info.PrefabName.StartsWith("Enemy_D")) go.AddComponent<DroneEnemy>();
                else if (info.AttackType == EnemyAttackType.LongDistance) go.AddComponent<RangedFloorEnemy>();
                else go.AddComponent<MeleeFloorEnemy>();
                return go;
            });
        }

        Resources.Register("Prefabs/UI/SelectToward_UI", () =>
        {
            var go = uiObject("SelectToward_UI");
            var selector = go.AddComponent<SelectTowardComponent>();
            selector.ArrowComponents = new List<ArrowComponent>();
            // The four arrows are added in the order Up, Down, Left, Right. Each one carries its
            // Toward so the selector can tell them apart.
            foreach (Toward toward in new[] { Toward.Up, Toward.Down, Toward.Left, Toward.Right })
            {
                var arrow = image(go, "Arrow" + toward).gameObject.AddComponent<ArrowComponent>();
                arrow.Toward = toward;
                selector.ArrowComponents.Add(arrow);
            }
            selector.CancelDropOperatorButtonComponent = image(go, "Cancel").gameObject.AddComponent<CancelDropOperatorButtonComponent>();
            return go;
        });
        // The three bars share one layout: a Slider with a Fill image under a Fill Area child.
        // Each factory captures its own barName.
        foreach (var barName in new[] { "OperatorHpBar", "SkillBar", "EnemyHpBar" })
        {
            Resources.Register("Prefabs/UI/" + barName, () =>
            {
                var go = uiObject(barName);
                go.AddComponent<Slider>();
                image(child(go, "Fill Area"), "Fill");
                return go;
            });
        }
        Resources.Register("Prefabs/UI/OperatorOption_UI", () =>
        {
            var go = uiObject("OperatorOption_UI");
            var option = go.AddComponent<OperatorOptionComponent>();
            // Both option prefabs expose two images by name: Escape and Cancel for operators,
            // Active and Cancel for blocks.
            option.EscapeImage = image(go, "Escape");
            option.CancelImage = image(go, "Cancel");
            return go;
        });
        Resources.Register("Prefabs/UI/BlockOption_UI", () =>
        {
            var go = uiObject("BlockOption_UI");
            var option = go.AddComponent<BlockOptionComponent>();
            option.ActiveImage = image(go, "Active");
            option.CancelImage = image(go, "Cancel");
            return go;
        });
    }
}
