/*
 * Three AI difficulty levels, numbered 0 to 2 in declared order.
 */
namespace Xbox360Game2
{
    public enum AI_DIFFICULTY
    {
        AI_EASY,
        AI_NORMAL,
        AI_HARD
    };
}
