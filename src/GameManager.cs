/*
 * Sets up a level and closes each episode. Awake loads the chosen level's map, wave, enemy and
 * operator data into the managers, can override settings from ML-Agents environment parameters,
 * logs the configuration and enables the agent components for RunningMode. Start builds the map,
 * operator cards and first wave from that data, so LoadData must run first. ResetGame passes a
 * reset to each manager in a fixed order. GameOver logs the remaining map HP, can append it to a
 * report, advances EpisodeCount and ends the episode of the agent chosen by SolverType.
 */
using UnityEngine;
using Unity.MLAgents;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using Utils;
using Random = UnityEngine.Random;
using System;

/// <summary>
/// runningModeInit groups these into a generator family and a solver family and enables different
/// components for each.
/// </summary>
public enum RunningMode {
    GeneratorOnly_TrainMap,
    GeneratorOnly_ShowMap,
    GeneratorOnly_TrainMapAndWave,
    SolverOnly_Train,
    SolverOnly_Inference
}

public enum SolverType {
    PlainAction,
    VisualAction
}

public class GameManager : MonoBehaviour
{
    #region Fields

    public AttackManager AttackManager;
    public OperatorManager OperatorManager;
    public GameUIManager GameUIManager;
    public MapManager MapManager;
    public WaveManager WaveManager;
    public EnemyManager EnemyManager;
    public ChartManager ChartManager;
    public AgentComponent AgentComponent;
    public PlainAgentComponent PlainAgentComponent;
    public GeneratorAgentComponent GeneratorAgentComponent;
    public CanvasGroup CanvasGroup;

    public Camera MainCamera;
    /// <summary>
    /// When true, Awake calls readSetting, which can override RunningMode, SolverType, WriteReport
    /// and masking from trainer parameters.
    /// </summary>
    public bool UseExternalHyperParamaters;
    public RunningMode RunningMode;
    /// <summary>
    /// Set by runningModeInit; when true, Start calls ResetGame(true) once.
    /// </summary>
    private bool m_GeneratorOnly;
    private bool m_SolverOnly;

    #endregion
    #region Serializable setting

    [ValueDropdown("TreeViewOfStrings",IsUniqueList = true)]
    public string Level = "test";
    private IEnumerable TreeViewOfStrings = new ValueDropdownList<string>()
    {
        {"test","test"},
        { "第0章/0-1", "0-1" },
        { "第0章/0-2", "0-2" },
        { "第0章/0-3", "0-3" },
        { "第0章/0-4", "0-4" },
        { "第0章/0-5", "0-5" },
        { "第0章/0-6", "0-6" },
        { "第0章/0-7", "0-7" },
        { "第0章/0-8", "0-8" },
        { "第0章/0-9", "0-9" },
        { "第0章/0-10", "0-10" },
        { "第0章/0-11", "0-11" },
        { "第1章/1-1", "1-1" },
        { "第1章/1-2", "1-2" },
        { "第1章/1-3", "1-3" },
        { "第1章/1-4", "1-4" },
        { "第1章/1-5", "1-5" },
        { "第1章/1-7", "1-7" },
    };

    /// <summary>
    /// Incremented at the end of GameOver, after logging and reporting, so the first episode is
    /// recorded as 0.
    /// </summary>
    public int EpisodeCount { get; set; }
    

    [PropertyTooltip("游戏胜利或失败时保持静止的时间（s）")]
    public float ShowingTime = 5;
    
    [PropertyTooltip("是否输出报告")]
    public bool WriteReport;

    #endregion
    #region Solver

    public SolverType SolverType = SolverType.VisualAction;
    
    /// <summary>
    /// Report file names; readSetting picks one by the integer "id" parameter when write_report is
    /// 1.
    /// </summary>
    private List<string> m_IDs = new List<string>{"Beta2.3-4-3-5-5-1-2","Beta2.3-4-3-5-4-1-2"};

    private string m_FileName;
    private string[] m_Header =  new string[]{"Episode","HP"};
   

    #endregion
    #region Init

    private void Awake()
    {
        // Loading in Awake fills every manager before GameManager.Start builds the scene from that
        // data.
        LoadData(Level);
        PlainAgentUtil.GetInstance().Clear();
        // readSetting runs before printVersionInfo and runningModeInit, so the logged values and
        // the enabled agents include any external overrides.
        if (UseExternalHyperParamaters) readSetting();
        printVersionInfo();
        runningModeInit();
    }

    private void printVersionInfo()
    {
        Debug.Log("--------------【版本信息】--------------");
        Debug.Log("Beta2.3");
        Debug.LogFormat("RunningMode: {0}",RunningMode);
        Debug.LogFormat("SolverType: {0}",SolverType);
        Debug.LogFormat("WriteReport: {0}",WriteReport);
        if (WriteReport) Debug.LogFormat("ReportFileName: {0}",m_FileName);
        Debug.LogFormat("EnableMask: {0}",AgentComponent.EnableMask);
        Debug.Log("--------------【版本信息】--------------");
    }

    private void readSetting()
    {
        // Each parameter is a float that defaults to 0 and is truncated to int, so only values
        // that truncate to 1 count: 1.0 and 1.5 both become 1, 0.9 becomes 0 and is ignored.
        var generatorTrainMap = (int)Academy.Instance.EnvironmentParameters.GetWithDefault("generator_train_map", 0.0f);
        var generatorShowMap = (int)Academy.Instance.EnvironmentParameters.GetWithDefault("generator_show_map", 0.0f);
        var generatorTrainMapWave = (int)Academy.Instance.EnvironmentParameters.GetWithDefault("generator_train_map_wave", 0.0f);
        var solverTrain = (int)Academy.Instance.EnvironmentParameters.GetWithDefault("solver_train", 0.0f);
        var solverInference = (int)Academy.Instance.EnvironmentParameters.GetWithDefault("solver_inference", 0.0f);
        var plainAction = (int)Academy.Instance.EnvironmentParameters.GetWithDefault("plain_action",0.0f);
        var visualAction = (int)Academy.Instance.EnvironmentParameters.GetWithDefault("visual_action",0.0f);
        var enableMask = (int)Academy.Instance.EnvironmentParameters.GetWithDefault("enable_mask",0.0f);
        var writeReport = (int)Academy.Instance.EnvironmentParameters.GetWithDefault("write_report",0f);

        // Priority order: if several mode flags are 1 the first match wins; if none is 1, the
        // RunningMode set in the inspector stays.
        if (generatorTrainMap == 1) RunningMode = RunningMode.GeneratorOnly_TrainMap;
        else if (generatorShowMap == 1) RunningMode = RunningMode.GeneratorOnly_ShowMap;
        else if (generatorTrainMapWave == 1) RunningMode = RunningMode.GeneratorOnly_TrainMapAndWave;
        else if (solverTrain == 1) RunningMode = RunningMode.SolverOnly_Train;
        else if (solverInference == 1) RunningMode = RunningMode.SolverOnly_Inference;
        
        if (plainAction == 1) SolverType = SolverType.PlainAction;
        else if (visualAction == 1) SolverType = SolverType.VisualAction;
        
        if (writeReport == 1)
        {
            WriteReport = true;
            var id = (int) Academy.Instance.EnvironmentParameters.GetWithDefault("id", -1);
            m_FileName = m_IDs[id];
        }

        // Masking is only ever switched on here, and the same value goes to both solver agents.
        if (enableMask == 1)
            AgentComponent.EnableMask = PlainAgentComponent.EnableMask = true;
    }

    private void runningModeInit()
    {
        // Generator modes enable the generator agent and its sensor and setting components, hide
        // the canvas and stop it taking clicks, and point an orthographic camera straight down
        // from 7 units up; solver modes enable only the agent and sensor pair chosen by
        // SolverType.
        switch (RunningMode)
        {
            case RunningMode.GeneratorOnly_TrainMap:
            case RunningMode.GeneratorOnly_ShowMap:
            case RunningMode.GeneratorOnly_TrainMapAndWave:
                m_GeneratorOnly = true;
                GeneratorAgentComponent.enabled = true;
                GeneratorAgentComponent.GetComponent<GeneratorSensorComponent>().enabled = true;
                GeneratorAgentComponent.GetComponent<GeneratorSetting>().enabled = true;
                CanvasGroup.alpha = 0;
                CanvasGroup.blocksRaycasts = false;
                MainCamera.orthographic = true;
                MainCamera.transform.position = new Vector3(0,7,0);
                MainCamera.transform.rotation = Quaternion.Euler(90,0,0);
                break;
            case RunningMode.SolverOnly_Train:
            case RunningMode.SolverOnly_Inference:
                m_SolverOnly = true;
                switch (SolverType)
                {
                    case SolverType.PlainAction:
                        PlainAgentComponent.enabled = true;
                        PlainAgentComponent.GetComponent<PlainAgentSensorComponent>().enabled = true;
                        break;
                    case SolverType.VisualAction:
                        AgentComponent.enabled = true;
                        AgentComponent.GetComponent<ArknightSensorComponent>().enabled = true;
                        break;
                }
               
                break;
        }
    }

    private void Start()
    {
        // Order matters: InstantiateOperatorCard reads OperatorManager.AttCal and the map's start
        // cost, so AttCalInstantiate and the map setup come first.
        MapManager.Map.SetPositionAndIndex();
        OperatorManager.AttCalInstantiate();
        MapManager.InstantiateMap();
        GameUIManager.SetMapHP(MapManager.Map.MaxMapHP);
        GameUIManager.InstantiateOperatorCard();
        
        WaveManager.StartWave(0);
        
        AttackManager.Init(MapManager.Map);
        OperatorManager.InitOneHotObservationInfo();
        // Generator modes start with a level-generating reset, which passes true to the cost and
        // wave resets and sets the state label to "Generating".
        if (m_GeneratorOnly) ResetGame(true);
    }

    private void LoadData(string mapLevel)
    {
        var mapLoader = new MapLoader(mapLevel,ChartManager);
        var waveInfoLoader = new WaveInfoLoader(mapLevel);
        var enemyInfoLoader = new EnemyInfoLoader();
        var operatorInfoLoader = new OperatorInfoLoader();
        MapManager.Map = mapLoader.Load();
        var (waveInfoList, numEnemies) = waveInfoLoader.Load();
        WaveManager.setWaveInfoList(waveInfoList,numEnemies);
        EnemyManager.SetEnemyInfoDict(enemyInfoLoader.Load());
        OperatorManager.SetOperatorInfoDict(operatorInfoLoader.LoadOperatorInfo());
        // The card dictionary's enumeration order later fixes each card's team index in
        // GameUIManager.
        var (operatorCardDict, operatorCardList) = operatorInfoLoader.LoadOperatorCard();
        GameUIManager.Init(operatorCardDict, operatorCardList);
    }
    #endregion

    #region Game Loop

    /// <summary>
    /// Resets enemies, operators, UI, map and waves in that order; isGenerateLevel goes only to the
    /// UI and wave resets.
    /// </summary>
    public void ResetGame(bool isGenerateLevel = false)
    {
        EnemyManager.OnResetGame();
        OperatorManager.OnResetGame();
        GameUIManager.OnResetGame(isGenerateLevel);
        MapManager.OnResetGame();
        WaveManager.OnResetGame(isGenerateLevel);
    }
    

    public void GameOver()
    {
        // Both lines start with "MyLog-Episode-" and the episode number, so the HP and episode-end
        // entries can be matched in the log.
        Debug.LogFormat("MyLog-Episode-{0}-{1}-{2}", EpisodeCount, Global.LOG_MAP_HP, MapManager.Map.CurrentMapHP);
        Debug.LogFormat("MyLog-Episode-{0}-{1}", EpisodeCount, Global.LOG_EPISODE_END);

        if (WriteReport)
        {
            var record = new SolverRecord(MapManager.Map.CurrentMapHP);
            ReportsWriter.AppendRecord(m_Header,EpisodeCount,record,m_FileName);
        }
        
        // Incremented before EndEpisode, so anything that runs during EndEpisode already sees the
        // next episode number.
        EpisodeCount++;
        switch (SolverType)
        {
            case SolverType.PlainAction:
                PlainAgentComponent.EndEpisode();
                break;
            case SolverType.VisualAction:
                AgentComponent.EndEpisode();
                break;
        }
        
    }

    #endregion

    
    
}
