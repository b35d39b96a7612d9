/// <summary>
/// Stats for one enemy type. The constructor converts the integer attack type to EnemyAttackType
/// and derives DPS once from ATK and the attack interval.
/// </summary>
public struct EnemyInfo
{
    string m_EnemyCode;
    public EnemyAttackType AttackType;
    public string PrefabName;
    public int HP;
    private int m_Recovery;
    public int ATK;
    public float AttackInterval;
    public int DEF;
    public int MagicDEF;
    public float Speed;
    public float Y;
    public bool IsMagicAttack;

    public float DPS;
    //근거리 원거리 특수

    public EnemyInfo(string enemyCode, string prefabName, int hp, int recovery, int atk, float atkTime, int def, int magDef, float speed, float y, int attackType, bool isMagicAttack)
    {
        m_EnemyCode = enemyCode;
        PrefabName = prefabName;
        HP = hp;
        m_Recovery = recovery;
        ATK = atk;
        AttackInterval = atkTime;
        DEF = def;
        MagicDEF = magDef;
        Speed = speed;
        Y = y;
        AttackType = (EnemyAttackType)attackType;
        IsMagicAttack = isMagicAttack;
        // ATK 200 with interval 2 gives DPS 100; an interval of 0 gives infinity.
        DPS = ATK / AttackInterval;
    }
}
