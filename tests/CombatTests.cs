/*
 * Drives the game on level "test" through its public handlers and checks the results. Each test
 * starts a scene with start; drag and place replay a card's drag handlers, the block's drop
 * handler and a facing arrow's pointer handlers, stepping EngineLoop one frame where a frame would
 * pass. Time then advances with EngineLoop.Run, for fixed seconds or until a predicate returns
 * true, and state is read back through the scene's GameManager. Most tests end by asserting
 * EngineLoop.Exceptions is empty, so an exception raised during an update fails the test even when
 * every state check passes.
 */
using System.Collections.Generic;
using System.Linq;
using OperatorComponents;
using UnityEngine;
using Xunit;

/// <summary>
/// Combat and play by hand on level "test": the tests call the public handlers in the order Unity's
/// EventTrigger would, with a frame between them.
/// </summary>
public class CombatTests
{
    // Card indices of the team in OperatorsListStandBy.csv.
    const int VANILLA = 0, CARDIGAN = 3, KROOS = 5, STEWARD = 8, ANSEL = 10;

    static SceneBuilder start()
    {
        // The configure callback sets TimeBetweenDecisionsAtInference to 1e9 seconds, far beyond
        // any run in these tests, before the map HP is raised.
        var scene = TestScene.Start(configure: s => s.AgentComponent.TimeBetweenDecisionsAtInference = 1e9f);
        // Leaked enemies must not end the round while a test watches its operators.
        scene.GameManager.MapManager.Map.CurrentMapHP = 1000;
        return scene;
    }

    static GameUIManager ui(SceneBuilder scene) => scene.GameManager.GameUIManager;
    static OperatorManager operators(SceneBuilder scene) => scene.GameManager.OperatorManager;
    static Block block(SceneBuilder scene, string index) => scene.GameManager.MapManager.Map.BlockIndexToBlockMap[index];
    /// <summary>
    /// Prefabs instantiated under the canvas carry Unity's "(Clone)" suffix, so callers pass the
    /// bare prefab name, such as "OperatorOption_UI".
    /// </summary>
    static T uiObject<T>(SceneBuilder scene, string name) => ui(scene).Canvas.transform.Find(name + "(Clone)").GetComponent<T>();

    /// <summary>
    /// Begin drag, drag, drop on the block, end drag; returns the facing selector if one opened.
    /// </summary>
    static SelectTowardComponent drag(SceneBuilder scene, int cardIndex, string blockIndex)
    {
        var card = ui(scene).OperatorCardComponentList[cardIndex];
        card.OnBeginDrag();
        // A frame passes after the begin drag and again after the end drag; the drop reaches the
        // block before the end drag, the order Unity's event system uses.
        EngineLoop.Step();
        card.OnDrag();
        block(scene, blockIndex).BlockComponent.OnDrop();
        card.OnEndDrag();
        EngineLoop.Step();
        // The null-conditional call returns null when no selector was instantiated, which is how
        // the refusal test sees a drop that was turned down.
        return ui(scene).Canvas.transform.Find("SelectToward_UI(Clone)")?.GetComponent<SelectTowardComponent>();
    }

    static OperatorComponent place(SceneBuilder scene, int cardIndex, string blockIndex, Toward toward)
    {
        // Only for drops that open a selector: a refused drop makes drag return null and this line
        // throws, and First throws if no arrow has the given facing. The arrow is hovered before
        // it is clicked, as a pointer would be.
        var arrow = drag(scene, cardIndex, blockIndex).ArrowComponents.First(a => a.Toward == toward);
        arrow.OnPointerEnter();
        arrow.OnPointerClick();
        EngineLoop.Step();
        // The new operator is taken to be the last entry of DroppedOperatorList.
        return operators(scene).DroppedOperatorList.Last();
    }

    /// <summary>
    /// Runs at most 30 seconds but stops in the frame the current cost reaches the card's CostInt,
    /// so a test continues as soon as it can afford the card.
    /// </summary>
    static void waitForCost(SceneBuilder scene, int cardIndex) =>
        EngineLoop.Run(30, () => ui(scene).CostComponent.GetCurrentCost() >= ui(scene).OperatorCardComponentList[cardIndex].CostInt);

    [Fact]
    public void DraggingACardOntoABlockAndPickingAFacingPlacesTheOperator()
    {
        var scene = start();
        var vanillaCard = ui(scene).OperatorCardComponentList[VANILLA];
        var vanilla = place(scene, VANILLA, "D4", Toward.Right);

        Assert.IsType<VanillaComponent>(vanilla);
        Assert.Equal(("D4", Toward.Right), (vanilla.Operator.Index, vanilla.Operator.Toward));
        Assert.True(vanilla.IsDropped && block(scene, "D4").HaveOperator && vanillaCard.IsDropped);
        Assert.Equal("COST:1", ui(scene).CostComponent.CostText.text);
        Assert.DoesNotContain(VANILLA, ui(scene).AvailableOperatorCardIndexSet);

        // The cost refills one a second; a high operator then goes on high ground.
        waitForCost(scene, KROOS);
        var kroos = place(scene, KROOS, "C4", Toward.Up);
        Assert.Equal(new[] { vanilla, kroos }, operators(scene).DroppedOperatorList);
        // waitForCost returned in the frame the cost reached Kroos's 7, and placing Kroos spends
        // all of it, so nothing is left.
        Assert.Equal(0, ui(scene).CostComponent.GetCurrentCost());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ACardIsRefusedUntilTheCostCoversIt()
    {
        var scene = start();
        place(scene, VANILLA, "D4", Toward.Right);
        var kroosCard = ui(scene).OperatorCardComponentList[KROOS];
        // 1 cost left and Kroos costs 7: the card takes no pointer events, so it cannot be dragged.
        Assert.False(kroosCard.GetComponent<CanvasGroup>().blocksRaycasts);
        Assert.DoesNotContain(KROOS, ui(scene).AvailableOperatorCardIndexSet);
        // From the 1 left after Vanilla, refilling one a second, Kroos's 7 takes 6 seconds: 5
        // seconds fall short and another 1.1 crosses it.
        EngineLoop.Run(5);
        Assert.DoesNotContain(KROOS, ui(scene).AvailableOperatorCardIndexSet);
        EngineLoop.Run(1.1f);
        Assert.True(kroosCard.GetComponent<CanvasGroup>().blocksRaycasts);
        Assert.Contains(KROOS, ui(scene).AvailableOperatorCardIndexSet);
    }

    [Fact]
    public void ADropWhereTheOperatorCannotStandOrACancelledFacingCostsNothing()
    {
        var scene = start();
        // A high operator on a low block, and a low one on high ground: no facing selector opens.
        Assert.Null(drag(scene, KROOS, "D4"));
        Assert.Null(drag(scene, VANILLA, "C4"));
        // Kroos on high ground C4 is accepted, so this drag opens the selector; hovering then
        // clicking its cancel button withdraws the drop.
        var selector = drag(scene, KROOS, "C4");
        selector.CancelDropOperatorButtonComponent.OnPointerEnter();
        selector.CancelDropOperatorButtonComponent.OnPointerClick();
        EngineLoop.Step();
        Assert.Empty(operators(scene).DroppedOperatorList);
        Assert.Empty(EngineLoop.Exceptions);
        // Cost still at 10 shows that neither the refused drops nor the cancelled facing spent
        // any.
        Assert.Equal(10, ui(scene).CostComponent.GetCurrentCost());
        Assert.Contains(KROOS, ui(scene).AvailableOperatorCardIndexSet);
        Assert.Contains(VANILLA, ui(scene).AvailableOperatorCardIndexSet);
    }

    [Fact]
    public void RetreatFromTheOptionPanelTakesTheOperatorOffAndCoolsItsCardDown()
    {
        var scene = start();
        var vanilla = place(scene, VANILLA, "D4", Toward.Right);
        // Clicking the placed operator opens its option panel, found a frame later under the
        // canvas by prefab name.
        vanilla.OnPointerClick();
        EngineLoop.Step();
        var option = uiObject<OperatorOptionComponent>(scene, "OperatorOption_UI");
        option.OnPointerEnterEscape();
        option.OnPointerClickEscape();
        EngineLoop.Step();
        Assert.Empty(EngineLoop.Exceptions);
        Assert.False(block(scene, "D4").HaveOperator || ui(scene).IsOperatorOptionOn);
        var card = ui(scene).OperatorCardComponentList[VANILLA];
        Assert.True(card.IsCDing);
        // The cooldown text counts whole seconds: 70 at the retreat, and 30 seconds later 70 - 30
        // = 40.
        Assert.Equal("70", card.Time.text);
        EngineLoop.Run(30);
        Assert.DoesNotContain(VANILLA, ui(scene).AvailableOperatorCardIndexSet);
        Assert.Equal("40", card.Time.text);
        // The round ends before the 70 s are over, and the next round hands the card back.
        EngineLoop.Run(60, () => scene.GameManager.EpisodeCount > 0);
        Assert.False(card.IsCDing);
        Assert.Contains(VANILLA, ui(scene).AvailableOperatorCardIndexSet);
    }

    static ManualActivateSkillState skillState(SceneBuilder scene, OperatorComponent o)
    {
        // The manual skill states sit in a two-dimensional array indexed by the row and column of
        // the operator's block; GetValue reads it as object, hence the cast.
        var (row, col) = scene.GameManager.MapManager.Map.GetRowCol(o.Operator.Index);
        return (ManualActivateSkillState)operators(scene).ManualActivateSkillStates.GetValue(row, col);
    }

    [Fact]
    public void AManualSkillChargesAndFiresOnItsIconClick()
    {
        var scene = start();
        var vanilla = place(scene, VANILLA, "D4", Toward.Right);
        var skill = (IManualActivateSkill)vanilla;
        Assert.Equal(ManualActivateSkillState.CoolingDown, skillState(scene, vanilla));
        // A click before the skill is charged starts nothing.
        skill.OnSkillIconClick();
        Assert.False(((IContinuousSkill)vanilla).IsSkillActivating);
        // Vanilla's charge starts at 3 of 23 s.
        EngineLoop.Run(19.5f);
        Assert.False(skill.IsSkillIconEnabled);
        // From 3 of 23 seconds, 19.5 more reach 22.5, still short; another 0.6 reaches 23.1, past
        // the full charge.
        EngineLoop.Run(0.6f);
        Assert.True(skill.IsSkillIconEnabled);
        Assert.Equal(ManualActivateSkillState.Ready, skillState(scene, vanilla));

        int cost = ui(scene).CostComponent.GetCurrentCost();
        skill.OnSkillIconClick();
        // Its skill hands back 6 cost at once and lasts 10 s.
        Assert.Equal(cost + 6, ui(scene).CostComponent.GetCurrentCost());
        Assert.True(((IContinuousSkill)vanilla).IsSkillActivating);
        Assert.Equal(ManualActivateSkillState.Activated, skillState(scene, vanilla));
        // 10.1 seconds passes the 10-second duration, after which the skill is back to cooling
        // down.
        EngineLoop.Run(10.1f);
        Assert.False(((IContinuousSkill)vanilla).IsSkillActivating);
        Assert.Equal(ManualActivateSkillState.CoolingDown, skillState(scene, vanilla));
    }

    [Fact]
    public void AnAutomaticSkillFiresOnEveryFourthAttack()
    {
        var scene = start();
        place(scene, VANILLA, "D4", Toward.Right);
        // Both hit the enemies Vanilla blocks on D4.
        waitForCost(scene, STEWARD);
        var steward = (IAttackGainSkillPoint)place(scene, STEWARD, "E4", Toward.Down);
        waitForCost(scene, KROOS);
        var kroos = (IAttackGainSkillPoint)place(scene, KROOS, "C4", Toward.Up);
        Assert.Equal(3, steward.CurrentSkillPoint);
        var seen = new[] { steward, kroos }.ToDictionary(o => o, o => new List<float> { o.CurrentSkillPoint });
        // The predicate always returns false, so the run lasts the full 18 seconds while each
        // operator's history gains an entry whenever its points change.
        EngineLoop.Run(18, () =>
        {
            foreach (var pair in seen)
                if (pair.Value.Last() != pair.Key.CurrentSkillPoint) pair.Value.Add(pair.Key.CurrentSkillPoint);
            return false;
        });
        Assert.Empty(EngineLoop.Exceptions);
        // Points run 1, 2, 3; the fourth attack is the skill attack and starts again at 0.
        foreach (var points in seen.Values)
            Assert.Contains("3,0", string.Join(",", points));
    }

    [Fact]
    public void EnemiesAreBlockedAttackAndAreKilled()
    {
        var scene = start();
        var cardigan = (MeleeAttacker)place(scene, CARDIGAN, "D4", Toward.Right);
        // CaptureLog returns the text logged during the 8.5 seconds, which the kill count below is
        // read from.
        string log = TestScene.CaptureLog(() => EngineLoop.Run(8.5f));
        var enemies = scene.GameManager.EnemyManager.EnemyInGameList;
        // Cardigan blocks two soldiers on D4; they hit back, and the drone flies past on row B.
        Assert.Equal(2, cardigan.BlockingEnemyList.Count);
        Assert.All(cardigan.BlockingEnemyList, e => Assert.True(e is MeleeFloorEnemy && e.IBlockableEnemy.IsBlocked && e.CurrentIndex == "D4"));
        Assert.Contains(enemies, e => e is DroneEnemy && e.IBlockableEnemy == null);
        Assert.True(cardigan.Operator.GetCurrentHp() < cardigan.Operator.GetMaxHp());
        // The counter counts the killed enemies and those that reached the end.
        int kills = log.Split('\n').Count(line => line.Trim() == "MyLog-Episode-0-5");
        // Leaks are read as the HP lost from the 1000 that start set, so each leak is taken to
        // cost 1 HP.
        int leaks = 1000 - scene.GameManager.MapManager.Map.CurrentMapHP;
        Assert.Equal((1, 1), (kills, leaks));
        // One kill plus one leak gives the counter's 2 of 10.
        Assert.Equal("2/10", ui(scene).EnemiesCounter.text);
        // An archer on its way shoots the nearest operator.
        Assert.Contains(enemies, e => e is RangedFloorEnemy r && r.TargetOperatorComponent == cardigan);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AnOperatorWithoutHpLeavesTheMapAndFreesWhomItBlocked()
    {
        var scene = start();
        var vanilla = (MeleeAttacker)place(scene, VANILLA, "D4", Toward.Right);
        EngineLoop.Run(7);
        var blocked = vanilla.BlockingEnemyList.ToList();
        Assert.Equal(2, blocked.Count);
        // The same call a blocked soldier makes, with a hit above the operator's HP.
        Assert.Equal(-1, vanilla.Damage(1e6f, false));
        // One frame is enough for the removal to take effect on the list, the block, the card and
        // the enemies it held.
        EngineLoop.Step();
        Assert.Empty(operators(scene).DroppedOperatorList);
        Assert.False(block(scene, "D4").HaveOperator);
        Assert.True(ui(scene).OperatorCardComponentList[VANILLA].IsCDing);
        Assert.All(blocked, e => Assert.False(e.IBlockableEnemy.IsBlocked));
        // Two seconds later the freed enemies have walked on past D4.
        EngineLoop.Run(2);
        Assert.All(blocked, e => Assert.NotEqual("D4", e.CurrentIndex));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AHealerHealsTheOperatorsInItsArea()
    {
        var scene = start();
        var vanilla = place(scene, VANILLA, "D4", Toward.Right);
        waitForCost(scene, ANSEL);
        // Vanilla has already lost HP while the test waited for Ansel's cost, so there is
        // something to heal.
        Assert.True(vanilla.Operator.GetCurrentHp() < vanilla.Operator.GetMaxHp());
        var ansel = (Healer)place(scene, ANSEL, "C4", Toward.Up);
        // Placing Ansel on C4 registers it in Vanilla's HealerOperatorList, so D4 lies in its
        // area.
        Assert.Contains(ansel, vanilla.HealerOperatorList);
        EngineLoop.Run(0.6f);
        Assert.Equal(vanilla.Operator.GetMaxHp(), vanilla.Operator.GetCurrentHp());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TheShockDeviceStrikesTheEnemiesAroundItOnceActivated()
    {
        var scene = start();
        // A4's block component is cast to the device, so this throws if level "test" puts anything
        // else there.
        var device = (ShockDeviceComponent)block(scene, "A4").BlockComponent;
        var map = scene.GameManager.MapManager.Map;
        // Cancel first: nothing happens.
        device.OnPointerClick();
        EngineLoop.Step();
        // The panel opened by the first click is dismissed through its cancel handler without
        // activating the device.
        uiObject<BlockOptionComponent>(scene, "BlockOption_UI").OnPointerClickCancel();
        Assert.False(ui(scene).IsBlockOptionOn);
        // The drone comes along row B, into the device's reach.
        EngineLoop.Run(10, () => map.BlockIndexToEnemyComponentListMap["B4"].Count > 0);
        // The enemies on B3, B4 and B5 are collected before activation; the assertion below
        // expects every one of them to be removed by it.
        var struck = new[] { "B3", "B4", "B5" }.SelectMany(i => map.BlockIndexToEnemyComponentListMap[i]).ToList();
        Assert.Contains(struck, e => e is DroneEnemy);
        device.OnPointerClick();
        EngineLoop.Step();
        var option = uiObject<BlockOptionComponent>(scene, "BlockOption_UI");
        option.OnPointerEnterActive();
        option.OnPointerClickActive();
        EngineLoop.Step();
        Assert.False(ui(scene).IsBlockOptionOn);
        Assert.All(struck, e => Assert.DoesNotContain(e, scene.GameManager.EnemyManager.EnemyInGameList));
        // After activation the effect object is shown and the child named Device is gone from the
        // block.
        Assert.True(device.Effect.activeSelf);
        Assert.Null(device.transform.Find("Device"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ThePerspectiveSwitchMovesTheCameraToTheTopViewAndBack()
    {
        var view = start().PerspectiveSwitch;
        var camera = Camera.main.transform;
        // The first switch goes to the top view at 90 degrees pitch, the second back to the middle
        // view at 65 degrees; each gets 3 seconds to settle.
        foreach (var (position, angle) in new[] { (view.upViewPos, 90), (view.midViewPos, 65) })
        {
            view.swithFlag();
            EngineLoop.Run(3);
            Assert.True(Vector3.Distance(camera.position, position) <= 0.35f);
            // For unit quaternions the dot is the cosine of half the angle between them, so above
            // 0.9999 means within about 1.6 degrees.
            Assert.True(Quaternion.Dot(camera.rotation, Quaternion.Euler(angle, 0, 0)) > 0.9999f);
        }
    }

    [Fact]
    public void TheAgentTestComponentsDebugCallsActOnTheRunningGame()
    {
        var scene = start();
        var test = scene.AgentTestComponent;
        test.BlockIndex = "D4";
        test.OperatorInTeamIndex = CARDIGAN;
        test.Toward = Toward.Right;
        string log = TestScene.CaptureLog(() =>
        {
            // Right after the first enemy comes in, so the drop's attack check meets it.
            EngineLoop.Run(2, () => scene.GameManager.EnemyManager.EnemyInGameList.Count > 0);
            // In this order the first skill call comes before any charge and gives INVALID SKILL,
            // the one after 18.1 seconds gives VALID SKILL, and the second retreat finds D4 empty
            // and gives INVALID RETREAT.
            test.DropOperatorTest();
            test.ActivateSkillTest();
            EngineLoop.Run(18.1f);
            test.PrintEnemyHp();
            test.ActivateSkillTest();
            test.RetreatOperatorTest();
            test.RetreatOperatorTest();
        });
        // Each line need only appear somewhere in the log; the enemy HP line is matched by its
        // text up to VALUE.
        foreach (var line in new[] { "T: VALID DROP", "T: INVALID SKILL", "T: VALID SKILL", "INDEX: D4, VALUE: ", "T: VALID RETREAT", "T: INVALID RETREAT" })
            Assert.Contains(line, log);
        Assert.Empty(operators(scene).DroppedOperatorList);
        Assert.Empty(EngineLoop.Exceptions);

        // With the map at 1 HP, ResetGame must restore it to MaxMapHP and clear the enemies at
        // once, without a frame in between.
        scene.GameManager.MapManager.Map.CurrentMapHP = 1;
        test.ResetGame();
        Assert.Equal(scene.GameManager.MapManager.Map.MaxMapHP, scene.GameManager.MapManager.Map.CurrentMapHP);
        Assert.Empty(scene.GameManager.EnemyManager.EnemyInGameList);
    }

    /// <summary>
    /// Each operator with a manual skill: once charged its icon lights and the skill fires on the
    /// click; a continuous skill ends after its duration.
    /// </summary>
    [Fact]
    public void EveryManualSkillChargesFiresAndEnds()
    {
        // Each entry pairs a card index with a block: indices 6, 7 and 11 go on high ground C4,
        // the others on D4; a new scene is started for every entry.
        foreach (var (card, blockIndex) in new[] { (1, "D4"), (2, "D4"), (3, "D4"), (4, "D4"), (6, "C4"), (7, "C4"), (11, "C4") })
        {
            var scene = start();
            var o = place(scene, card, blockIndex, Toward.Up);
            var skill = (IManualActivateSkill)o;
            ((IAutoGainSkillPoint)o).TimeSpend = skill.SkillCost - 0.5f;
            EngineLoop.Run(0.6f);
            Assert.True(skill.IsSkillIconEnabled, o.name);
            Assert.Equal(ManualActivateSkillState.Ready, skillState(scene, o));
            int def = o.Operator.OperatorInfo.VarOperatorInfo.DEF;
            skill.OnSkillIconClick();
            Assert.False(skill.IsSkillIconEnabled);
            if (o is IContinuousSkill continuous)
            {
                Assert.Equal(ManualActivateSkillState.Activated, skillState(scene, o));
                // Beagle's skill raises DEF by 30 percent, rounded: a DEF of 100 would read 130.
                if (o is BeagleComponent) Assert.Equal(Mathf.RoundToInt(def * 1.3f), o.Operator.OperatorInfo.VarOperatorInfo.DEF);
                EngineLoop.Run(continuous.SkillDuration + 0.1f);
                Assert.False(continuous.IsSkillActivating);
                // After the duration, DEF is back to the value read before the click.
                Assert.Equal(def, o.Operator.OperatorInfo.VarOperatorInfo.DEF);
            }
            Assert.Equal(ManualActivateSkillState.CoolingDown, skillState(scene, o));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    [Fact]
    public void AnEnemyRemovedByTheGameOverDoesNotHitTheNextRound()
    {
        var scene = start();
        var map = scene.GameManager.MapManager.Map;
        map.CurrentMapHP = 1;
        // Two enemies on the same route reach the end in the same frame; the first ends the round.
        scene.GameManager.EnemyManager.InstantiateEnemy("01", new WaveInfo("01", 1, 0, 0, 0, "D7-D8").Route, 0);
        scene.GameManager.EnemyManager.InstantiateEnemy("01", new WaveInfo("01", 1, 0, 0, 0, "D7-D8").Route, 0);
        EngineLoop.Run(30, () => scene.GameManager.EpisodeCount > 0);
        // Full HP after the reset shows the second enemy, removed by the game over, took nothing
        // from the new round.
        Assert.Equal(map.MaxMapHP, map.CurrentMapHP);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// Spawns an enemy on a route the way a wave does, after the waves were cleared.
    /// </summary>
    static EnemyComponent spawn(SceneBuilder scene, string enemyCode, string route)
    {
        // The enemy is expected in EnemyInGameList within the frame stepped here, and the list's
        // last entry is returned as the new enemy.
        scene.GameManager.EnemyManager.InstantiateEnemy(enemyCode, new WaveInfo(enemyCode, 1, 0, 0, 0, route).Route, 0);
        EngineLoop.Step();
        return scene.GameManager.EnemyManager.EnemyInGameList.Last();
    }

    [Fact]
    public void ADazedEnemyStandsStillAndKeepsToItsRouteAfterAStay()
    {
        var scene = start();
        // The reset comes before spawn, whose summary expects the waves to be cleared, so the
        // list's last enemy is the spawned one.
        Timer.Instance.onResetGame(false);
        var soldier = spawn(scene, "01", "D1-D3:1-B3-B8");
        EngineLoop.Run(0.5f);
        var position = soldier.transform.position;
        soldier.OnDaze(0.5f);
        EngineLoop.Run(0.4f);
        // Dazed for 0.5 seconds, the soldier has not moved when checked 0.4 seconds in.
        Assert.Equal(position, soldier.transform.position);
        // Dazed while it waits on D3, and the daze ends before the stay: it still turns up to B3.
        EngineLoop.Run(10, () => soldier.CurrentIndex == "D3");
        EngineLoop.Run(0.5f);
        soldier.OnDaze(0.2f);
        var cells = new List<string>();
        // The predicate always returns false, so the run lasts 4 seconds while each new cell the
        // soldier enters is appended once.
        EngineLoop.Run(4, () => { if (cells.LastOrDefault() != soldier.CurrentIndex) cells.Add(soldier.CurrentIndex); return false; });
        Assert.Equal(new[] { "D3", "C3", "B3", "B4" }, cells.Take(4));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void BlockedEnemiesHitOncePerIntervalAndAShotAtARetreatedOperatorMisses()
    {
        var scene = start();
        Timer.Instance.onResetGame(false);
        var cardigan = place(scene, CARDIGAN, "D4", Toward.Right);
        var soldier = spawn(scene, "01", "D1-D8");
        var archer = spawn(scene, "B1", "D1-D8");
        EngineLoop.Run(10, () => soldier.IBlockableEnemy.IsBlocked && archer.IBlockableEnemy.IsBlocked);
        // What every drop and retreat does: the blocked enemies are checked again.
        scene.GameManager.EnemyManager.BlockCheck();
        // Soldier hits take 9 HP of Cardigan, archer hits 7.5.
        var hits = new List<(float time, float damage)>();
        float hp = cardigan.Operator.GetCurrentHp();
        // Each frame in which Cardigan's HP falls records the time and the HP lost; the predicate
        // returns false so the run lasts the full 4 seconds.
        EngineLoop.Run(4, () =>
        {
            if (cardigan.Operator.GetCurrentHp() < hp) hits.Add((Time.time, hp - cardigan.Operator.GetCurrentHp()));
            hp = cardigan.Operator.GetCurrentHp();
            return false;
        });
        foreach (var (damage, interval) in new[] { (9f, 2f), (7.5f, 2.5f) })
        {
            var times = hits.Where(h => h.damage == damage).Select(h => h.time).ToList();
            Assert.NotEmpty(times);
            // Consecutive hits of one kind must lie at least the interval apart, less 0.05 seconds
            // for frame timing: 2 s for the soldier, 2.5 s for the archer.
            for (int i = 1; i < times.Count; i++)
                Assert.True(times[i] - times[i - 1] > interval - 0.05f, $"{damage}: {string.Join(",", times)}");
        }

        // An archer aims at Kroos, which retreats before the shot lands.
        waitForCost(scene, KROOS);
        var kroos = place(scene, KROOS, "C2", Toward.Up);
        var archer2 = (RangedFloorEnemy)spawn(scene, "B1", "D1-D8");
        // Waits until the second archer is attacking with Kroos as its target, then retreats Kroos
        // directly through OperatorOut before the shot lands.
        EngineLoop.Run(10, () => archer2.IsAttacking && archer2.TargetOperatorComponent == kroos);
        operators(scene).OperatorOut(kroos);
        EngineLoop.Run(0.5f);
        // Kroos's full HP half a second later shows the shot in flight did no damage.
        Assert.Equal(kroos.Operator.GetMaxHp(), kroos.Operator.GetCurrentHp());
        Assert.Empty(EngineLoop.Exceptions);
    }
}
