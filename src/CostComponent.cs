/*
 * Tracks deployment cost. Init sets the starting value and schedules IncreaseCost, which adds one
 * per second up to the maximum and reschedules itself each time. DropOperator spends cost, and
 * both paths refresh the text and the drop UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class CostComponent : MonoBehaviour
{
    public Text CostText;
    public Slider CostBar;
    public GameUIManager gameUIManager;
    private int m_currentCost;
    private int m_maxCost;

    public void Init(int startCost, int maxCost, bool isGenerateLevel = false)
    {
        CostText.text = "COST:" + startCost;
        m_currentCost = startCost;
        gameUIManager.TurnDroppedOperatorUiOn();
        gameUIManager.TurnDroppedOperatorUiOff(mustOff: false);

        if (!isGenerateLevel)
        {
            // Skipped when generating a level, so cost does not grow on its own until Recover
            // starts the loop.
            Invoke(nameof(IncreaseCost), 1);
        }

        m_maxCost = maxCost;
    }

    public int GetCurrentCost()
    {
        return m_currentCost;
    }

    public void AddCurrentCost(int val)
    {
        // Changes the value without refreshing CostText.
        m_currentCost += val;
    }

    private void IncreaseCost()
    {
        if (m_currentCost < m_maxCost)
        {
            CostText.text = "COST:" + (++m_currentCost);
            gameUIManager.TurnDroppedOperatorUiOn();
        }
        Invoke(nameof(IncreaseCost), 1);
    }

    public void DropOperator(int cost)
    {
        m_currentCost -= cost;
        CostText.text = "COST:" + m_currentCost;
        gameUIManager.TurnDroppedOperatorUiOff(mustOff: false);
    }

    public void OnResetGame(int startCost, int maxCost, bool isGenerateLevel)
    {
        // Stops the running chain first, so the new Init does not leave two chains each adding
        // cost every second.
        CancelInvoke(nameof(IncreaseCost));
        Init(startCost, maxCost, isGenerateLevel);
    }

    // 学習用関数：COST上限を超えて上昇しないように
    public void Recover()
    {
        Invoke(nameof(IncreaseCost), 1);
    }

    void Start()
    {

    }

    void Update()
    {
        // Invoke delays follow Time.timeScale, so GameSpeed also speeds cost gain.
        Time.timeScale = Global.GameSpeed;
        // The bar shows the fraction of the current second: 12.4 s gives 0.4.
        CostBar.value = Timer.Instance.TimeSpend - (int)Timer.Instance.TimeSpend;
    }
}
