/*
 * Advances every active enemy, across all enemy-type key lists, by one frame: it moves, attacks,
 * and then has its body integrated over the elapsed seconds of gameTimeAsync. A cancelled frame
 * skips all of this.
 */
using Microsoft.Xna.Framework;
using ValtaRa.Threading;
using ValtaRa.Gameplay;

namespace ValtaRa
{
    public class EnemyUpdateAsync : UpdateAsyncTask
    {
        protected override void DoWork(bool isCancelled)
        {
            if (!isCancelled)
            {
                for (int modelCategory = 0; modelCategory < GameplayDefinitions.EnemyMaxCounts.Length; ++modelCategory)
                {
                    foreach (int key in DataMgr.EnemyKeys[modelCategory])
                    {
                        if (DataMgr.Entities[key].State == DrawState.Active)
                        {
                            DataMgr.Entities[key].Move(gameTimeAsync);
                            DataMgr.Entities[key].Attack(gameTimeAsync);
                            DataMgr.Bodies[key].Integrate((float)gameTimeAsync.ElapsedGameTime.TotalSeconds);
                        }
                    }
                }
            }
        }
    }
}
