/*
 * Builds and maintains the scene objects for a grid of blocks held in Map, keeps a count of blocks
 * per type, and finds which passable cells form connected regions. InstantiateMap loads one prefab
 * per block, parents it under MapGameObeject and records it by block index. ChangeBlockType and
 * GenerateRandomMap rebuild objects through the same path and keep the counts in step.
 * GetPassableRegionsNum marks every cell of m_PassableBlocksMap, then flood-fills each unvisited
 * passable cell with a new colour, collecting Start and End counts per region. Map HP damage and
 * reset go through the GameUIManager cached in Awake, so Awake must run before either is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

/// <summary>
/// 管理地图上的方块
/// </summary>
public class MapManager : SerializedMonoBehaviour
{

    /// <summary>
    /// Used to initialise block components, to add rewards and to end the game; Awake reads
    /// GameUIManager from it, so it must be assigned before Awake runs.
    /// </summary>
    public GameManager GameManager;
    /// <summary>
    /// Parent transform for every instantiated block object.
    /// </summary>
    public GameObject MapGameObeject;

    /// <summary>
    /// 方块类型 预制体名的映射
    /// </summary>
    public Dictionary<BlockType, string> BlockTypeToPrefabStringMap = new();

    /// <summary>
    /// 无须初始化BlockCompnent的方块类型
    /// </summary>
    public HashSet<BlockType> WithoutBlockComponentBlockTypeSet = new();

    /// <summary>
    /// Cached from GameManager in Awake and used only to show the map HP.
    /// </summary>
    private GameUIManager m_GameUIManager;

    /// <summary>
    /// 二维表示的连通性地图
    /// </summary>
    private int[,] m_PassableBlocksMap = new int[Global.MAP_MAX_HEIGHT, Global.MAP_MAX_WIDTH];

    /// <summary>
    /// 能通行的方块的类型
    /// </summary>
    private HashSet<BlockType> m_PassableBlockTypeSet = new() { BlockType.Low, BlockType.Start, BlockType.End, BlockType.LowForbidden };

    /// <summary>
    /// 不需要处理的连通性地图内容
    /// </summary>
    private const int NO_NEED_PROCESS = -2;

    /// <summary>
    /// 需要处理的连通性地图内容
    /// </summary>
    private const int NEED_PROCESS = -1;

    /// <summary>
    /// Map数据
    /// </summary>
    [HideInInspector]
    public Map Map;

    /// <summary>
    /// index 到 方块GameObject 的字典
    /// </summary>
    public Dictionary<string, GameObject> BlockIndexToBlockGameObjectMap = new();

    /// <summary>
    /// 数目不为0的 联通区域起始点和终止点的数组
    /// </summary>
    [field: SerializeField]
    public List<(int, int)> RegionStartEndList { get; set; } = new();

    /// <summary>
    /// 能部署的区域的 “起始点” 总的数量
    /// </summary>
    [field: SerializeField]
    public int NumDroneStart { get; set; } = 0;

    /// <summary>
    /// 地图上的 “起始点” 的总的数量
    /// </summary>
    [field: SerializeField]
    public int TotalNumStart { get; set; } = 0;

    /// <summary>
    /// 地图上的 “终止点” 的总的数量
    /// </summary>
    [field: SerializeField]
    public int TotalNumEnd { get; set; } = 0;

    /// <summary>
    /// Number of blocks of each type currently instantiated. InstantiateMap seeds every type with 0
    /// so that the increments never meet a missing key, and ChangeBlockType moves one count from
    /// the old type to the new one.
    /// </summary>
    [field: SerializeField]
	public Dictionary<BlockType, int> BlockTypeToCountsMap { get; set; } = new();

    /// <summary>
    /// Creates the scene object for one block. A type with no prefab-name entry throws at the
    /// dictionary lookup, and a second object for the same block index throws at the final Add, so
    /// any existing object for that index must be removed first.
    /// </summary>
    private void instantiateBlock(Block block)
    {
        string prefabName = BlockTypeToPrefabStringMap[block.Type];
        GameObject blockObject = Resources.Load("Prefabs/Map/" + prefabName) as GameObject;
        blockObject = Instantiate(blockObject);
        blockObject.transform.position = block.Position;
        blockObject.transform.parent = MapGameObeject.transform;
        block.BlockComponent = blockObject.GetComponent<BlockComponent>();

        // Types in WithoutBlockComponentBlockTypeSet still get their BlockComponent reference
        // stored, but they skip Init.
        if (!WithoutBlockComponentBlockTypeSet.Contains(block.Type))
        {
            block.BlockComponent.Init(GameManager, block);
        }

        BlockIndexToBlockGameObjectMap.Add(block.Index, blockObject);
    }

	/// <summary>
	/// Resets the counts, then creates objects for every block in the Map. Callers must clear
	/// BlockIndexToBlockGameObjectMap beforehand, as GenerateRandomMap does.
	/// </summary>
	public void InstantiateMap()
    {
        BlockTypeToCountsMap.Clear();
        // Seeds every type from Invalid up to, but not including, Last with a zero count.
        for (int i = (int)BlockType.Invalid; i < (int)BlockType.Last; ++i)
        {
			BlockTypeToCountsMap.Add((BlockType)i, 0);
		}

        foreach (Block block in Map.BlockIndexToBlockMap.Values)
        {
            instantiateBlock(block);
            ++BlockTypeToCountsMap[block.Type];
        }
    }

    /// <summary>
    /// 改变方块类型
    /// </summary>
    /// <param name="row">改变的方块的 行</param>
    /// <param name="col">改变的方块的 列</param>
    /// <param name="dstType">改变的目的类型</param>
    public void ChangeBlockType(int row, int col, BlockType dstType)
    {
        string index = Map.GetBlockIndex(row, col);
        // The old type's count is taken down before the Map changes the block.
        --BlockTypeToCountsMap[Map.BlockIndexToBlockMap[index].Type];

        // The old object is destroyed and its entry removed so that instantiateBlock can add the
        // new one under the same index.
        Destroy(BlockIndexToBlockGameObjectMap[index]);
        BlockIndexToBlockGameObjectMap.Remove(index);

        Block block = Map.BlockIndexToBlockMap[index];
        Map.ChangeBlockType(row, col, index, dstType);
        block.Type = dstType;
        block.SetPositionAndIndex(Map.Width, Map.Height);
        Map.BlockTypes.ChangeBlockType(row, col, dstType);
        // The new type is written into the int grid that floodFill and GetPassableRegionsNum read,
        // so later connectivity checks see it.
        Map.IntBlockTypes[row, col] = (int)dstType;
        // Counts the new type. For example, turning a Start block into a Low block moves one count
        // from Start to Low.
        ++BlockTypeToCountsMap[Map.BlockIndexToBlockMap[index].Type];

        instantiateBlock(block);
    }

    /// <summary>
    /// 在 index 这个方块上放下干员
    /// </summary>
    /// <param name="index">放下干员的方块的 index</param>
    public void DropOperator(string index)
    {
        // Marks the block occupied and registers its index with the shared PlainAgentUtil
        // instance; OnOperatorOut undoes both.
        Map.BlockIndexToBlockMap[index].HaveOperator = true;

        // 没有可部署的地方, 加入到manager集合中
        Utils.Singleton<Utils.PlainAgentUtil>.GetInstance().AddDroppedIndex(index);
    }

    /// <summary>
    /// 干员被撤退之后的事情
    /// </summary>
    /// <param name="index">撤退的方块的 index</param>
    public void OnOperatorOut(string index)
    {
        Map.BlockIndexToBlockMap[index].HaveOperator = false;

        // case1: 退出之后有可部署的地方, 移除
        // case2: 退出之前和之后都没有可部署的地方, 移除
        Utils.Singleton<Utils.PlainAgentUtil>.GetInstance().RemoveDroppedIndex(index);
    }

    /// <summary>
    /// 受到了地方单位的攻击，血量减1，同时返回地图是否gameover
    /// </summary>
    public bool DamageMapHP()
    {
        // Each hit costs one HP and adds REWARD_DAMAGE_MAP_HP before the game-over check, so the
        // final hit is rewarded too.
        Map.CurrentMapHP -= 1;
        GameManager.OperatorManager.AddReward(Global.REWARD_DAMAGE_MAP_HP);
        // Only the hit that brings HP to exactly zero ends the game, and on that hit the UI HP is
        // not updated. For example, with 3 HP a hit leaves 2, shows 2 and returns false.
        if (Map.CurrentMapHP == 0)
        {
            GameManager.GameOver();
            return true;
        }
        else
        {
            m_GameUIManager.SetMapHP(Map.CurrentMapHP);
            return false;
        }
    }

    /// <summary>
    /// 重置地图，血量十满
    /// </summary>
    public void OnResetGame()
    {
        // Restores HP to the maximum and shows it; the blocks are not rebuilt here.
        Map.CurrentMapHP = Map.MaxMapHP;
        m_GameUIManager.SetMapHP(Map.MaxMapHP);
    }

    /// <summary>
    /// 连通性地图的 泛洪算法
    /// </summary>
    /// <param name="h">被遍历的方块的 行</param>
    /// <param name="w">被遍历的方块的 列</param>
    /// <param name="color">颜色</param>
    /// <returns>连通性图中 颜色为 color 的方块的数量</returns>
    private int floodFill(int h, int w, int color)
    {
        // Runs a breadth-first fill from (h, w). A cell is checked only when it is dequeued, so it
        // may be queued several times, but only the first dequeue that still finds NEED_PROCESS
        // counts and paints it; later copies see the colour and are skipped. If the starting cell
        // is not NEED_PROCESS, the result is 0 and nothing is recorded.
        int count = 0;
        int startCount = 0;
        int endCount = 0;

        Queue<(int, int)> queue = new();
        queue.Enqueue((h, w));
        while (queue.Count > 0)
        {
            var hwTuple = queue.Dequeue();
            int curH = hwTuple.Item1;
            int curW = hwTuple.Item2;

            if (m_PassableBlocksMap[curH, curW] == NEED_PROCESS)
            { // 当前不为墙
                // Start and End cells are tallied for the region. DroneStart is not in the
                // passable set, so the caller counts it instead.
                if (Map.IntBlockTypes[curH, curW] == (int)BlockType.Start)
                { // 当前是“起始点”
                    ++startCount;
                }
                else if (Map.IntBlockTypes[curH, curW] == (int)BlockType.End)
                { // 当前是“终止点”
                    ++endCount;
                }

                ++count;
                // Painting the cell before its neighbours are queued stops the fill from counting
                // it again.
                m_PassableBlocksMap[curH, curW] = color;
                List<(int, int)> hwDeltaPlusTuple = new()
                {
                    (-1,0),(1,0),(0,-1),(0,1)
                };
                foreach ((int, int) hwDeltaPlus in hwDeltaPlusTuple)
                {
                    int tmpH = curH + hwDeltaPlus.Item1;
                    int tmpW = curW + hwDeltaPlus.Item2;
                    // Neighbours are bounded by the real Map size, not the maximum array size.
                    // Wall cells and cells outside the map are queued but rejected when dequeued.
                    if (0 <= tmpH && 0 <= tmpW && tmpH < Map.Height && tmpW < Map.Width)
                    {
                        queue.Enqueue((tmpH, tmpW));
                    }
                }
            } //> end if
        }
        //> end while

        if (0 != count)
        { // 不为0，那么就是连通的内容，加入到集合中
            // Only non-empty regions are recorded, so list entry i holds the Start and End counts
            // of colour i. For example, a five-cell region with one Start and two End cells adds
            // (1, 2) and returns 5.
            RegionStartEndList.Add((startCount, endCount));
            TotalNumStart += startCount;
            TotalNumEnd += endCount;
        }

        return count;
    }

    /// <summary>
    /// 获取地图的连通的区域的个数
    /// </summary>
    public int GetPassableRegionsNum()
    {
        // 遍历map的行列
        for (int i = 0; i < Global.MAP_MAX_HEIGHT; ++i)
        {
            for (int j = 0; j < Global.MAP_MAX_WIDTH; ++j)
            {
                // 可以连通且在实际方块的地图中
                if (m_PassableBlockTypeSet.Contains((BlockType)Map.IntBlockTypes[i, j]) && i < Map.Height && j < Map.Width)
                {
                    m_PassableBlocksMap[i, j] = NEED_PROCESS;
                }
                else
                { // 不需要处理
                    m_PassableBlocksMap[i, j] = NO_NEED_PROCESS;
                }
            }
        }

        // 遍历连通集合
        int color = 0;
        // The totals are reset here because floodFill only adds to them.
        NumDroneStart = 0;
        TotalNumStart = 0;
        TotalNumEnd = 0;
        RegionStartEndList.Clear();
        for (int i = 0; i < Global.MAP_MAX_HEIGHT; ++i)
        {
            for (int j = 0; j < Global.MAP_MAX_WIDTH; ++j)
            {
                // Every cell is tried. Painted cells and cells that are not passable return 0, so
                // only an unvisited passable cell starts a new colour.
                int count = floodFill(i, j, color);
                // DroneStart cells are counted on their own, whatever region they are in.
                if (Map.IntBlockTypes[i, j] == (int)BlockType.DroneStart)
                {
                    ++NumDroneStart;
                }

                if (0 < count)
                { // 能够连通的部分
                    ++color;
                }
            }
        }

        // Drone start cells are added to the start total but appear in no region's pair.
        TotalNumStart += NumDroneStart;
        // The number of colours used equals the number of regions. For example, two separate
        // passable groups get colours 0 and 1 and give a result of 2.
        return color;
    }

    /// <summary>
    /// Destroys every block object and clears the index map before the Map regenerates, so
    /// InstantiateMap can add the new blocks without duplicate keys.
    /// </summary>
    public void GenerateRandomMap()
    {
        // 销毁GameObject
        foreach (GameObject gameObject in BlockIndexToBlockGameObjectMap.Values)
        {
            Destroy(gameObject);
        }
        BlockIndexToBlockGameObjectMap.Clear();

        // 重新生成
        Map.GenerateRandomMap();

        // 实例化
        InstantiateMap();
    }
    #region Unity Event
    private void Awake()
    {
        // Runs before Start, so GameManager must already be assigned.
        m_GameUIManager = GameManager.GameUIManager;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    #endregion
}
