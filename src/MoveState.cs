/// <summary>
/// Enemy movement state: each Act compares the block under the enemy's position with its PreIndex
/// and, when they differ, reruns its attack-range check; TryTransition never changes state.
/// </summary>
public class MoveState : FSMState<EnemyStateID, EnemyTransition, EnemyComponent>
{
    public override void Act(EnemyComponent enemyComponent)
    {
        // 判断是否在下一个格子上，是的话进行攻击范围判定
        string preIndex = enemyComponent.PreIndex;
        string curIndex = enemyComponent.CurrentIndex;
        curIndex = enemyComponent.Map.GetBlockIndex(enemyComponent.transform.position);

        if (preIndex != curIndex)
        {
            enemyComponent.UnderAttackCheck();
        }
    }

    public override void TryTransition(EnemyComponent enemyComponent)
    {
    }
}
