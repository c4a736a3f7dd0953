/*
 * Integrates each active projectile's body over the frame's elapsed seconds and records in
 * ProjectilesFired whether any projectile was active. The flag is reset before the cancel check,
 * so a cancelled frame leaves it false.
 */
using Microsoft.Xna.Framework;
using ValtaRa.Threading;
using ValtaRa.Gameplay;

namespace ValtaRa
{
    public class ProjectileUpdateAsync : UpdateAsyncTask
    {
        protected override void DoWork(bool isCancelled)
        {
            DataMgr.ProjectilesFired = false;
            if (!isCancelled)
            {
                foreach (int key in DataMgr.ProjectileKeys)
                {
                    if (DataMgr.Entities[key].State == DrawState.Active)
                    {
                        DataMgr.ProjectilesFired = true;
                        DataMgr.Bodies[key].Integrate((float)gameTimeAsync.ElapsedGameTime.TotalSeconds);
                    }
                }
            }
        }
    }
}
