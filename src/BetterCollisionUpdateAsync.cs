/*
 * Finds each frame's collisions on four background worker threads, then applies their effects on
 * the calling thread. Each DoWork clears the shared report list, releases the four workers through
 * their begin events, and blocks on all four end events. Each worker scans one pairing
 * (player–enemy, player–projectile, enemy–projectile, projectile–wall) into its own scratch list,
 * merges that list into collisionReports under a lock, and signals its end event.
 * ResolveCollisions reads the merged list only after every worker has signalled, so it needs no
 * lock. Initialize must run before DoWork, and Dispose stops and joins the workers before closing
 * the events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using ValtaRa.Graphics;
using ValtaRa.Gameplay;

using ValtaRa.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace ValtaRa
{
    /// <summary>
    /// One detected contact, queued by a worker and consumed by ResolveCollisions. What index1 and
    /// index2 hold depends on collisionType: for PlayerEnemy they are the player index and the
    /// enemy key, and for ProjectileWall index1 is the projectile key and index2 is fixed at 1.
    /// </summary>
    public struct CollisionReport
    {
        public CollisionType collisionType;
        public int index1;
        public int index2;

        public CollisionReport(CollisionType collisionType, int index1, int index2)
        {
            this.collisionType = collisionType;
            this.index1 = index1;
            this.index2 = index2;
        }
    }

    public class BetterCollisionUpdateAsync : UpdateAsyncTask
    {
        /// <summary>
        /// Guards collisionReports while workers merge into it; ResolveCollisions can read without
        /// it only because DoWork has first waited on every end event.
        /// </summary>
        protected readonly Object lockerCollisionReports = new Object();
        /// <summary>
        /// Marked volatile so each worker's loop test sees the value Dispose writes from another
        /// thread.
        /// </summary>
        protected volatile bool disposing;

        #region Fields - Multi-Threading
        protected Thread[] collisionReportThreads;
        protected int[] reportAffinity;
        protected bool[] isAffinitySet;

        /// <summary>
        /// There is one AutoResetEvent pair per worker, indexed by the worker's id 0–3: each Set on
        /// a begin event releases exactly one pass, and the end event reports that the pass and its
        /// merge are done.
        /// </summary>
        protected EventWaitHandle[] beginReportHandle;
        protected EventWaitHandle[] endReportHandle;

        protected List<CollisionReport> collisionReports;
        /// <summary>
        /// Scratch lists indexed by worker id, so detection itself takes no lock and only the merge
        /// does.
        /// </summary>
        protected List<CollisionReport>[] tempReports;
        #endregion

        /// <summary>
        /// One sphere slot per worker, indexed by id, because each worker rewrites its sphere's
        /// Center and Radius while the others run; a single shared sphere would let threads
        /// overwrite each other's values.
        /// </summary>
        private BoundingSphere[] plSpheres;
        private BoundingSphere[] eSpheres;
        private BoundingSphere[] prSpheres;

        public override void Initialize(int processorAffinity)
        {
            reportAffinity = new int[] { 1, 3, 4, 5 };
            isAffinitySet = new bool[4];
            collisionReportThreads = new Thread[4];
            beginReportHandle = new EventWaitHandle[4];
            endReportHandle = new EventWaitHandle[4];
            // Each capacity is the pair count its worker can produce: 4 players against
            // MaxEnemies, 4 against 900, MaxEnemies against 900, and 900 alone.
            tempReports = new List<CollisionReport>[4];
            tempReports[0] = new List<CollisionReport>((4 * GameplayDefinitions.MaxEnemies));
            tempReports[1] = new List<CollisionReport>((4 * 900));
            tempReports[2] = new List<CollisionReport>((GameplayDefinitions.MaxEnemies * 900));
            tempReports[3] = new List<CollisionReport>(900);
            // Reserves the sum of the four capacities, so merging needs no growth unless a worker
            // exceeds its own reserve.
            collisionReports = new List<CollisionReport>(tempReports[0].Capacity + tempReports[1].Capacity + tempReports[2].Capacity + tempReports[3].Capacity);
            plSpheres = new BoundingSphere[4];
            eSpheres = new BoundingSphere[4];
            prSpheres = new BoundingSphere[4];
 
            for (int i = 0; i < 4; ++i)
            {
                // Player spheres have radius 1 and projectile spheres 0.5; enemy spheres get their
                // radius per enemy during a scan.
                plSpheres[i] = new BoundingSphere(Vector3.Zero, 1f);
                eSpheres[i] = new BoundingSphere();
                prSpheres[i] = new BoundingSphere(Vector3.Zero, 0.5f);

                // The events are created before any worker starts, because each worker's loop
                // begins by waiting on its begin event.
                beginReportHandle[i] = new AutoResetEvent(false);
                endReportHandle[i] = new AutoResetEvent(false);
                isAffinitySet[i] = false;
            }

            // Workers are background threads, so one blocked on its begin event does not keep the
            // process alive.
            collisionReportThreads[0] = new Thread(ReportPlayerEnemyCollisions);
            collisionReportThreads[0].IsBackground = true;
            collisionReportThreads[0].Name = "ReportPlayerEnemyCollisions()";
            collisionReportThreads[0].Start();

            collisionReportThreads[1] = new Thread(ReportPlayerProjectileCollisions);
            collisionReportThreads[1].IsBackground = true;
            collisionReportThreads[1].Name = "ReportPlayerProjectileCollisions";
            collisionReportThreads[1].Start();

            collisionReportThreads[2] = new Thread(ReportEnemyProjectileCollisions);
            collisionReportThreads[2].IsBackground = true;
            collisionReportThreads[2].Name = "ReportEnemyProjectileCollisions";
            collisionReportThreads[2].Start();

            collisionReportThreads[3] = new Thread(ReportProjectileWallCollisions);
            collisionReportThreads[3].IsBackground = true;
            collisionReportThreads[3].Name = "ReportProjectileWallCollisions";
            collisionReportThreads[3].Start();

            base.Initialize(processorAffinity);
        }

        /// <summary>
        /// Runs one frame. The shared list is cleared before any worker is released, because a
        /// released worker may merge into it straight away.
        /// </summary>
        protected override void DoWork(bool isCancelled)
        {
            // Clear out the collision reports from the previous frame
            collisionReports.Clear();
            
            // Signal the AsyncCollisionReports() threads to run
            beginReportHandle[0].Set();
            beginReportHandle[1].Set();
            beginReportHandle[2].Set();
            beginReportHandle[3].Set();

            // Wait for the AsyncCollisionReports() threads to finish 
            endReportHandle[0].WaitOne();
            // All four end events must be waited on before ResolveCollisions iterates
            // collisionReports; an AddRange during that foreach would make the List enumeration
            // throw.
            endReportHandle[1].WaitOne();
            endReportHandle[2].WaitOne();
            endReportHandle[3].WaitOne();

            // Do non-multi-threaded collision resolutions
            ResolveCollisions();
        }

        /// <summary>
        /// Worker 0 tests each active player against every active enemy in every type list, and
        /// queues PlayerEnemy with the player index and the enemy key. It makes one pass per begin
        /// signal.
        /// </summary>
        protected void ReportPlayerEnemyCollisions()
        {
            int id = 0;
            // SetProcessorAffinity applies to the calling thread, so the pinning is done here on
            // the worker itself, once.
            if (!isAffinitySet[id])
            {
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });
                isAffinitySet[id] = true;
            }

            // One pass per begin signal, until Dispose sets disposing and signals once more.
            while (!disposing)
            {
                // Block this thread until signaled by UpdateCollisions()
                beginReportHandle[id].WaitOne();

                // Clear out this thread's collsion reports from the previous frame
                tempReports[id].Clear();

                // Entity indices 0–3 are the players, and the same indices address DataMgr.Bodies.
                for (int pInd = 0; pInd < 4; ++pInd)
                {
                    if (DataMgr.Entities[pInd].State == DrawState.Active)
                    {
                        plSpheres[id].Center = DataMgr.Bodies[pInd].Position;
                        
                        for (int enemyType = 0; enemyType < GameplayDefinitions.EnemyMaxCounts.Length; ++enemyType)
                        {
                            foreach (int key in DataMgr.EnemyKeys[enemyType])
                            {
                                if (DataMgr.Entities[key].State == DrawState.Active)
                                {
                                    // Check collision
                                    eSpheres[id].Center = DataMgr.Bodies[key].Position;
                                    // The radius is half the X of the enemy's boundary scale. For
                                    // example, a scale X of 3 gives 1.5, so with the player radius
                                    // of 1 a hit needs centres within 2.5 units.
                                    eSpheres[id].Radius = GamePlayState.BoundaryScales[DataMgr.Entities[key].ScalingIndex].X * 0.5f;

                                    if (eSpheres[id].Intersects(plSpheres[id]))
                                    {
                                        tempReports[id].Add(new CollisionReport(CollisionType.PlayerEnemy, pInd, key));
                                    }
                                }
                            }
                        }
                    }
                }

                // Import/merge this thread's collision reports to the global list
                lock (lockerCollisionReports)
                {
                    // Taking the lock keeps merges from interleaving. The order of the four blocks
                    // in collisionReports depends on which worker takes the lock first, so it can
                    // differ between frames.
                    collisionReports.AddRange(tempReports[id]);
                }

                // Signal to the global thread
                endReportHandle[id].Set();
            }
        }

        /// <summary>
        /// Worker 1 tests active players against active projectiles and queues PlayerProjectile
        /// with the player index and the projectile key.
        /// </summary>
        protected void ReportPlayerProjectileCollisions()
        {
            int id = 1;
            if (!isAffinitySet[id])
            {
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });
                isAffinitySet[id] = true;
            }

            while (!disposing)
            {
                // Block this thread until signaled by UpdateCollisions()
                beginReportHandle[id].WaitOne();

                // Clear out this thread's collsion reports from the previous frame
                tempReports[id].Clear();

                for (int plIndex = 0; plIndex < 4; ++plIndex)
                {
                    if (DataMgr.Entities[plIndex].State == DrawState.Active)
                    {
                        plSpheres[id].Center = DataMgr.Bodies[plIndex].Position;
                        
                        foreach (int prKey in DataMgr.ProjectileKeys)
                        {
                            if (DataMgr.Entities[prKey].State == DrawState.Active)
                            {
                                prSpheres[id].Center = DataMgr.Bodies[prKey].Position;

                                // Only projectiles with ModelIndex above 3 are tested against
                                // players; ModelIndex 0–3 are the values ResolveCollisions uses as
                                // score slots.
                                if (DataMgr.Entities[prKey].ModelIndex > 3)
                                {
                                    // With radii of 0.5 and 1, a hit means the centres are at most
                                    // 1.5 apart.
                                    if (prSpheres[id].Intersects(plSpheres[id]))
                                    {
                                        tempReports[id].Add(new CollisionReport(CollisionType.PlayerProjectile, plIndex, prKey));
                                    }
                                }
                            }
                        }
                    }
                }

                // Import/merge this thread's collision reports to the global list
                lock (lockerCollisionReports)
                {
                    collisionReports.AddRange(tempReports[id]);
                }

                // Signal to the global thread
                endReportHandle[id].Set();
            }
        }

        /// <summary>
        /// Worker 2 tests each active, non-exploding enemy against every active projectile and
        /// queues EnemyProjectile with the enemy key and then the projectile key. A projectile
        /// touching two enemies yields two reports, but ResolveCollisions applies only the first,
        /// since the projectile is inactive by the second.
        /// </summary>
        protected void ReportEnemyProjectileCollisions()
        {
            int id = 2;
            if (!isAffinitySet[id])
            {
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 1 });
                isAffinitySet[id] = true;
            }

            while (!disposing)
            {
                // Block this thread until signaled by UpdateCollisions()
                beginReportHandle[id].WaitOne();

                // Clear out this thread's collsion reports from the previous frame
                tempReports[id].Clear();
               
                for (int enemyType = 0; enemyType < GameplayDefinitions.EnemyMaxCounts.Length; ++enemyType)
                {
                    foreach (int eKey in DataMgr.EnemyKeys[enemyType])
                    {
                        if (DataMgr.Entities[eKey].State == DrawState.Active
                            && DataMgr.Bodies[eKey].Velocity.Y == 0) // Not Exploding
                        {
                            eSpheres[id].Center = DataMgr.Bodies[eKey].Position;
                            eSpheres[id].Radius = GamePlayState.BoundaryScales[DataMgr.Entities[eKey].ScalingIndex].X * 0.5f;

                            foreach (int prKey in DataMgr.ProjectileKeys)
                            {
                                if (DataMgr.Entities[prKey].State == DrawState.Active)
                                {
                                    prSpheres[id].Center = DataMgr.Bodies[prKey].Position;

                                    if (eSpheres[id].Intersects(prSpheres[id]))
                                    {
                                        tempReports[id].Add(new CollisionReport(CollisionType.EnemyProjectile, eKey, prKey));
                                    }
                                }
                            }
                        }
                    }
                }

                // Import/merge this thread's collision reports to the global list
                lock (lockerCollisionReports)
                {
                    collisionReports.AddRange(tempReports[id]);
                }

                // Signal to the global thread
                endReportHandle[id].Set();
            }
        }

        /// <summary>
        /// Worker 3 queues ProjectileWall for each active projectile whose horizontal distance from
        /// the origin, using X and Z and ignoring height, exceeds 43. For example, a projectile at
        /// X 30, Z 40 is 50 away and is reported.
        /// </summary>
        protected void ReportProjectileWallCollisions()
        {
            int id = 3;
            if (!isAffinitySet[id])
            {
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
                isAffinitySet[id] = true;
            }

            while (!disposing)
            {
                // Block this thread until signaled by UpdateCollisions()
                beginReportHandle[id].WaitOne();

                // Clear out this thread's collsion reports from the previous frame
                tempReports[id].Clear();
                
                foreach (int prKey in DataMgr.ProjectileKeys)
                {
                    if (DataMgr.Entities[prKey].State == DrawState.Active)
                    {
                        prSpheres[id].Center = DataMgr.Bodies[prKey].Position;

                        Vector2 v = new Vector2();
                        v.X = DataMgr.Bodies[prKey].Position.X;
                        v.Y = DataMgr.Bodies[prKey].Position.Z;
                        if (Math.Abs(v.Length()) > 43f)
                        {
                            tempReports[id].Add(new CollisionReport(CollisionType.ProjectileWall, prKey, 1));
                        }
                    }
                }

                // Import/merge this thread's collision reports to the global list
                lock (lockerCollisionReports)
                {
                    collisionReports.AddRange(tempReports[id]);
                }

                // Signal to the global thread
                endReportHandle[id].Set();
            }
        }

        /// <summary>
        /// Applies reports in list order on the calling thread. Each case re-checks Active, because
        /// an earlier report in the same frame may already have deactivated one of its entities.
        /// </summary>
        protected void ResolveCollisions()
        {
            foreach (CollisionReport report in collisionReports)
            {
                switch (report.collisionType)
                {
                    case CollisionType.PlayerEnemy:
                        if (DataMgr.Entities[report.index1].State == DrawState.Active
                            && DataMgr.Entities[report.index2].State == DrawState.Active)
                        {
                            // The enemy is removed on contact and its ImpactDmg is dealt to the
                            // player; when DamageHP returns true, the active-player count drops by
                            // one.
                            DataMgr.Entities[report.index2].Deactivate();
                            SoundMgr.PlaySound3D("Arcade Action 03", DataMgr.Bodies[report.index2].Position);
                            if (DataMgr.Entities[report.index1].DamageHP(DataMgr.Entities[report.index2].ImpactDmg))
                            {
                                DataMgr.NumActivePlayers--;
                                SoundMgr.PlaySound("Explosion");
                            }
                            else if (DataMgr.Bodies[report.index2].Position.Length() > 60f)
                            {
                                DataMgr.Entities[report.index2].Deactivate();
                            }
                        }

                        break;

                    case CollisionType.PlayerProjectile:
                        if (DataMgr.Entities[report.index1].State == DrawState.Active
                            && DataMgr.Entities[report.index2].State == DrawState.Active)
                        {
                            if (DataMgr.Entities[report.index1].DamageHP(DataMgr.Entities[report.index2].ImpactDmg))
                            {
                                DataMgr.NumActivePlayers--;
                                SoundMgr.PlaySound("Explosion");
                            }

                            // The projectile is removed whether or not DamageHP returns true.
                            DataMgr.Entities[report.index2].Deactivate();
                        }
                        break;

                    case CollisionType.EnemyProjectile:
                        if (DataMgr.Entities[report.index1].State == DrawState.Active
                            && DataMgr.Entities[report.index2].State == DrawState.Active)
                        {
                            // The projectile is removed before the enemy is damaged, and score is
                            // awarded only when DamageHP returns true.
                            DataMgr.Entities[report.index2].Deactivate();
                            if (DataMgr.Entities[report.index1].DamageHP(DataMgr.Entities[report.index2].ImpactDmg))
                            {
                                SoundMgr.PlaySound3D("Arcade Action 03", DataMgr.Bodies[report.index1].Position);

                                // ModelIndex 0–3 selects the CurrentScores slot, and the award is
                                // ten times the enemy's max HP; for example, a max HP of 8 adds 80
                                // points.
                                if (DataMgr.Entities[report.index2].ModelIndex < 4)
                                {
                                    // Add scores here
                                    int maxHp = GameplayDefinitions.GetEnemyMaxHP(DataMgr.Entities[report.index1].ModelIndex);
                                    DataMgr.CurrentScores[DataMgr.Entities[report.index2].ModelIndex] += maxHp * 10;
                                }
                            }
                        }
                      
                        break;

                    case CollisionType.ProjectileWall:
                        // Wall reports read only index1, the projectile key.
                        if (DataMgr.Entities[report.index1].State == DrawState.Active)
                        {
                            DataMgr.Entities[report.index1].Deactivate();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The workers leave their loops after one last pass, once disposing is set; then their wait
        /// handles are closed.
        /// </summary>
        public override void Dispose()
        {
            // The flag is set before signalling, so after its extra pass each worker's loop test
            // sees it and exits.
            disposing = true;
            for (int i = 0; i < 4; ++i)
                beginReportHandle[i].Set();
            // Join waits out each worker's final pass, so no worker is still using an event when
            // the events are closed below.
            foreach (Thread asyncReportThread in collisionReportThreads)
                asyncReportThread.Join();
            base.Dispose();
            for (int i = 0; i < 4; ++i)
            {
                beginReportHandle[i].Close();
                endReportHandle[i].Close();
            }
        }
    }
}
