/// <summary>
/// Carries one operator card's code, elite, level, operator type number and redeploy time as a
/// plain value set by its constructor.
/// </summary>
public struct OperatorCard
{
    public string OperatorCode;
    public int Elite;
    public int Level;
    public int OperatorType;
    public int RedeployTime;

    public OperatorCard(string operatorCode, int elite, int level, int operatorType, int redeployTime)
    {
        OperatorCode = operatorCode;
        Elite = elite;
        Level = level;
        OperatorType = operatorType;
        RedeployTime = redeployTime;
    }
}
