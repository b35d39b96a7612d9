/// <summary>
/// Bounds, both inclusive, of the random waves that WaveManager.GenerateRandomWaveInfo draws; they
/// match the ranges the wave generator agent observes.
/// </summary>
public static class Constants
{
    public const int MIN_WAVE = 1;
    public const int MAX_WAVE = 25;
    public const int MIN_ENEMY_CODE = (int)EnemyCode.E_B1;
    public const int MAX_ENEMY_CODE = (int)EnemyCode.Last - 1;
    public const int MIN_ENEMY_NUM = 1;
    public const int MAX_ENEMY_NUM = 50;
    public const int MIN_WAVE_START_TIME = 1;
    public const int MAX_WAVE_START_TIME = 120;
    public const int MIN_INTERVAL_TIME = 0;
    public const int MAX_INTERVAL_TIME = 20;
}
