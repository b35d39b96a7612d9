/*
 * Builds a per-tile grid observation for the ML-Agents trainer from the map, attack, operator and
 * wave managers of one GameManager. The constructor fixes the shape and a PNG channel mapping from
 * a caller-supplied list of channel-group sizes. Write emits every tile of a fixed 15 × 15 grid as
 * one-hot codes and normalized values, either as a flat vector or as height × width × channel.
 * GetCompressedObservation emits the same groups as PNG textures holding three channels each. The
 * sensor keeps no state between steps and reads the managers on every call.
 */
using System.Collections.Generic;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class ArknightSensor : ISensor
{
    /******************** EXTRA FEATURES ********************/
    //BlockCounts, ManualActiveSkillStates
    public static int MAX_MAP_HEIGHT = 15;
    /// <summary>
    /// Every map is written into this fixed 15 × 15 grid, so the observation size is the same
    /// whatever the map's real size.
    /// </summary>
    public static int MAX_MAP_WIDTH = 15;
    /******************** MAP INFO ********************/
    //BlockTypes, Health, AirEnemyCount, FloorEnemyCount, RangedEnemyCount, MeleeEnemyCount, EnemyPhysicalDps, 
    //EnemyMagicDps, EnemyDef, EnemyMagicDef, EnemyHp
    public static int NUM_BLOCK_TYPES = 8; //NoOp, ground, high ground, high only, low only, high ground + high only, high ground + low only, important
    /// <summary>
    /// The count groups are one-hot: Write sets the slot whose index equals the tile's value, so
    /// any value outside 0..5 leaves all six slots at zero.
    /// </summary>
    public static int NUM_AIR_ENEMY_COUNTS = 6; //0, 1, 2, 3, 4, >=5
    public static int NUM_FLOOR_ENEMY_COUNTS = 6; //0, 1, 2, 3, 4, >=5
    public static int NUM_RANGED_ENEMY_COUNTS = 6; //0, 1, 2, 3, 4, >=5
    public static int NUM_MELEE_ENEMY_COUNTS = 6; //0, 1, 2, 3, 4, >=5
    public static int NUM_NO_ATTACK_ENEMY_COUNTS = 6; //0, 1, 2, 3, 4, >=5
    /// <summary>
    /// The NUM_HEAT values are counts of scalar channels, one normalized float each, not one-hot
    /// sizes.
    /// </summary>
    public static int NUM_HEAT_ENEMY_PHY_MAG_DPS = 2; //2 DPS
    public static int NUM_HEAT_ENEMY_DEF_MAGDEF_HP = 3; //3 Def, MagicDef, HP
    /******************** OPERATOR ATTACK ********************/
    //OperatorAttackObservation, OperatorPhysicalDps, OperatorMagicDps
    public static int NUM_OPERATOR = 12;
    /// <summary>
    /// Each of the 12 operator slots has its own one-hot group of three, so this section adds 36
    /// channels per tile.
    /// </summary>
    public static int NUM_UNDER_OPERATOR_ATTACK = 3; // 0, 1, 2+
    public static int NUM_HEAT_OP_MELEE_RANGEDPHY_RANGEDMAG_DPS = 3; //3 DPS
    public static int NUM_HEAT_OP_HPS = 1;
    /******************** OPERATOR OBSERVATION ********************/
    //BlockCounts (follow from BlockCounts), OperatorDef, OperatorMagicDef, OperatorHp
    public static int NUM_BLOCK_COUNTS = 6;
    public static int NUM_HEAT_OP_HP_DEF_MAGDEF = 3;
    /******************** OPERATOR SPECIAL OBS ********************/
    //NextWaveEnemyCounts, ManuallyActivateSkillStates
    public static int NUM_MANUAL_ACTIVATE_SKILL_STATES = 5; //None, Basic, Advance, Elite, Ultimate
    public static int NUM_NEXT_WAVE_ENEMY_COUNTS = 6; //0, 1, 2, 3, 4, > =5
    /// <summary>
    /// These references are taken once in the constructor; Write and GetCompressedObservation read
    /// the grids through them on each call.
    /// </summary>
    private Map m_Map;
    private AttackManager m_AttackManager;
    private OperatorManager m_OperatorManager;
    private WaveManager m_WaveManager;
    private ArknightObservationType m_ObservationType;
    private ObservationSpec m_ObservationSpec;
    private int[] m_Shape;
    /// <summary>
    /// Gives, for each slot of the concatenated PNG channels, its index in the uncompressed
    /// observation; -1 marks a padding slot that carries no channel.
    /// </summary>
    private int[] m_SparseChannelMapping;
    private string m_Name;

    /// <summary>
    /// numChannelList gives each channel group's size in the order Write emits them, and it must
    /// have at least two entries, because the last group is placed after the end of the one before
    /// it. Its sum should equal the 103 values Write gives per tile: 8 block types, five 6-way
    /// counts, five enemy stats, 36 attack slots, four DPS/HPS values, 6 block counts, three
    /// operator stats, 5 skill states and 6 next-wave counts.
    /// </summary>
    public ArknightSensor(GameManager gameManager, ArknightObservationType obsType, List<int> numChannelList, string name)
    {
        m_Map = gameManager.MapManager.Map;
        m_AttackManager = gameManager.AttackManager;
        m_OperatorManager = gameManager.OperatorManager;
        m_WaveManager = gameManager.WaveManager;
        m_ObservationType = obsType;
        m_Name = name;
        // Initialize m_Shape
        var numChannels = 0;
        var sparseSum = 0;
        var sparseMapping = new List<int>();

        for (var i = 0; i < (numChannelList.Count - 1); i++)
        {
            // Each group except the last is rounded up to a multiple of three, the channels one
            // PNG texture holds; for sizes 8, 6, 5 the running ends are 9 and 15, and the final 5
            // adds no padding, giving 20 slots.
            sparseSum += 3 * ((numChannelList[i] + 2) / 3);
            sparseMapping.Add(sparseSum);
            numChannels += numChannelList[i];
        }

        var finalChannel = numChannelList[numChannelList.Count - 1];
        m_SparseChannelMapping = new int[sparseSum + finalChannel];
        // numChannels counts only real channels, so the observation shape excludes the padding.
        numChannels += finalChannel;

        // All observation types share the same channel count; only the layout differs, flat for
        // Vector and height × width × channel otherwise.
        if (obsType == ArknightObservationType.Vector)
        {
            m_Shape = new int[] { MAX_MAP_HEIGHT * MAX_MAP_WIDTH * numChannels };
        }
        else
        {
            m_Shape = new int[] { MAX_MAP_HEIGHT, MAX_MAP_WIDTH, numChannels };
        }

        var channelIndex = 0;
        for (var i = 0; i < (numChannelList.Count - 1); i++)
        {
            // prevChannel is where this group's padded block starts; in the 8, 6, 5 example group
            // 1 starts at 9, so its six channels fill slots 9 to 14 with indices 8 to 13.
            var prevChannel = i == 0 ? 0 : sparseMapping[i - 1];

            for (var j = 0; j < numChannelList[i]; j++)
            {
                m_SparseChannelMapping[prevChannel + j] = channelIndex;
                channelIndex++;
            }

            // The rest of the padded block is set to -1; for the group of 8 that is slot 8 alone.
            for (var j = prevChannel + numChannelList[i]; j < sparseMapping[i]; j++)
            {
                m_SparseChannelMapping[j] = -1;
            }
        }

        for (var i = 0; i < finalChannel; i++)
        {
            // The last group follows straight after the last padded end with no trailing padding;
            // in the example, slots 15 to 19 get indices 14 to 18.
            m_SparseChannelMapping[sparseMapping[sparseMapping.Count - 1] + i] = channelIndex;
            channelIndex++;
        }

        // Initialize m_ObservationSpec
        if (obsType == ArknightObservationType.Vector)
        {
            // The spec is built from the same numChannels as m_Shape, so both describe the same
            // layout.
            m_ObservationSpec = ObservationSpec.Vector(MAX_MAP_HEIGHT * MAX_MAP_WIDTH * numChannels);
        }
        else
        {
            m_ObservationSpec = ObservationSpec.Visual(MAX_MAP_HEIGHT, MAX_MAP_WIDTH, numChannels);
        }
        
    }
    /// <summary>
    /// Zero provider that fills the unused colour channels of heat-map textures whose group has
    /// fewer than three grids.
    /// </summary>
    public float DumbProvider(int row, int col)
    {
        return 0;
    }
    public int[] GetObservationShape()
    {
        return m_Shape;
    }

    /// <summary>
    /// Returns the number of floats written, 225 tiles × 103 values = 23,175 in either layout. Both
    /// branches must emit the same values in the same order, and that order must match
    /// numChannelList and the texture order in GetCompressedObservation.
    /// </summary>
    public int Write(ObservationWriter writer)
    {
        int numWritten = 0;
        // In the flat vector, a tile's values start at (row × 15 + col) × 103, with rows outermost
        // and the per-tile values innermost.
        if (m_ObservationType == ArknightObservationType.Vector)
        {
            for (int row = 0; row < MAX_MAP_HEIGHT; row++)
            {
                for (int col = 0; col < MAX_MAP_WIDTH; col++)
                {
                    /******************** MAP OBSERVATION ********************/
                    /******************** BLOCK TYPES ********************/
                    int blockType = m_Map.BlockTypes.GetValue(row, col);
                    for (int i = 0; i < NUM_BLOCK_TYPES; i++)
                    {
                        writer[numWritten++] = i == blockType ? 1.0f : 0.0f;
                    }

                    /******************** ENEMY COUNTS ********************/
                    int airEnemyCount = m_Map.AirEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_AIR_ENEMY_COUNTS; i++)
                    {
                        writer[numWritten++] = i == airEnemyCount ? 1.0f : 0.0f;
                    }

                    int floorEnemyCount = m_Map.FloorEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_FLOOR_ENEMY_COUNTS; i++)
                    {
                        writer[numWritten++] = i == floorEnemyCount ? 1.0f : 0.0f;
                    }
                    int rangedEnemyCount = m_Map.RangedEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_RANGED_ENEMY_COUNTS; i++)
                    {
                        writer[numWritten++] = i == rangedEnemyCount ? 1.0f : 0.0f;
                    }
                    int meleeEnemyCount = m_Map.MeleeEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_MELEE_ENEMY_COUNTS; i++)
                    {
                        writer[numWritten++] = i == meleeEnemyCount ? 1.0f : 0.0f;
                    }

                    int noAttackEnemyCount = m_Map.NoAttackEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_NO_ATTACK_ENEMY_COUNTS; i++)
                    {
                        writer[numWritten++] = i == noAttackEnemyCount ? 1.0f : 0.0f;
                    }

                    /******************** ENEMY STATS ********************/
                    writer[numWritten++] = m_Map.EnemyPhysicalDps.GetNormalizedValue(row, col);
                    writer[numWritten++] = m_Map.EnemyMagicDps.GetNormalizedValue(row, col);
                    writer[numWritten++] = m_Map.EnemyDef.GetNormalizedValue(row, col);
                    writer[numWritten++] = m_Map.EnemyMagicDef.GetNormalizedValue(row, col);
                    writer[numWritten++] = m_Map.EnemyHp.GetNormalizedValue(row, col);

                    /******************** WHICH ENEMY IS ATTACKING OPERATOR?!? ********************/
                    for (int i = 0; i < NUM_OPERATOR; i++)
                    {
                        // UnderAttackObservationInfoList needs at least NUM_OPERATOR grids; each
                        // gives a one-hot of three, and any value outside 0..2 leaves all three at
                        // zero.
                        int info = m_AttackManager.UnderAttackObservationInfoList[i].GetValue(row, col);
                        for (int j = 0; j < NUM_UNDER_OPERATOR_ATTACK; j++)
                        {
                            writer[numWritten++] = j == info ? 1.0f : 0.0f;
                        }
                    }

                    /******************** ENEMY ATTACK OBSERVATION ********************/
                    writer[numWritten++] = m_AttackManager.MeleePhysicalDps.GetNormalizedValue(row, col);
                    writer[numWritten++] = m_AttackManager.RangedPhysicalDps.GetNormalizedValue(row, col);
                    writer[numWritten++] = m_AttackManager.RangedMagicDps.GetNormalizedValue(row, col);
                    writer[numWritten++] = m_AttackManager.Hps.GetNormalizedValue(row, col);

                    /******************** OPERATOR OBSERVATIONS ********************/
                    /******************** OPERATOR COUNTS ********************/
                    int blockCount = m_OperatorManager.BlockCounts.GetValue(row, col);
                    // A block count outside 0..5 leaves all six slots at zero.
                    for (int i = 0; i < NUM_BLOCK_COUNTS; i++)
                    {
                        writer[numWritten++] = i == blockCount ? 1.0f : 0.0f;
                    }

                    /******************** OPERATOR STATS ********************/
                    writer[numWritten++] = m_OperatorManager.OperatorHp.GetNormalizedValue(row, col);
                    writer[numWritten++] = m_OperatorManager.OperatorDef.GetNormalizedValue(row, col);
                    writer[numWritten++] = m_OperatorManager.OperatorMagicDef.GetNormalizedValue(row, col);
                    


                    /******************** OPERATOR SPECIAL OBS ********************/
                    /******************** MANUALLY ACTIVATE SKILL STATES ********************/
                    int manualActivateSkill = m_OperatorManager.ManualActivateSkillStates.GetValue(row, col);
                    // This is the same grid that AgentComponent checks for the Ready state before
                    // it allows a skill action.
                    for (int i = 0; i < NUM_MANUAL_ACTIVATE_SKILL_STATES; i++)
                    {
                        writer[numWritten++] = i == manualActivateSkill ? 1.0f : 0.0f;
                    }

                    /******************** NEXT WAVE ENEMY COUNTS ********************/
                    int nextWaveEnemyCounts = m_WaveManager.NextWaveEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_NEXT_WAVE_ENEMY_COUNTS; i++)
                    {
                        writer[numWritten++] = i == nextWaveEnemyCounts ? 1.0f : 0.0f;
                    }
                }
            }
        }
        else
        {
            // Visual and CompressedVisual both write in this three-index layout.
            for (int row = 0; row < MAX_MAP_HEIGHT; row++)
            {
                for (int col = 0; col < MAX_MAP_WIDTH; col++)
                {

                    // channel restarts at 0 for each tile, while numWritten keeps counting across all
                    // tiles for the return value.
                    int channel = 0;
                    /******************** MAP OBSERVATION ********************/
                    /******************** BLOCK TYPES ********************/
                    int blockType = m_Map.BlockTypes.GetValue(row, col);
                    for (int i = 0; i < NUM_BLOCK_TYPES; i++)
                    {
                        writer[row, col, channel++] = i == blockType ? 1.0f : 0.0f;
                        numWritten++;
                    }

                    /******************** ENEMY COUNTS ********************/
                    int airEnemyCount = m_Map.AirEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_AIR_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, channel++] = i == airEnemyCount ? 1.0f : 0.0f;
                        numWritten++;
                    }

                    int floorEnemyCount = m_Map.FloorEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_FLOOR_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, channel++] = i == floorEnemyCount ? 1.0f : 0.0f;
                        numWritten++;
                    }


                    int rangedEnemyCount = m_Map.RangedEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_RANGED_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, channel++] = i == rangedEnemyCount ? 1.0f : 0.0f;
                        numWritten++;
                    }

                    int meleeEnemyCount = m_Map.MeleeEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_MELEE_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, channel++] = i == meleeEnemyCount ? 1.0f : 0.0f;
                        numWritten++;
                    }

                    int noAttackEnemyCount = m_Map.NoAttackEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_NO_ATTACK_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, channel++] = i == noAttackEnemyCount ? 1.0f : 0.0f;
                        numWritten++;
                    }

                    /******************** ENEMY STATS ********************/
                    writer[row, col, channel++] = m_Map.EnemyPhysicalDps.GetNormalizedValue(row, col);
                    numWritten++;
                    writer[row, col, channel++] = m_Map.EnemyMagicDps.GetNormalizedValue(row, col);
                    numWritten++;
                    writer[row, col, channel++] = m_Map.EnemyDef.GetNormalizedValue(row, col);
                    numWritten++;
                    writer[row, col, channel++] = m_Map.EnemyMagicDef.GetNormalizedValue(row, col);
                    numWritten++;
                    writer[row, col, channel++] = m_Map.EnemyHp.GetNormalizedValue(row, col);
                    numWritten++;

                    /******************** WHICH ENEMY IS ATTACKING OPERATOR?!? ********************/
                    for (int i = 0; i < NUM_OPERATOR; i++)
                    {
                        int info = m_AttackManager.UnderAttackObservationInfoList[i].GetValue(row, col);
                        for (int j = 0; j < NUM_UNDER_OPERATOR_ATTACK; j++)
                        {
                            writer[row, col, channel++] = j == info ? 1.0f : 0.0f;
                            numWritten++;
                        }
                    }

                    /******************** ENEMY ATTACK OBSERVATION ********************/
                    writer[row, col, channel++] = m_AttackManager.MeleePhysicalDps.GetNormalizedValue(row, col);
                    numWritten++;
                    writer[row, col, channel++] = m_AttackManager.RangedPhysicalDps.GetNormalizedValue(row, col);
                    numWritten++;
                    writer[row, col, channel++] = m_AttackManager.RangedMagicDps.GetNormalizedValue(row, col);
                    numWritten++;
                    writer[row, col, channel++] = m_AttackManager.Hps.GetNormalizedValue(row, col);
                    numWritten++;

                    /******************** OPERATOR OBSERVATIONS ********************/
                    /******************** OPERATOR COUNTS ********************/
                    int blockCount = m_OperatorManager.BlockCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_BLOCK_COUNTS; i++)
                    {
                        writer[row, col, channel++] = i == blockCount ? 1.0f : 0.0f;
                        numWritten++;
                    }

                    /******************** OPERATOR STATS ********************/
                    writer[row, col, channel++] = m_OperatorManager.OperatorHp.GetNormalizedValue(row, col);
                    numWritten++;
                    writer[row, col, channel++] = m_OperatorManager.OperatorDef.GetNormalizedValue(row, col);
                    numWritten++;
                    writer[row, col, channel++] = m_OperatorManager.OperatorMagicDef.GetNormalizedValue(row, col);
                    numWritten++;

                    /******************** OPERATOR SPECIAL OBS ********************/
                    /******************** MANUALLY ACTIVATE SKILL STATES ********************/
                    int manualActivateSkill = m_OperatorManager.ManualActivateSkillStates.GetValue(row, col);
                    for (int i = 0; i < NUM_MANUAL_ACTIVATE_SKILL_STATES; i++)
                    {
                        writer[row, col, channel++] = i == manualActivateSkill ? 1.0f : 0.0f;
                        numWritten++;
                    }

                    /******************** NEXT WAVE ENEMY COUNTS ********************/
                    int nextWaveEnemyCounts = m_WaveManager.NextWaveEnemyCounts.GetValue(row, col);
                    for (int i = 0; i < NUM_NEXT_WAVE_ENEMY_COUNTS; i++)
                    {
                        writer[row, col, channel++] = i == nextWaveEnemyCounts ? 1.0f : 0.0f;
                        numWritten++;
                    }
                }
            }
        }
        return numWritten;
    }

    /// <summary>
    /// Returns the PNG encodings of the observation channels, three channels per texture
    /// </summary>
    /// <returns></returns>
    public byte[] GetCompressedObservation()
    {
        // One RGB24 texture and one encoder are reused for every image, and each PNG is taken
        // right after its texture is filled, so the order of the calls below is the slot order
        // that m_SparseChannelMapping describes.
        int height = MAX_MAP_HEIGHT;
        int width = MAX_MAP_WIDTH;
        // Texture format that corresponds to 3 normalized values per pixel
        var texture2D = new Texture2D(width, height, TextureFormat.RGB24, false);
        var texture2DEncoder = new TextureEncoderUtil(height, width);

        // All PNGs are joined into one byte array; with the constant group sizes this is 36 images
        // and 108 slots, 5 of them padding.
        var bytes = new List<byte>();

        // (n + 2) / 3 is n / 3 rounded up; 8 block types need 3 textures, and the last one holds
        // types 6 and 7 and one unused slot.
        int numBlockTypeChunks = (NUM_BLOCK_TYPES + 2) / 3;
        for (int chunk = 0; chunk < numBlockTypeChunks; chunk++)
        {
            texture2DEncoder.OneHotEncodeToTexture(m_Map.BlockTypes.GetValue, texture2D, 3 * chunk);
            bytes.AddRange(texture2D.EncodeToPNG());
        }
        // The five enemy-count grids and the next-wave counts reuse this chunk count, since each
        // has six values and so needs two textures.
        int numEnemyCountChunks = (NUM_AIR_ENEMY_COUNTS + 2) / 3;
         for (int chunk = 0; chunk < numEnemyCountChunks; chunk++)
        {
            texture2DEncoder.OneHotEncodeToTexture(m_Map.AirEnemyCounts.GetValue, texture2D, 3 * chunk);
            bytes.AddRange(texture2D.EncodeToPNG());
        }
        for (int chunk = 0; chunk < numEnemyCountChunks; chunk++)
        {
            texture2DEncoder.OneHotEncodeToTexture(m_Map.FloorEnemyCounts.GetValue, texture2D, 3 * chunk);
            bytes.AddRange(texture2D.EncodeToPNG());
        }
        for (int chunk = 0; chunk < numEnemyCountChunks; chunk++)
        {
            texture2DEncoder.OneHotEncodeToTexture(m_Map.RangedEnemyCounts.GetValue, texture2D, 3 * chunk);
            bytes.AddRange(texture2D.EncodeToPNG());
        }
        for (int chunk = 0; chunk < numEnemyCountChunks; chunk++)
        {
            texture2DEncoder.OneHotEncodeToTexture(m_Map.MeleeEnemyCounts.GetValue, texture2D, 3 * chunk);
            bytes.AddRange(texture2D.EncodeToPNG());
        }
        for (int chunk = 0; chunk < numEnemyCountChunks; chunk++)
        {
            texture2DEncoder.OneHotEncodeToTexture(m_Map.NoAttackEnemyCounts.GetValue, texture2D, 3 * chunk);
            bytes.AddRange(texture2D.EncodeToPNG());
        }

        // The three providers fill the texture's three colour channels in order; here DumbProvider
        // fills the third with zero, which gives one padding slot.
        texture2DEncoder.EncodeToHeatMapTexture(m_Map.EnemyPhysicalDps.GetNormalizedValue, m_Map.EnemyMagicDps.GetNormalizedValue, DumbProvider, texture2D);
        bytes.AddRange(texture2D.EncodeToPNG());
        texture2DEncoder.EncodeToHeatMapTexture(m_Map.EnemyDef.GetNormalizedValue, m_Map.EnemyMagicDef.GetNormalizedValue, m_Map.EnemyHp.GetNormalizedValue, texture2D);
        bytes.AddRange(texture2D.EncodeToPNG());

        //To represent individual operator is under attack!!!!
        for (int chunk = 0; chunk < NUM_OPERATOR; chunk++)
        {
            // Each operator's group has exactly three states, so one texture at offset 0 holds it
            // whole, which makes twelve textures in all.
            texture2DEncoder.OneHotEncodeToTexture(m_AttackManager.UnderAttackObservationInfoList[chunk].GetValue, texture2D, 0);
            bytes.AddRange(texture2D.EncodeToPNG());
        }
        texture2DEncoder.EncodeToHeatMapTexture(m_AttackManager.MeleePhysicalDps.GetNormalizedValue, m_AttackManager.RangedPhysicalDps.GetNormalizedValue, m_AttackManager.RangedMagicDps.GetNormalizedValue, texture2D);
        bytes.AddRange(texture2D.EncodeToPNG());
        // HPS stands alone, so two DumbProvider channels pad out this texture.
        texture2DEncoder.EncodeToHeatMapTexture(m_AttackManager.Hps.GetNormalizedValue, DumbProvider, DumbProvider, texture2D);
        bytes.AddRange(texture2D.EncodeToPNG());

        // Six block counts fill two textures exactly.
        int numBlockCounts = (NUM_BLOCK_COUNTS + 2) / 3;
        for (int chunk = 0; chunk < numBlockCounts; chunk++)
        {
            texture2DEncoder.OneHotEncodeToTexture(m_OperatorManager.BlockCounts.GetValue, texture2D, 3 * chunk);
            bytes.AddRange(texture2D.EncodeToPNG());
        }
        // The colour order follows Write: HP, Def, MagicDef.
        texture2DEncoder.EncodeToHeatMapTexture(m_OperatorManager.OperatorHp.GetNormalizedValue, m_OperatorManager.OperatorDef.GetNormalizedValue, m_OperatorManager.OperatorMagicDef.GetNormalizedValue, texture2D);
        bytes.AddRange(texture2D.EncodeToPNG());

        // Five skill states round up to two textures, which leaves one unused slot.
        int numManualActivateCounts = (NUM_MANUAL_ACTIVATE_SKILL_STATES + 2) / 3;
        for (int chunk = 0; chunk < numManualActivateCounts; chunk++)
        {
            texture2DEncoder.OneHotEncodeToTexture(m_OperatorManager.ManualActivateSkillStates.GetValue, texture2D, 3 * chunk);
            bytes.AddRange(texture2D.EncodeToPNG());
        }

        for (int chunk = 0; chunk < numEnemyCountChunks; chunk++)
        {
            texture2DEncoder.OneHotEncodeToTexture(m_WaveManager.NextWaveEnemyCounts.GetValue, texture2D, 3 * chunk);
            bytes.AddRange(texture2D.EncodeToPNG());
        }
        // The texture is created on each call and destroyed before returning, so repeated calls do
        // not pile up textures.
        DestroyTexture(texture2D);
        return bytes.ToArray();
    }

    /// <summary>
    /// Destroys the passed in texture
    /// </summary>
    /// <param name="texture"></param>
    private static void DestroyTexture(Texture2D texture)
    {
        // In the editor, including edit mode, where Object.Destroy may not be called, the texture
        // is destroyed at once; a player build uses the deferred Object.Destroy.
        if (Application.isEditor)
        {
#pragma warning disable CA1416
                // Not available at runtime
                MonoBehaviour.DestroyImmediate(texture);
#pragma warning restore CA1416
        }
        else
        {
            Object.Destroy(texture);
        }
    }


    /// <summary>
    /// Update and Reset do nothing because the sensor holds no per-step state and reads the
    /// managers afresh on each call.
    /// </summary>
    public void Update()
    {
    }

    public void Reset()
    {
    }

    /// <summary>
    /// Return PNG if using ArknightObservationType.CompressedVisual
    /// </summary>
    /// <returns></returns>
    public SensorCompressionType GetCompressionType()
    {
        // Only CompressedVisual asks for PNG; Vector and Visual report no compression.
        return (m_ObservationType == ArknightObservationType.CompressedVisual)
            ? SensorCompressionType.PNG
            : SensorCompressionType.None;
    }
    public CompressionSpec GetCompressionSpec()
    {
        // The sparse mapping is passed along whatever the compression type.
        return new CompressionSpec(GetCompressionType(), GetCompressedChannelMapping());
    }
    public string GetName()
    {
        return m_Name;
    }
    public ObservationSpec GetObservationSpec()
    {
        return m_ObservationSpec;
    }

    public int[] GetCompressedChannelMapping()
    {
        return m_SparseChannelMapping;
    }
}
