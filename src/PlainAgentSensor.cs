/*
 * Turns live game state into an ML-Agents observation over a fixed 15 × 15 grid, either as raw
 * floats or as a series of PNG images. The constructor takes the manager references from
 * GameManager. From a list of per-group channel counts it derives the observation shape and a
 * mapping from padded PNG channels back to dense channels. Write fills the uncompressed tensor
 * cell by cell, using one-hot groups for integer grids and normalized floats for heat maps.
 * GetCompressedObservation renders the same groups three channels per texture and concatenates the
 * PNG bytes. The channel order of both paths and of the list passed in must stay in step, because
 * the mapping is what lines them up.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.Sensors;

public class PlainAgentSensor : ISensor
{
    //观测范围
    public static int MAX_MAP_HEIGHT  = 15;
    public static int MAX_MAP_WIDTH  = 15;

    //观测 Map
    public static int NUM_BLOCK_TYPES = 8;
    public static int NUM_AIR_ENEMY_COUNTS = 6;
    public static int NUM_FLOOR_ENEMY_COUNTS = 6;
    public static int NUM_RANGED_ENEMY_COUNTS = 6;
    public static int NUM_MELEE_ENEMY_COUNTS = 6;
    public static int NUM_NO_ATTACK_ENEMY_COUNTS = 6;
    public static int NUM_HEAT_ENEMY_PHY_MAG_DPS = 2;
    public static int NUM_HEAT_ENEMY_DEF_MAGDEF_HP = 3;

    //观测 Operator
    public static int NUM_OPERATOR = 12;
    public static int NUM_UNDER_OPERATOR_ATTACK = 3;
    public static int NUM_HEAT_OP_MELEE_RANGEDPHY_RANGEDMAG_DPS = 3;
    public static int NUM_HEAT_OP_HPS = 1;
    public static int NUM_BLOCK_COUNTS = 6;
    public static int NUM_HEAT_OP_HP_DEF_MAGDEF = 3;
    public static int NUM_MANUAL_ACTIVATE_SKILL_STATES = 5;
    public static int NUM_NEXT_WAVE_ENEMY_COUNTS = 6;
    
    
    /// <summary>
    /// These references are taken from GameManager once. Every Write and compressed call reads
    /// current state through them, and no values are cached between calls.
    /// </summary>
    private Map m_Map;
    private AttackManager m_AttackManager;
    private OperatorManager m_OperatorManager;
    private WaveManager m_WaveManager;

    private ArknightObservationType m_ObservationType;


    private ObservationSpec m_ObservationSpec;
    private int[] m_Shape;
    /// <summary>
    /// Has one entry per channel of the concatenated PNG images. Each entry holds the dense channel
    /// index, or -1 for a padding channel.
    /// </summary>
    private int[] m_SparseChannelMapping;
    private string m_Name;
    
    /// <summary>
    /// numChannelList gives the channel count of each group in output order. Every entry but the
    /// last is padded to whole RGB textures; the last is appended unpadded. The list needs at least
    /// one entry, and at least two if its last entry is above zero, because the final step reads
    /// the last cumulative count.
    /// </summary>
    public PlainAgentSensor(GameManager gameManager, ArknightObservationType obsType, List<int> numChannelList, string name)
    {
        this.m_Map = gameManager.MapManager.Map;
        this.m_AttackManager = gameManager.AttackManager;
        this.m_OperatorManager = gameManager.OperatorManager;
        this.m_WaveManager = gameManager.WaveManager;
        this.m_ObservationType = obsType;
        this.m_Name = name;
        
        int numTotalCh = 0;
        int numSparseCh = 0;
        List<int> cumSparseNumList = new List<int>();
        for (int i = 0; i < numChannelList.Count - 1; i++)
        {
            // Rounds each group up to a multiple of three, one RGB texture per three channels: 8 →
            // 9, 6 → 6, 2 → 3, 1 → 3, 5 → 6.
            numSparseCh += 3 * ((numChannelList[i]+2) / 3);
            // cumSparseNumList[i] is the padded index at which group i + 1 begins.
            cumSparseNumList.Add(numSparseCh);
            numTotalCh += numChannelList[i];
        }
        // Worked example for {8, 6, 2}: the loop yields cumulative padded counts 9 and 15 and 14
        // real channels. The last entry adds 2, so the mapping has 17 entries and the tensor has
        // 16 channels.
        int heatMapNum = numChannelList[numChannelList.Count - 1];
        this.m_SparseChannelMapping = new int[numSparseCh + heatMapNum];
        numTotalCh += heatMapNum;
        // Vector mode flattens to height × width × channels; any other mode keeps the
        // three-dimensional height, width, channel shape.
        this.m_Shape = obsType == ArknightObservationType.Vector ? new [] { MAX_MAP_HEIGHT * MAX_MAP_WIDTH * numTotalCh } : new [] { MAX_MAP_HEIGHT, MAX_MAP_WIDTH, numTotalCh };

        int disCh = 0;
        for (int i = 0; i < numChannelList.Count - 1; i++)
        {
            // Gives group i's real channels consecutive dense indices and marks its padding -1.
            // For {8, 6, 2}, entries 0–7 map to 0–7, entry 8 is -1, and entries 9–14 map to 8–13.
            int disBegin = i == 0 ? 0 : cumSparseNumList[i-1];
            for (int j = 0; j < numChannelList[i]; j++)
                this.m_SparseChannelMapping[disBegin + j] = disCh++;
            for (int j = disBegin + numChannelList[i]; j < cumSparseNumList[i]; j++)
                this.m_SparseChannelMapping[j] = -1;
        }

        // The final group follows the last padded block directly, so with {8, 6, 2} entries 15 and
        // 16 map to 14 and 15.
        for (int i = 0; i < heatMapNum; i++)
            this.m_SparseChannelMapping[cumSparseNumList[cumSparseNumList.Count-1] + i] = disCh++;

        // The spec's grid dimensions come from ArknightSensor's map constants, while m_Shape uses
        // this class's own.
        this.m_ObservationSpec = obsType == ArknightObservationType.Vector ? 
            ObservationSpec.Vector(ArknightSensor.MAX_MAP_HEIGHT * ArknightSensor.MAX_MAP_WIDTH * numTotalCh) : 
            ObservationSpec.Visual(ArknightSensor.MAX_MAP_HEIGHT, ArknightSensor.MAX_MAP_WIDTH, numTotalCh);
    }


    /// <summary>
    /// Just Placeholder
    /// </summary>
    public float DumbProvider(int row, int col)
    {
        // Doesn't matter what it returns
        return 0.0f;
    }
    
    public int[] GetObservationShape()
    {
        // Returns the stored array itself, not a copy.
        return m_Shape;
    }

    /// <summary>
    /// Reads every accessor fresh on each call. Vector mode addresses the writer with one running
    /// index, and other modes use (row, col, channel). Both return the number of floats written:
    /// with this class's constants that is 103 per cell, 23 175 in total.
    /// </summary>
    public int Write(ObservationWriter writer)
    {
        int disCh = 0;
        if (m_ObservationType == ArknightObservationType.Vector)
        {
            // Cells run row-major and each cell's channels are contiguous, so channel k of cell
            // (r, c) sits at (r × 15 + c) × 103 + k.
            for (int row = 0; row < MAX_MAP_HEIGHT; row++)
            {
                for (int col = 0; col < MAX_MAP_WIDTH; col++)
                {
                    int mapBlockType = this.m_Map.BlockTypes.GetValue(row, col);
                    // A block type of 3 writes 0,0,0,1,0,0,0,0. A value below 0 or at least
                    // NUM_BLOCK_TYPES writes all zeros, so out-of-range values leave no trace.
                    for (int i = 0; i < NUM_BLOCK_TYPES; i++)
                        writer[disCh++] = i == mapBlockType ? 1f : 0f;
                    
                    // Enemy counts use the same encoding, so a count of 6 or more on a cell gives
                    // an all-zero group.
                    int airEnemyCounts = this.m_Map.AirEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_AIR_ENEMY_COUNTS; i++)
                        writer[disCh++] = i == airEnemyCounts ? 1f : 0f;
                    
                    int floorEnemyCounts = this.m_Map.FloorEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_FLOOR_ENEMY_COUNTS; i++)
                        writer[disCh++] = i == floorEnemyCounts ? 1f : 0f;
                    
                    int rangedEnemyCounts = this.m_Map.RangedEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_RANGED_ENEMY_COUNTS; i++)
                        writer[disCh++] = i == rangedEnemyCounts ? 1f : 0f;
                    
                    int meleeEnemyCounts = this.m_Map.MeleeEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_MELEE_ENEMY_COUNTS; i++)
                        writer[disCh++] = i == meleeEnemyCounts ? 1f : 0f;
                    
                    int noAttackEnemyCounts = this.m_Map.NoAttackEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_NO_ATTACK_ENEMY_COUNTS; i++)
                        writer[disCh++] = i == noAttackEnemyCounts ? 1f : 0f;

                    // Heat values go in exactly as GetNormalizedValue returns them, one float
                    // each, with no clamping here.
                    writer[disCh++] = m_Map.EnemyPhysicalDps.GetNormalizedValue(row, col);
                    writer[disCh++] = m_Map.EnemyMagicDps.GetNormalizedValue(row, col);
                    writer[disCh++] = m_Map.EnemyDef.GetNormalizedValue(row, col);
                    writer[disCh++] = m_Map.EnemyMagicDef.GetNormalizedValue(row, col);
                    writer[disCh++] = m_Map.EnemyHp.GetNormalizedValue(row, col);

                    // Each operator gets its own three-channel one-hot block. The order of
                    // UnderAttackObservationInfoList therefore fixes channels 43–78 within the
                    // cell.
                    for (int j = 0; j < NUM_OPERATOR; j++)
                    {
                        int operatorUnderAttackFlag = this.m_AttackManager.UnderAttackObservationInfoList[j].GetValue(row, col);
                        for (int i = 0; i < NUM_UNDER_OPERATOR_ATTACK; i++)
                            writer[disCh++] = i == operatorUnderAttackFlag ? 1f : 0f;
                    }
                    // These are melee physical, ranged physical and ranged magic DPS, then
                    // healing. The PNG path puts the first three in one texture and healing alone
                    // in the next.
                    writer[disCh++] = m_AttackManager.MeleePhysicalDps.GetNormalizedValue(row, col);
                    writer[disCh++] = m_AttackManager.RangedPhysicalDps.GetNormalizedValue(row, col);
                    writer[disCh++] = m_AttackManager.RangedMagicDps.GetNormalizedValue(row, col);
                    writer[disCh++] = m_AttackManager.Hps.GetNormalizedValue(row, col);
                    
                    int opsBlockCounts = this.m_OperatorManager.BlockCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_BLOCK_COUNTS; i++)
                        writer[disCh++] = i == opsBlockCounts ? 1f : 0f;
                    // The order here is HP, Def, MagicDef, as in the PNG path.
                    writer[disCh++] = m_OperatorManager.OperatorHp.GetNormalizedValue(row, col);
                    writer[disCh++] = m_OperatorManager.OperatorDef.GetNormalizedValue(row, col);
                    writer[disCh++] = m_OperatorManager.OperatorMagicDef.GetNormalizedValue(row, col);

                    int opsAppSkillState = this.m_OperatorManager.ManualActivateSkillStates.GetValue(row, col);
                    for (int i = 0; i < NUM_MANUAL_ACTIVATE_SKILL_STATES; i++)
                        writer[disCh++] = i == opsAppSkillState ? 1f : 0f;
                    
                    // This is the last group, matching the final, unpadded entry of the channel
                    // list.
                    int nextWaveCounts = this.m_WaveManager.NextWaveEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_NEXT_WAVE_ENEMY_COUNTS; i++)
                        writer[disCh++] = i == nextWaveCounts ? 1f : 0f;
                }
            }
        }
        else
        {
            // disCol restarts at 0 for each cell and indexes the channel axis. disCh still counts
            // every float, so the return value equals the vector path's.
            for (int row = 0; row < MAX_MAP_HEIGHT; row++)
            {
                for (int col = 0; col < MAX_MAP_WIDTH; col++)
                {
                    int disCol = 0;
                    int mapBlockType = this.m_Map.BlockTypes.GetValue(row, col);
                    for (int i = 0; i < NUM_BLOCK_TYPES; i++)
                    {
                        writer[row, col, disCol++] = i == mapBlockType ? 1f : 0f;
                        disCh++;
                    }
                    
                    int airEnemyCounts = this.m_Map.AirEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_AIR_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, disCol++] = i == airEnemyCounts ? 1f : 0f;
                        disCh++;
                    }
                    
                    int floorEnemyCounts = this.m_Map.FloorEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_FLOOR_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, disCol++] = i == floorEnemyCounts ? 1f : 0f;
                        disCh++;
                    }
                    
                    int rangedEnemyCounts = this.m_Map.RangedEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_RANGED_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, disCol++] = i == rangedEnemyCounts ? 1f : 0f;
                        disCh++;
                    }
                    
                    
                    int meleeEnemyCounts = this.m_Map.MeleeEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_MELEE_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, disCol++] = i == meleeEnemyCounts ? 1f : 0f;
                        disCh++;
                    }
                    
                    int noAttackEnemyCounts = this.m_Map.NoAttackEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_NO_ATTACK_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, disCol++] = i == noAttackEnemyCounts ? 1f : 0f;
                        disCh++;
                    }
                    
                    writer[row, col, disCol++] = m_Map.EnemyPhysicalDps.GetNormalizedValue(row, col);disCh++;
                    
                    writer[row, col, disCol++] = m_Map.EnemyMagicDps.GetNormalizedValue(row, col);disCh++;
                    
                    writer[row, col, disCol++] = m_Map.EnemyDef.GetNormalizedValue(row, col);disCh++;
                    
                    writer[row, col, disCol++] = m_Map.EnemyMagicDef.GetNormalizedValue(row, col);disCh++;
                    
                    writer[row, col, disCol++] = m_Map.EnemyHp.GetNormalizedValue(row, col);disCh++;

                    for (int j = 0; j < NUM_OPERATOR; j++)
                    {
                        int operatorUnderAttackFlag = this.m_AttackManager.UnderAttackObservationInfoList[j].GetValue(row, col);
                        for (int i = 0; i < NUM_UNDER_OPERATOR_ATTACK; i++)
                        {
                            writer[row, col, disCol++] = i == operatorUnderAttackFlag ? 1f : 0f;
                            disCh++;
                        }
                    }
                    writer[row, col, disCol++] = m_AttackManager.MeleePhysicalDps.GetNormalizedValue(row, col);disCh++;
                    
                    writer[row, col, disCol++] = m_AttackManager.RangedPhysicalDps.GetNormalizedValue(row, col);disCh++;
                    
                    writer[row, col, disCol++] = m_AttackManager.RangedMagicDps.GetNormalizedValue(row, col);disCh++;
                    
                    writer[row, col, disCol++] = m_AttackManager.Hps.GetNormalizedValue(row, col);disCh++;
                    
                    int opsBlockCounts = this.m_OperatorManager.BlockCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_BLOCK_COUNTS; i++)
                    {
                        writer[row, col, disCol++] = i == opsBlockCounts ? 1f : 0f;
                        disCh++;
                    }

                    writer[row, col, disCol++] = m_OperatorManager.OperatorHp.GetNormalizedValue(row, col);disCh++;
                    
                    writer[row, col, disCol++] = m_OperatorManager.OperatorDef.GetNormalizedValue(row, col);disCh++;
                    
                    writer[row, col, disCol++] = m_OperatorManager.OperatorMagicDef.GetNormalizedValue(row, col);disCh++;

                    int opsAppSkillState = this.m_OperatorManager.ManualActivateSkillStates.GetValue(row, col);
                    for (int i = 0; i < NUM_MANUAL_ACTIVATE_SKILL_STATES; i++)
                    {
                        writer[row, col, disCol++] = i == opsAppSkillState ? 1f : 0f;
                        disCh++;
                    }
                    
                    int nextWaveCounts = this.m_WaveManager.NextWaveEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_NEXT_WAVE_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, disCol++] = i == nextWaveCounts ? 1f : 0f;
                        disCh++;
                    }
                }
            }
        }

        return disCh;
    }

    /// <summary>
    /// Each group is drawn into one or more 15 × 15 RGB textures, and each texture's PNG bytes are
    /// appended in order to form one concatenated array. ML-Agents uses this instead of Write when
    /// GetCompressionType reports PNG.
    /// </summary>
    public byte[] GetCompressedObservation()
    {
        int height = MAX_MAP_HEIGHT; 
        int width = MAX_MAP_WIDTH;
        // One texture and one encoder are reused throughout. Each encode overwrites the texture,
        // so EncodeToPNG must run right after every encode, before the next one.
        var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        TextureEncoderUtil textureEncoder = new TextureEncoderUtil(height, width);

        List<byte> output = new List<byte>();
        
        // Make a texture
        {
            // Ceiling of channels / 3: 8 block types need (8 + 2) / 3 = 3 textures, the last
            // carrying one padding channel. The offset passed steps 0, 3, 6 across them.
            int numBlockTypeTextures = (NUM_BLOCK_TYPES+2)/3;
            for (int textureIndex = 0; textureIndex < numBlockTypeTextures; textureIndex++)
            {
                textureEncoder.OneHotEncodeToTexture((row, col) => m_Map.BlockTypes.GetValue(row, col), texture, 3 * textureIndex);
                output.AddRange(texture.EncodeToPNG());
            }
        }
        
        // (6 + 2) / 3 = 2 textures per group. This count is reused for all five enemy-count lists
        // and for the next-wave counts.
        int numEnemyCountTextures = (NUM_AIR_ENEMY_COUNTS+2)/3;
        for (int textureIndex = 0; textureIndex < numEnemyCountTextures; textureIndex++)
        {
            textureEncoder.OneHotEncodeToTexture((row, col) => m_Map.AirEnemyCounts.GetValue(row, col), texture, 3 * textureIndex);
            output.AddRange(texture.EncodeToPNG());
        }
        for (int textureIndex = 0; textureIndex < numEnemyCountTextures; textureIndex++)
        {
            textureEncoder.OneHotEncodeToTexture((row, col) => m_Map.FloorEnemyCounts.GetValue(row, col), texture, 3 * textureIndex);
            output.AddRange(texture.EncodeToPNG());
        }
        for (int textureIndex = 0; textureIndex < numEnemyCountTextures; textureIndex++)
        {
            textureEncoder.OneHotEncodeToTexture((row, col) => m_Map.RangedEnemyCounts.GetValue(row, col), texture, 3 * textureIndex);
            output.AddRange(texture.EncodeToPNG());
        }
        for (int textureIndex = 0; textureIndex < numEnemyCountTextures; textureIndex++)
        {
            textureEncoder.OneHotEncodeToTexture((row, col) => m_Map.MeleeEnemyCounts.GetValue(row, col), texture, 3 * textureIndex);
            output.AddRange(texture.EncodeToPNG());
        }
        for (int textureIndex = 0; textureIndex < numEnemyCountTextures; textureIndex++)
        {
            textureEncoder.OneHotEncodeToTexture((row, col) => m_Map.NoAttackEnemyCounts.GetValue(row, col), texture, 3 * textureIndex);
            output.AddRange(texture.EncodeToPNG());
        }
        // Two heat values fill the first two colour channels and DumbProvider fills the third.
        // This matches a two-channel group padded to three, whose last slot maps to -1.
        textureEncoder.EncodeToHeatMapTexture((row, col) => m_Map.EnemyPhysicalDps.GetNormalizedValue(row, col),
                (row, col) => m_Map.EnemyMagicDps.GetNormalizedValue(row, col), 
                (row, col) => DumbProvider(row, col), 
                texture);
        output.AddRange(texture.EncodeToPNG());
        
        textureEncoder.EncodeToHeatMapTexture((row, col) => m_Map.EnemyDef.GetNormalizedValue(row, col),
            (row, col) => m_Map.EnemyMagicDef.GetNormalizedValue(row, col), 
            (row, col) => m_Map.EnemyHp.GetNormalizedValue(row, col), 
            texture);
        output.AddRange(texture.EncodeToPNG());
        
        // Gives one texture per operator with offset 0, since each under-attack group has exactly
        // three channels.
        for (int i = 0; i < NUM_OPERATOR; i++)
        {
            textureEncoder.OneHotEncodeToTexture((row, col) => m_AttackManager.UnderAttackObservationInfoList[i].GetValue(row, col), 
                texture, 0);
            output.AddRange(texture.EncodeToPNG());
        }
        
        textureEncoder.EncodeToHeatMapTexture((row, col) => m_AttackManager.MeleePhysicalDps.GetNormalizedValue(row, col),
            (row, col) => m_AttackManager.RangedPhysicalDps.GetNormalizedValue(row, col), 
            (row, col) => m_AttackManager.RangedMagicDps.GetNormalizedValue(row, col), 
            texture);
        output.AddRange(texture.EncodeToPNG());
        
        // The healing rate fills the first channel alone; the two zero channels are the padding of
        // a one-channel group.
        textureEncoder.EncodeToHeatMapTexture((row, col) => m_AttackManager.Hps.GetNormalizedValue(row, col),
            (row, col) => DumbProvider(row, col), 
            (row, col) => DumbProvider(row, col), 
            texture);
        output.AddRange(texture.EncodeToPNG());

        {
            int numBlockCountTextures = (NUM_BLOCK_COUNTS+2)/3;
            for (int textureIndex = 0; textureIndex < numBlockCountTextures; textureIndex++)
            {
                textureEncoder.OneHotEncodeToTexture((row, col) => m_OperatorManager.BlockCounts.GetValue(row, col), texture, 3 * textureIndex);
                output.AddRange(texture.EncodeToPNG());
            }
        }
        textureEncoder.EncodeToHeatMapTexture((row, col) => m_OperatorManager.OperatorHp.GetNormalizedValue(row, col),
            (row, col) => m_OperatorManager.OperatorDef.GetNormalizedValue(row, col), 
            (row, col) => m_OperatorManager.OperatorMagicDef.GetNormalizedValue(row, col), 
            texture);
        output.AddRange(texture.EncodeToPNG());

        {
            int numSkillStateTextures = (NUM_MANUAL_ACTIVATE_SKILL_STATES+2)/3;
            for (int textureIndex = 0; textureIndex < numSkillStateTextures; textureIndex++)
            {
                textureEncoder.OneHotEncodeToTexture((row, col) => m_OperatorManager.ManualActivateSkillStates.GetValue(row, col), texture,
                    3 * textureIndex);
                output.AddRange(texture.EncodeToPNG());
            }
        }

        // Uses numEnemyCountTextures, so the number of next-wave textures follows
        // NUM_AIR_ENEMY_COUNTS rather than NUM_NEXT_WAVE_ENEMY_COUNTS.
        for (int textureIndex = 0; textureIndex < numEnemyCountTextures; textureIndex++)
        {
            textureEncoder.OneHotEncodeToTexture((row, col) => m_WaveManager.NextWaveEnemyCounts.GetValue(row, col), texture, 3 * textureIndex);
            output.AddRange(texture.EncodeToPNG());
        }

        // A new texture is created on every call, so it is released here before returning.
        DestroyTexture(texture);
        return output.ToArray();
    }
    
    /// <summary>
    /// Application.isEditor is true in both edit and play mode inside the Editor, where
    /// DestroyImmediate frees the texture at once. Builds use Destroy, which frees it at the end of
    /// the frame.
    /// </summary>
    private static void DestroyTexture(Texture2D texture)
    {
        if (Application.isEditor)
            Object.DestroyImmediate(texture);
        else
            Object.Destroy(texture);
    }

    /// <summary>
    /// The sensor keeps no per-step state; both observation paths read the managers directly.
    /// </summary>
    public void Update()
    {
        // Do nothing
    }

    public void Reset()
    {
        // Do nothing
    }

    /// <summary>
    /// Only CompressedVisual asks for PNG. Vector and any other type get uncompressed data through
    /// Write.
    /// </summary>
    public SensorCompressionType GetCompressionType()
    {
        if (this.m_ObservationType == ArknightObservationType.CompressedVisual)
            return SensorCompressionType.PNG;
        else
            return SensorCompressionType.None;
    }

    /// <summary>
    /// Pairs the compression type with m_SparseChannelMapping. ML-Agents uses the mapping to drop
    /// the -1 padding channels of the decoded PNGs and place the rest at their dense indices.
    /// </summary>
    public CompressionSpec GetCompressionSpec()
    {
        return new CompressionSpec(this.GetCompressionType(), GetCompressedChannelMapping());
    }

    public string GetName()
    {
        return m_Name;
    }

    public int[] GetCompressedChannelMapping()
    {
        return this.m_SparseChannelMapping;
    }

    public ObservationSpec GetObservationSpec()
    {
        return this.m_ObservationSpec;
    }
}
