/*
 * Static, writable settings shared across the game: game speed, the largest map size, UI colors,
 * ml-agents reward values and event codes for logs. As plain static fields, any code can change
 * them at runtime and every reader sees the change.
 */
using UnityEngine;

public class Global
{
    public static float GameSpeed = 1;
    public static int MAP_MAX_WIDTH = 15;
    public static int MAP_MAX_HEIGHT = 15;

    /// <summary>
    /// Channels are written as 0 to 255 and divided by 255f because Unity's Color takes 0 to 1; the
    /// block colors use alpha 0.5 to be half transparent, and COLOR_BLOCK_EMPTY uses alpha 0.
    /// </summary>
    public static Color COLOR_ARROW_ORANGE = new Color(255 / 255f, 121 / 255f, 0 / 255f, 255 / 255f);
    public static Color COLOR_BLOCK_ORANGE = new Color(255 / 255f, 121 / 255f, 0 / 255f, 0.5f);
    public static Color COLOR_BLOCK_GREEN = new Color(31 / 255f, 255 / 255f, 133 / 255f, 0.5f);
    public static Color COLOR_BLOCK_RED = new Color(255 / 255f, 0 / 255f, 0 / 255f, 0.5f);
    public static Color COLOR_BLOCK_EMPTY = new Color(255 / 255f, 121 / 255f, 0 / 255f, 0);
    public static Color COLOR_SLOW_DOWN_BLUE = new Color(102 / 255f, 0.7f, 1, 1f);
    public static Color COLOR_WHITE = new Color(1, 1, 1, 1);
    public static Color COLOR_SKILL_BAR_GREEN = new Color(0.4f, 0.97f, 0.3f);
    public static Color COLOR_SKILL_BAR_ORANGE = new Color(0.97f, 0.54f, 0.3f);
    public static Color COLOR_SKILL_ICON_GRAY = new Color(0.33f, 0.33f, 0.33f);

    public static Color COLOR_OPERATOR_CARD_MASK_OFF = new Color(0, 0, 0, 0);
    public static Color COLOR_OPERATOR_CARD_MASK_BLACK = new Color(0, 0, 0, 0.5f);
    public static Color COLOR_OPERATOR_CARD_MASK_RED = new Color(132 / 255f, 0 / 255f, 13 / 255f, 0.5f);

    //ml-agents related

    public static float REWARD_RETREAT_IN_SHORT_TIME = 0f;
    /// <summary>
    /// Negative values are penalties, so killing an enemy gives 1 while a hit to map HP costs 10.
    /// </summary>
    public static float REWARD_TAKE_ACTION = -.5f;
    public static float REWARD_HEAL_OPERATOR = 0.05f;
    public static float REWARD_DAMAGE_ENEMY = 0.05f;
    public static float REWARD_ALIVE = 0f;
    public static float REWARD_DAMAGE_MAP_HP = -10f;
    public static float REWARD_KILL_ENEMY = 1f;
    public static float REWARD_OPERATOR_DIE = -5f;
    public static float REWARD_INVALID_ACTION = -1f;

    /// <summary>
    /// Distinct codes 0 to 6 naming the kind of log entry.
    /// </summary>
    public static int LOG_EPISODE_START = 0;
    public static int LOG_EPISODE_END = 1;
    public static int LOG_DROP_OPERATOR = 2;
    public static int LOG_RETREAT_OPERATOR = 3;
    public static int LOG_ACTIVATE_SKILL = 4;
    public static int LOG_KILL_ENEMY = 5;
    public static int LOG_MAP_HP = 6;


}
