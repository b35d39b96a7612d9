/*
 * Scores how a value moved relative to the closed range from low to high. The score is positive
 * when the value moves toward or into the range, negative when it moves away, and zero while it
 * stays inside. The method also reports whether the new value lies in the range.
 */
using UnityEngine;

namespace Utils
{
    public class GeneratorUtil : Singleton<GeneratorUtil>
    {
        /// <param name="newVal">new value.</param>
        /// <param name="oldVal">old value.</param>
        /// <param name="low">lower bound of the (closed) range.</param>
        /// <param name="high">upper bound of the (closed) range.</param>
        /// <returns>The reward number and whether the changed value is in the range.</returns>
        public (int reward, bool isChangedInRange) GetRangeReward(int newVal, int oldVal, int low, int high)
        {
            bool isInRange = false;
            if (newVal >= low && newVal <= high && oldVal >= low && oldVal <= high)
            {
                return (0, true);
            }
            else if (oldVal <= high && newVal <= high)
            {
                // Both values are at or below high, so only the distance under low counts; with
                // range 5 to 10, old 2 and new 4 give 4 - 2 = 2.
                int reward = Mathf.Min(newVal, low) - Mathf.Min(oldVal, low);
                if (newVal >= low) { isInRange = true; }
                return (reward, isInRange);
            }
            else if (oldVal >= low && newVal >= low)
            {
                int reward = Mathf.Max(oldVal, high) - Mathf.Max(newVal, high);
                if (newVal <= high) { isInRange = true; }
                return (reward, isInRange);
            }
            else if (newVal > high && oldVal < low)
            {
                // This case is a jump from below the range to above it; with range 5 to 10, old 2
                // and new 12 give -2 + -3 = -5.
                int reward = high - newVal + oldVal - low;
                return (reward, false);
            }
            else if (newVal < low && oldVal > high)
            {
                int reward = high - oldVal + newVal - low;
                return (reward, false);
            }

            Debug.LogWarning($"RewardException: new value: {newVal}, old value: {oldVal}, low: {low}, high: {high}");
            return (0, false);
        }
    }
}
