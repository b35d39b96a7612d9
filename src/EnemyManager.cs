/*
 * Spawns enemies, keeps the list of those in play, and forwards game-wide checks to each one.
 * SetEnemyInfoDict must be called before InstantiateEnemy looks up codes. The check and reset
 * loops walk a copy of EnemyInGameList, so enemies can leave the list while being visited.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

public class EnemyManager : MonoBehaviour
{
    public GameManager GameManager;
    Dictionary<string, EnemyInfo> m_EnemyCodeToEnemyInfoMap = new Dictionary<string, EnemyInfo>();

    public List<EnemyComponent> EnemyInGameList = new List<EnemyComponent>();

    public List<IRangedEnemy> RangedEnemyInGameList = new List<IRangedEnemy>();

    /// <summary>
    /// Keeps the given dictionary itself, not a copy, and returns how many enemy types it holds.
    /// </summary>
    public int SetEnemyInfoDict(Dictionary<string, EnemyInfo> enemyInfoDict)
    {
        m_EnemyCodeToEnemyInfoMap = enemyInfoDict;
        return enemyInfoDict.Count;
    }

    void Awake()
    {
    }

    /// <summary>
    /// Loads the prefab by name from Resources under Prefabs/Enemy, places it on the route's first
    /// block and initialises it; an unknown enemyCode throws at the lookup.
    /// </summary>
    public void InstantiateEnemy(string enemyCode, Route route, int lastOne)
    {
        var prefabName = m_EnemyCodeToEnemyInfoMap[enemyCode].PrefabName;
        var go = Instantiate(Resources.Load<GameObject>($"Prefabs/Enemy/{prefabName}"));
        go.transform.position = GameManager.MapManager.Map.BlockIndexToBlockMap[route.BlockIndexList[0]].Position;
        var enemyComponent = go.GetComponent<EnemyComponent>();
        enemyComponent.Init(route, m_EnemyCodeToEnemyInfoMap[enemyCode],GameManager,lastOne);
        EnemyInGameList.Add(enemyComponent);

    }

    public bool IsAllEnemiesDead()
    {
        if (EnemyInGameList.Count == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets LastOne to 1 on every enemy in play and returns how many there are.
    /// </summary>
    public int SetRemainingEnemies()
    {
        foreach (var enemy in EnemyInGameList)
        {
            enemy.LastOne = 1;
        }
        return EnemyInGameList.Count;
        
    }

    public void UnderAttackCheck()
    {
        foreach (var enemy in new List<EnemyComponent>(EnemyInGameList))
        {
            enemy.UnderAttackCheck();
        }
    }

    public void BlockCheck()
    {

        foreach (var enemy in new List<EnemyComponent>(EnemyInGameList))
        {
            if (enemy.IBlockableEnemy != null)
            {
                enemy.IBlockableEnemy.BlockCheck();
            }
           
        }
    }

    public void OnResetGame()
    {
        foreach (var enemy in new List<EnemyComponent>(EnemyInGameList))
        {
            enemy.DeathByReset();
        }
    }

    /// <summary>
    /// Drops the operator from every ranged enemy's distance table, so none still holds an entry
    /// for it.
    /// </summary>
    public void OnOperatorOut(OperatorComponent operatorComponent)
    {
        foreach(var rangedEnemy in RangedEnemyInGameList)
        {
            rangedEnemy.OperatorDistanceDict.Remove(operatorComponent);
        }
    }


    void Start()
    {
    }

    void Update()
    {
    }

}
