/*
 * Three implicitly numbered condition kinds, valued 0, 1 and 2.
 */
namespace ValtaRa.Gameplay
{
    internal enum WaveConditionType
    {
        Time,
        RemainingEnemies,
        /// <summary>
        /// Null is 2, so default(WaveConditionType) is Time.
        /// </summary>
        Null
    }
}
