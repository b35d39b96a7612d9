/*
 * Capability interfaces that operator and enemy components combine. For example, PlumeComponent
 * mixes manual-activate, continuous and time-charged skills, and StewardComponent mixes
 * auto-activate, one-shot and attack-charged skills.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IAttack
{
    List<EnemyComponent> EnemyInAttackAreaList { get; set; }
    EnemyComponent FindEnemy();
    void StartAttackEnemy();
    void DoAttackEnemy();
    void AddEnemiesInAttackArea(EnemyComponent enemyComponent);
    void RemoveEnemiesInAttackArea(EnemyComponent enemyComponent);
    Operator GetBaseOperator();
}
/// <summary>
/// In StewardComponent, OnAttack adds one point per attack and returns true on the attack that
/// completes the charge, resetting the points to 0.
/// </summary>
public interface IAttackGainSkillPoint
{
    float CurrentSkillPoint { get; set; }
    bool OnAttack();
}
public interface IAutoActivateSkill
{
    float SkillCost { get; set; }
}
/// <summary>
/// The shown implementers add Time.fixedDeltaTime in SkillUpdate, so it is meant to be called once
/// per FixedUpdate.
/// </summary>
public interface IAutoGainSkillPoint
{
    float TimeSpend { get; set; }
    void SkillUpdate();
}
public interface IBlock
{
    List<EnemyComponent> BlockingEnemyList { get; set; }
    OperatorComponent BlockCheck(EnemyComponent enemyComponent);
    void BlockingEnemyDie(EnemyComponent enemyComponent);
}
public interface IBlockableEnemy
{
    bool IsBlocked { get; set; }
    OperatorComponent BlockingOperator { get; set; }
    void BlockCheck();
    void OnBlockingOperatorDie(IAttack operatorComponent);
}
/// <summary>
/// Implementers multiply modifiers in ActivateSkill and divide them back in DeactivateSkill, so the
/// two calls must stay paired.
/// </summary>
public interface IContinuousSkill
{
    float SkillDuration { get; set; }
    bool IsSkillActivating { get; set; }
    void ActivateSkill();
    void DeactivateSkill();
}
public interface IHeal
{
    List<OperatorComponent> OperatorNeedHealList { get; set; }
    OperatorComponent FindOperator();
    void StartHealOperator();
    void DoHealOperator();
    void AddOperatorNeedHeal(OperatorComponent operatorComponent);
    void RemoveOperatorNeedHeal(OperatorComponent operatorComponent);
    Operator GetBaseOperator();
}
public interface IInteractableBlock
{
    int Cost { get; set; }
    float TimeToReady { get; set; }
    void Active();
}
/// <summary>
/// In the shown implementers, OnSkillIconClick does nothing unless the icon is enabled, and
/// enabling the icon also registers the operator as able to activate.
/// </summary>
public interface IManualActivateSkill
{
    float SkillCost { get; set; }
    bool IsSkillIconEnabled { get; set; }
    SpriteRenderer SkillIconSpriteRenderer { get; set; }
    void EnableSkillIcon();
    void DisableSkillIcon();
    void OnSkillIconClick();
}
public interface IMeleeEnemy
{
    void AttackOperator();
}
/// <summary>
/// Marks an operator whose skill fires once and then charges again.
/// </summary>
public interface IOneShotSkill
{
}
public interface IRangedEnemy
{
    Dictionary<OperatorComponent, float> OperatorDistanceDict { get; set; }
    float MinOperatorDistance { get; set; }
    bool IsAttacking { get; set; }
    OperatorComponent MinDistanceOperatorComponent { get; set; }
    OperatorComponent TargetOperatorComponent { get; set; }
    float AttackRange { get; set; }
}
