/*
 * Four AI inversion states: two settled ones and the two transitions between them.
 */
namespace Xbox360Game2
{
    public enum AI_INVERT_STATE
    {
        AIIS_NOT_INVERTED,
        AIIS_MOVING_TO_INVERTED,
        AIIS_INVERTED,
        AIIS_MOVING_TO_NOT_INVERTED
    };
}
