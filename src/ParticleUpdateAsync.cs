/*
 * Updates each particle emitter whose Start flag is set, beginning at index 4, so emitters 0–3 are
 * never updated here. A cancelled frame skips the loop.
 */
using Microsoft.Xna.Framework;
using ValtaRa.Threading;

namespace ValtaRa
{
    public class ParticleUpdateAsync : UpdateAsyncTask
    {
        protected override void DoWork(bool isCancelled)
        {
            if (!isCancelled)
            {
                for (int index = 4; index < DataMgr.Emitters.Length; ++index)
                    if (DataMgr.Emitters[index].Start)
                        DataMgr.Emitters[index].Update(gameTimeAsync);
            }
        }
    }
}
