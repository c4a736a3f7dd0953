/*
 * Detects and resolves collisions in one single-threaded pass, applying damage, removal and score
 * as soon as each hit is found. For each active player it tests every active enemy, then each
 * active projectile against the arena edge and the player. It then tests that projectile, if still
 * active, against every active, non-exploding enemy. Because effects are immediate, later tests in
 * the same pass see entities already removed earlier in it.
 */
using System;
using Microsoft.Xna.Framework;
using ValtaRa.Threading;
using ValtaRa.Gameplay;
using Microsoft.Xna.Framework.GamerServices;

namespace ValtaRa
{
    public class CollisionUpdateAsync : UpdateAsyncTask
    {
        /// <summary>
        /// These three spheres are instance fields reused for every test, with Center, and for
        /// enemies Radius, rewritten before each use.
        /// </summary>
        private BoundingSphere plSphere = new BoundingSphere(Vector3.Zero, 1f);
        private BoundingSphere eSphere = new BoundingSphere();
        private BoundingSphere prSphere = new BoundingSphere(Vector3.Zero, 0.5f);

        protected override void DoWork(bool isCancelled)
        {
            // Player - Enemy
            for (int plIndex = 0; plIndex < 4; ++plIndex)
            {
                if (DataMgr.Entities[plIndex].State == DrawState.Active)
                {
                    plSphere.Center = DataMgr.Bodies[plIndex].Position;
                    for (int enemyType = 0; enemyType < GameplayDefinitions.EnemyMaxCounts.Length; ++enemyType)
                    {
                        foreach (int key in DataMgr.EnemyKeys[enemyType])
                        {
                            eSphere.Center = DataMgr.Bodies[key].Position;
                            // The radius is half the boundary scale's X. For example, an X of 2
                            // gives 1, so against the player's radius of 1 a hit needs centres
                            // within 2 units.
                            eSphere.Radius = GamePlayState.BoundaryScales[DataMgr.Entities[key].ScalingIndex].X * 0.5f;
                            if (DataMgr.Entities[key].State == DrawState.Active)
                            {
                                if (eSphere.Intersects(plSphere))
                                {
                                    // Damage comes from GetEnemyImpactDmg for the enemy's
                                    // ModelIndex, and the enemy is removed whether or not DamageHP
                                    // returns true.
                                    if (DataMgr.Entities[plIndex].DamageHP(GameplayDefinitions.GetEnemyImpactDmg(DataMgr.Entities[key].ModelIndex)))
                                    {
                                        DataMgr.NumActivePlayers--;
                                    }

                                    DataMgr.Entities[key].Deactivate();
                                }
                                else if (DataMgr.Bodies[key].Position.Length() > 60f)
                                {
                                    DataMgr.Entities[key].Deactivate();
                                }
                            }
                        }
                    }

                    // Player - Projectile
                    foreach (int prKey in DataMgr.ProjectileKeys)
                    {
                        if (DataMgr.Entities[prKey].State == DrawState.Active)
                        {
                            prSphere.Center = DataMgr.Bodies[prKey].Position;

                            Vector2 v = new Vector2();
                            v.X = DataMgr.Bodies[prKey].Position.X;
                            v.Y = DataMgr.Bodies[prKey].Position.Z;

                            // A horizontal distance in X and Z beyond 43 removes the projectile
                            // before any hit test; for example, X 30, Z 40 gives 50.
                            if (Math.Abs(v.Length()) > 43f)
                            {
                                DataMgr.Entities[prKey].Deactivate();
                            }
                            else if (DataMgr.Entities[prKey].ModelIndex > 3)
                            {
                                if (prSphere.Intersects(plSphere))
                                {
                                    if (DataMgr.Entities[plIndex].DamageHP(GameplayDefinitions.GetEnemyProjectileDmg()))
                                    {
                                        DataMgr.NumActivePlayers--;
                                    }
                                    DataMgr.Entities[prKey].Deactivate();
                                }
                            }

                            // Enemy - Projectile
                            for (int enemyType = 0; enemyType < GameplayDefinitions.EnemyMaxCounts.Length; ++enemyType)
                            {
                                foreach (int eKey in DataMgr.EnemyKeys[enemyType])
                                {
                                    if (DataMgr.Entities[eKey].State == DrawState.Active
                                        && DataMgr.Bodies[eKey].Velocity.Y == 0) // Not Exploding
                                    {
                                        eSphere.Center = DataMgr.Bodies[eKey].Position;
                                        eSphere.Radius = GamePlayState.BoundaryScales[DataMgr.Entities[eKey].ScalingIndex].X * 0.5f;

                                        // This check also skips projectiles already removed by the
                                        // edge or player test, or by a hit on an enemy of an
                                        // earlier type.
                                        if (DataMgr.Entities[prKey].State == DrawState.Active)
                                        {
                                            if (eSphere.Intersects(prSphere))
                                            {
                                                DataMgr.Entities[prKey].Deactivate();
                                                if (DataMgr.Entities[eKey].DamageHP(DataMgr.Entities[prKey].ImpactDmg))
                                                {
                                                    // ModelIndex 0–3 selects the CurrentScores slot, and
                                                    // the award is ten times the enemy's max HP; for
                                                    // example, a max HP of 6 adds 60 points.
                                                    if (DataMgr.Entities[prKey].ModelIndex < 4)
                                                    {
                                                        // Add scores here
                                                        int maxHp = GameplayDefinitions.GetEnemyMaxHP(DataMgr.Entities[eKey].ModelIndex);
                                                        DataMgr.CurrentScores[DataMgr.Entities[prKey].ModelIndex] += maxHp * 10;
                                                    }
                                                }
                                                // The break leaves only the current enemy-type list;
                                                // the Active check above then stops the removed
                                                // projectile from hitting enemies of later types.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
