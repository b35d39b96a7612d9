/*
 * A map block that, once triggered, hits every enemy standing in a fixed area with one magic
 * attack and swaps its device model for an effect. Start computes that area once from the block's
 * index facing up. A click passes the area to the block option UI, and Active does the damage.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShockDeviceComponent : BlockComponent, IInteractableBlock
{
    public GameObject Effect;
    public GameObject Device;
    private float m_Damage = 1000f;
    private float m_DazeTime = 7f;
    private bool m_IsMagicAttack = true;
    private AttackAreaInfo m_AttackAreaInfo = new AttackAreaInfo(3, 3, 3, -1);
    private HashSet<string> m_AttackArea;
    private int _cost = 10;
    private float _timeToReady = 5f;

    public int Cost
    {
        get
        {
            return _cost;
        }
        set
        {
            _cost = value;
        }
    }

    public float TimeToReady
    {
        get
        {
            return _timeToReady;
        }
        set
        {
            _timeToReady = value;
        }
    }

    protected override void Start()
    {
        Effect.SetActive(false);
        m_AttackArea = m_Map.GetAttackAreaIndexes(Block.Index, Toward.Up, m_AttackAreaInfo);
    }

    public void OnPointerClick()
    {
        m_GameUIManager.InstantiateBlockOptionUi(this, m_AttackArea);
    }

    public void Active()
    {
        foreach (string index in m_AttackArea)
        {
            // The loop walks a copy, so OnDamage can change the block's enemy list without
            // breaking the enumeration.
            foreach (EnemyComponent enemyComponent in new List<EnemyComponent>(m_Map.BlockIndexToEnemyComponentListMap[index]))
            {
                enemyComponent.OnDamage(m_Damage, 1f, m_IsMagicAttack);
            }
        }
        Effect.SetActive(true);
        Destroy(Device);
    }
}
