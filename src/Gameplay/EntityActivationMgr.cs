/*
 * Queues entity activations during a frame and applies them in one batch, and keeps free-index
 * pools that hand out and take back entity slots. ReportActivation records requests in a growable
 * array whose slots are reused. ProcessActivationReports later walks that array, draws projectile
 * indices from the pools, copies model, position or heading through DataMgr, and calls Activate.
 * ReportDeactivation returns indices to their pools and, for enemies, counts down the wave.
 * Initialize must run after DataMgr's arrays and key lists exist and before any report; Dispose
 * empties the pools and blocks reporting until the next Initialize.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ValtaRa.Gameplay
{
    public static class EntityActivationMgr
    {
        #region data
        /// <summary>
        /// Set by Initialize and cleared by Dispose; ReportActivation refuses to record anything
        /// while it is false.
        /// </summary>
        private static bool initCalled = false;
        /// <summary>
        /// Number of live reports at the front of Activations; entries past it are old report
        /// objects kept for reuse.
        /// </summary>
        private static int activationCount = 0;
        /// <summary>
        /// Sized by Initialize to the entity count and doubled by expandLength when full, so it
        /// never shrinks during play.
        /// </summary>
        public static ActivationReport[] Activations;

        // inactive pools of entities to pull from
        public static Queue<int>[] InactiveEnemyIndices = new Queue<int>[GameplayDefinitions.EnemyMaxCounts.Length];
        /// <summary>
        /// Free projectile indices, split by fillQueues at index 804 into a player queue and an
        /// enemy queue; indices come back out in the order they were returned.
        /// </summary>
        private static Queue<int> InactivePlayerProjectileIndices = new Queue<int>();
        private static Queue<int> InactiveEnemyProjectileIndices = new Queue<int>();

        // record how many active player projectiles there are at any time
        public static int PlayerProjectileCount = 0;
        public static int EnemyProjectileCount = 0;
        public static int PlayerCount = 0;
        public static int EnemyCount = 0;
        /// <summary>
        /// Read-only view of the count. ProcessActivationReports re-reads it on every loop pass, so
        /// reports added while it runs are handled in the same pass.
        /// </summary>
        public static int ActivationCount { get { return activationCount; } }
        #endregion

        #region pool methods
        // get the index of an enemy from its model index (used when activating)
        public static int GetEnemyIndex(int modelIndex, ActivationType type)
        {
            // Pools are addressed by modelIndex - 4, so model index 4 reads pool 0 and 9 reads
            // pool 5. An empty pool yields -1, except for EjectedObjects, which skips the count
            // check and dequeues straight from pool 5, so that pool must hold an index.
            if ((InactiveEnemyIndices[modelIndex - 4].Count > 0) && (type != ActivationType.EjectedObjects))
            {
                return InactiveEnemyIndices[modelIndex - 4].Dequeue();
            }
            else if (type == ActivationType.EjectedObjects)
            {
                // get wealth
                return InactiveEnemyIndices[5].Dequeue();
            }
            // else
            return -1;
        }

        // need specific functions for projectiles since they have two ModelIndices
        public static int GetPlayerProjectileIndex()
        {
            // Unlike GetEnemyIndex, an empty pool throws here instead of returning -1, which stops
            // ProcessActivationReports part-way through its batch.
            if (InactivePlayerProjectileIndices.Count > 0)
            {
                return InactivePlayerProjectileIndices.Dequeue();
            }
            throw new Exception("no player projectile indices available");
        }
        public static int GetEnemyProjectileIndex()
        {
            if (InactiveEnemyProjectileIndices.Count > 0)
            {
                return InactiveEnemyProjectileIndices.Dequeue();
            }
            throw new Exception("no enemy projectile indices available");
        }
        #endregion

        /// <summary>
        /// Clears only the count; the report objects stay in Activations to be overwritten by later
        /// reports.
        /// </summary>
        public static void ResetCount()
        {
            activationCount = 0;
        }

        public static void ReportActivation(int index, int modelIndex, ActivationType activationType)
        {
            // The array only exists after Initialize. When activationCount equals the length, the
            // next slot would be out of range, so the array grows first.
            if (!initCalled)
            {
                throw new Exception("The EntityActivationMgr must be initialized before reporting an activation.");
            }
            else if (activationCount == Activations.Length)
            {
                expandLength();
            }

            // A slot is null only until its first use; later reports overwrite that object's
            // fields, so once the array has filled no report is allocated per frame.
            if (Activations[activationCount] == null)
            {
                Activations[activationCount] = new ActivationReport(index, modelIndex, activationType);
            }
            else
            {
                Activations[activationCount].Index = index;
                Activations[activationCount].ModelIndex = modelIndex;
                Activations[activationCount].ActivationType = activationType;
            }
            activationCount++;
        }

        public static void ReportDeactivation(int index, DeactivationType type)
        {
            // Deactivation only puts the index back in a pool and leaves the pending activation
            // reports alone. A type with no case falls to default, and its index is not pooled.
            switch (type)
            {
                case DeactivationType.PlayerProjectile:
                    InactivePlayerProjectileIndices.Enqueue(index);
                    break;
                case DeactivationType.EnemyProjectile:
                    InactiveEnemyProjectileIndices.Enqueue(index);
                    break;
                case DeactivationType.Enemy1:
                    // Each enemy deactivation counts down the wave's remaining enemies. Ejected
                    // minions (above 1203) go back to the wealth pool they were taken from.
                    WaveManagement.DecrementCurrentRemaining();
                    InactiveEnemyIndices[index > 1203 ? 5 : 0].Enqueue(index);
                    break;
                // Enemy2 to Enemy5 map directly to pools 1 to 4, and each one also counts down the
                // wave.
                case DeactivationType.Enemy2:
                    WaveManagement.DecrementCurrentRemaining();
                    InactiveEnemyIndices[1].Enqueue(index);
                    break;
                case DeactivationType.Enemy3:
                    WaveManagement.DecrementCurrentRemaining();
                    InactiveEnemyIndices[2].Enqueue(index);
                    break;
                case DeactivationType.Enemy4:
                    WaveManagement.DecrementCurrentRemaining();
                    InactiveEnemyIndices[3].Enqueue(index);
                    break;
                case DeactivationType.Enemy5:
                    WaveManagement.DecrementCurrentRemaining();
                    InactiveEnemyIndices[4].Enqueue(index);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the reports in the order they were made, then resets the count. Each branch
        /// treats report.Index as a slot in the index space shared by DataMgr.Entities, Bodies and
        /// Emitters.
        /// </summary>
        public static void ProcessActivationReports()
        {
            if (ActivationCount > 0)
            {
                // go through the list of activaton reports and process each
                for (int i = 0; i < ActivationCount; i++)
                {
                    ActivationReport report = Activations[i];

                    // for players
                    if (report.ActivationType == ActivationType.Player)
                    {
                        // activate entity
                        DataMgr.Entities[report.Index].Activate();

                        // set keyboard or gamepad
                        if (Input.GetDevice(report.Index) == InputDevice.KeyboardMouse)
                            ((PlayerEntity)DataMgr.Entities[report.Index]).SetKeyboard();
                        else if (Input.GetCurrGPS(report.Index).IsConnected)
                        {
                            // Reached only when the device for this index is not keyboard/mouse
                            // and its gamepad is connected; otherwise neither setter runs.
                            PlayerEntity p = (PlayerEntity)DataMgr.Entities[report.Index];
                            p.SetGamepad();
                        }

                        // set position
                        DataMgr.Bodies[report.Index].Position = GameplayDefinitions.GetPlayerStartPosition(report.Index);
                    }

                    // for enemies
                    else if (report.ActivationType == ActivationType.Enemy)
                    {
                        // activate entity
                        DataMgr.Entities[report.Index].Activate();

                        // spawn sound
                        SoundMgr.PlaySound3D("Enemy Spawn", DataMgr.Bodies[report.Index].Position);
                    }

                    // for emitters
                    else if (report.ActivationType == ActivationType.ExplosionEmitter)
                    {
                        // The emitter shares its index with the body, so it is moved to that
                        // body's position before Start triggers it.
                        DataMgr.Emitters[report.Index].Position = DataMgr.Bodies[report.Index].Position;
                        DataMgr.Emitters[report.Index].Start = true;
                    }

                    // for projectiles
                    else if (report.ActivationType == ActivationType.Projectile)
                    {
                        // Here report.Index is the shooter. A fresh pooled index gets the
                        // shooter's model, position and heading, and all three must be set before
                        // Activate: ProjectileEntity.Activate turns YRotation into velocity and
                        // nudges the position along it.
                        int newIndex;
                        // Shooter indices below 4 draw from the player pool; every other shooter
                        // draws from the enemy pool.
                        if (report.Index < 4)
                        {
                            newIndex = GetPlayerProjectileIndex();
                        }
                        else
                        {
                            newIndex = GetEnemyProjectileIndex();
                        }

                        // set model index
                        DataMgr.Entities[newIndex].ModelIndex = DataMgr.Entities[report.Index].ModelIndex;

                        // set positions
                        DataMgr.Bodies[newIndex].Position = DataMgr.Bodies[report.Index].Position;

                        // set rotations for direction of travel
                        DataMgr.Entities[newIndex].YRotation = DataMgr.Entities[report.Index].YRotation;
                        
                        // is missile, aim towards original target
                        if (DataMgr.Entities[report.Index].ModelIndex == 8)
                        {
                            // report.ModelIndex is used as a body index here, naming the position
                            // to aim at. Velocity is UnitX rotated about Y, which points along
                            // (cos r, 0, -sin r), hence the negation. For a target with dx 0 and
                            // dz 10, atan2 gives π/2, YRotation becomes -π/2, and the projectile
                            // travels along +Z.
                            DataMgr.Entities[newIndex].YRotation = -(float)Math.Atan2(DataMgr.Bodies[report.ModelIndex].Position.Z - DataMgr.Bodies[newIndex].Position.Z, DataMgr.Bodies[report.ModelIndex].Position.X - DataMgr.Bodies[newIndex].Position.X);
                        }

                        // activate entity
                        DataMgr.Entities[newIndex].Activate();
                    }

                    else if (report.ActivationType == ActivationType.SpreadFireProjectile)
                    {
                        // Always takes five indices from the player pool, whatever report.Index
                        // is. Each projectile is activated as soon as it is set up, so if the pool
                        // runs out part-way, the earlier ones stay active when
                        // GetPlayerProjectileIndex throws.
                        int[] newIndices = new int[5];
                        for (int j = 0; j < 5; j++)
                        {
                            newIndices[j] = GetPlayerProjectileIndex();

                            // set model index
                            DataMgr.Entities[newIndices[j]].ModelIndex = DataMgr.Entities[report.Index].ModelIndex;

                            // set impact damage
                            DataMgr.Entities[newIndices[j]].ImpactDmg = GameplayDefinitions.GetPlayerProjectileDmg();

                            // set rotations for direction of travel
                            float offset = MathHelper.ToRadians(5.0f) * (j - 2);
                            // offset is 5° × (j - 2), so j = 0 to 4 gives -10°, -5°, 0°, 5° and
                            // 10°. Subtracting it fans the headings from 10° above to 10° below
                            // the shooter's.
                            DataMgr.Entities[newIndices[j]].YRotation = DataMgr.Entities[report.Index].YRotation - offset;

                            // set positions
                            DataMgr.Bodies[newIndices[j]].Position = DataMgr.Bodies[report.Index].Position;

                            // activate entity
                            DataMgr.Entities[newIndices[j]].Activate();
                        }
                    }

                    // for ejected objects such as coins
                    else if (report.ActivationType == ActivationType.EjectedObjects)
                    {
                        // set model
                        DataMgr.Entities[report.Index].ModelIndex = report.ModelIndex;

                        // activate entity
                        DataMgr.Entities[report.Index].Activate();
                    }
                }

                // reset counter
                ResetCount();
            }
        }

        /// <summary>
        /// DataMgr.Entities, ProjectileKeys and EnemyKeys must be filled first, because the report
        /// array is sized from the entity count and the pools are built from the key lists. Calling
        /// it again discards pending reports and rebuilds every pool.
        /// </summary>
        public static void Initialize()
        {
            initCalled = true;
            activationCount = 0;
            Activations = new ActivationReport[DataMgr.Entities.Length];
            fillQueues();
        }

        /// <summary>
        /// Leaves Activations and its count as they are; until Initialize runs again,
        /// ReportActivation throws.
        /// </summary>
        public static void Dispose()
        {
            InactivePlayerProjectileIndices.Clear();
            InactiveEnemyProjectileIndices.Clear();
            for (int i = 0; i < GameplayDefinitions.EnemyMaxCounts.Length; i++)
            {
                InactiveEnemyIndices[i].Clear();
            }
            initCalled = false;
        }

        private static void fillQueues()
        {
            // add all projectiles to respective stacks, emptied first so a restart holds each once
            InactivePlayerProjectileIndices.Clear();
            InactiveEnemyProjectileIndices.Clear();
            foreach (int index in DataMgr.ProjectileKeys)
            {
                // if player projectile, add to player stack
                if (index < 804)
                {
                    InactivePlayerProjectileIndices.Enqueue(index);
                }

                // enemy projectile
                else
                {
                    InactiveEnemyProjectileIndices.Enqueue(index);
                }
            }

            // add all enemies to respective stacks
            for (int i = 0; i < GameplayDefinitions.EnemyMaxCounts.Length; i++)
            {
                // Enemy queues are replaced rather than cleared, so each pool holds exactly the
                // indices listed in DataMgr.EnemyKeys[i], each once.
                InactiveEnemyIndices[i] = new Queue<int>();
                foreach(int index in DataMgr.EnemyKeys[i])
                {
                    InactiveEnemyIndices[i].Enqueue(index);
                }
            }
        }

        private static void expandLength()
        {
            // Copies references, so existing report objects carry over and stay reusable. For
            // example, 1000 slots become 2000, with the upper 1000 null.
            ActivationReport[] newReports = new ActivationReport[Activations.Length * 2];
            for (int i = 0; i < Activations.Length; i++)
            {
                newReports[i] = Activations[i];
            }
            Activations = newReports;
        }
    }
}
