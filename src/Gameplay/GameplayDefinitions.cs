using System;
using Microsoft.Xna.Framework;
using ValtaRa.Physics;

namespace ValtaRa.Gameplay
{
	/// <summary>
	/// Tuning values for gameplay. The per-player tables use the column NumActivePlayers - 1. With
	/// zero active players they use the first column, because the index would otherwise be -1.
	/// </summary>
	public static class GameplayDefinitions
	{
		public static int[] EnemyMaxCounts = { 60, 60, 60, 60, 60, 200 };
		/// <summary>
		/// Summed once when the type initializes, giving 60 * 5 + 200 = 500. Later edits to
		/// EnemyMaxCounts do not change this value.
		/// </summary>
		public static int MaxEnemies = EnemyMaxCounts[0] + EnemyMaxCounts[1] +
			EnemyMaxCounts[2] + EnemyMaxCounts[3] + EnemyMaxCounts[4] +
			EnemyMaxCounts[5];
		/// <summary>
		/// 30 seconds.
		/// </summary>
		public static TimeSpan PlayerRespawnDelay = new TimeSpan(0, 0, 30);

		public const float YOffset = 1f;

		public const float RadialClamp = 42.0f;

		public static float TurnSpeed = .2f;
		public static float SpeedMulti = .3f;
		public static float TurnMulti = .15f;
		public static float JitterRangeMin = -0.25f;
		public static float JitterRangeMax = .25f;
		public static float CircleRadius = 3.5f;
		public static float CircleDistance = 6f;
		public static float EnemyRangeSq = 255;
		public static float EnemyFireDelay = .5f;

		public static float EnemyDamping = 0.5f;

		/// <summary>
		/// Returns enemy's damage to apply to player.
		/// </summary>
		/// <param name="modelIndex"></param>
		/// <returns></returns>
		public static int GetEnemyImpactDmg(int modelIndex)
		{
			// With no active players, column 0 is used so the index never becomes -1.
			if (DataMgr.NumActivePlayers == 0)
				return enemyImpactDmg[modelIndex - 4, 0];

			// Model indices 4 to 8 map to rows 0 to 4. Any other model index, or more than four
			// active players, throws. For example, model 7 with 3 players reads row 3, column 2,
			// which is 22.
			return enemyImpactDmg[modelIndex - 4, DataMgr.NumActivePlayers - 1];
		}

		/// <summary>
		/// Returns enemy's health.
		/// </summary>
		public static int GetEnemyMaxHP(int modelIndex)
		{
			// An unlisted model index gets 0 HP.
			switch (modelIndex)
			{
				case 4: return 1;
				case 5: return 2;
				case 6: return 3;
				case 7: return 14;
				case 8: return 2;
			}

			return 0;
		}

		public static Entity GetEnemyStats(int index, int enemyType)
		{
			// Type 5 reuses model 4 and the type 0 numbers and differs only in its activation
			// type. Any unlisted type returns null.
			switch(enemyType)
			{
				case 0: // fireFly
					return new EnemyEntity(index, 4, 0, GetEnemyMaxHP(4),
						6, 16, ActivationType.Enemy);
				case 1: // eyeBall
					return new EnemyEntity(index, 5, 1, GetEnemyMaxHP(5),
						4, 14, ActivationType.Enemy);
				case 2: // boundingBall
					return new EnemyEntity(index, 6, 1, GetEnemyMaxHP(6),
						10, 16, ActivationType.Enemy);
				case 3: // bigBounder
					return new EnemyEntity(index, 7, 2, GetEnemyMaxHP(7),
						15, 12, ActivationType.Enemy);
				case 4: // roller
					return new EnemyEntity(index, 8, 1, GetEnemyMaxHP(8),
						4, 24, ActivationType.Enemy);
				case 5: // projectile
					return new EnemyEntity(index, 4, 0, GetEnemyMaxHP(4),
						6, 16, ActivationType.EjectedObjects);
			}

			return null;
		}

		/// <summary>
		/// Returns player's spread gun's fire delay.
		/// </summary>
		public static float GetPlayerSpreadFireDelay()
		{
			if (DataMgr.NumActivePlayers == 0)
				return playerSpreadFireDelay[0];

			return playerSpreadFireDelay[DataMgr.NumActivePlayers - 1];
		}

		/// <summary>
		/// Returns start position for player, given index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public static Vector3 GetPlayerStartPosition(int index)
		{
			// Indices 0 to 3 sit on the corners of a 4 by 4 square around the origin at YOffset
			// height. Any other index gets Vector3.Zero, which is at height 0 rather than YOffset.
			switch (index)
			{
				case 0: return new Vector3(-2 * 1, YOffset, 2 * 1);
				case 1: return new Vector3(2 * 1, YOffset, 2 * 1);
				case 2: return new Vector3(-2 * 1, YOffset, -2 * 1);
				case 3: return new Vector3(2 * 1, YOffset, -2 * 1);
			}

			return Vector3.Zero;
		}

		/// <summary>
		/// Returns player's projectile damage to inflict.
		/// </summary>
		public static int GetPlayerProjectileDmg()
		{
			if (DataMgr.NumActivePlayers == 0)
				return playerProjectileDmg[0];

			return playerProjectileDmg[DataMgr.NumActivePlayers - 1];
		}

		/// <summary>
		/// Returns enemy's projectile damage to inflict.
		/// </summary>
		public static int GetEnemyProjectileDmg()
		{
			if (DataMgr.NumActivePlayers == 0)
				return enemyProjectileDmg[0];

			return enemyProjectileDmg[DataMgr.NumActivePlayers - 1];
		}

		/// <summary>
		/// All four emitters share PlayerSpeed. An index above 3 returns null.
		/// </summary>
		public static LineExplosionEmitter GetLineExplosionEmitterStats(int index)
		{
			switch (index)
			{
				case 0: return new LineExplosionEmitter(
					PlayerSpeed, 720f, 64);
				case 1: return new LineExplosionEmitter(
					PlayerSpeed, 360f, 32);
				case 2: return new LineExplosionEmitter(
					PlayerSpeed, 500f, 32);
				case 3: return new LineExplosionEmitter(
					PlayerSpeed, 180f, 16);
			}

			return null;
		}

		/// <summary>
		/// Row order must match model indices 4 to 8, because rows are read at modelIndex - 4. Each
		/// row has one column per active player count from 1 to 4.
		/// </summary>
		private static int[,] enemyImpactDmg =
		{ { 8, 10, 12, 14, }, // firefly
		{ 4, 6, 8, 10, }, // eyeball
		{ 12, 14, 16, 18, }, // bouncingBall
		{ 18, 20, 22, 24, }, // bigBouncer
		{ 4, 6, 8, 10, } // roller
		};
		#region Player Stats  
		/// <summary>
		/// Resists projectile damage... essentially armor.
		/// </summary>
		public const int PlayerImpactDmg = 3;

		/// <summary>
		/// Player's max HP.
		/// </summary>
		public const int MaxPlayerHP = 100;

		/// <summary>
		/// Amount of health Player regenerates per tick.
		/// </summary>
		public const int PlayerHPRegenAmount = 1;

		/// <summary>
		/// Seconds between each shot fired.
		/// </summary>
		public const float PlayerFireDelay = .09f;

		/// <summary>
		/// Amount of drag... increase to make player slow down faster
		/// and decrease to make player slow down slower.
		/// </summary>
		public const float PlayerDamping = .25f;

		/// <summary>
		/// Engine force.
		/// </summary>
		public const float PlayerSpeed = 18;

		/// <summary>
		/// Mass, why not.
		/// </summary>
		public const float PlayerMass = 10;

		/// <summary>
		/// Seconds between each health regen tick.
		/// </summary>
		public const float PlayerHPRegenDelay = 1;

		/// <summary>
		/// Maximum rockets flying.
		/// </summary>
		public const int MaxPlayerProjectiles = 800;

		/// <summary>
		/// Maximum rockets flying.
		/// </summary>
		public const int MaxEnemyProjectiles = 100;

		/// <summary>
		/// Units per second.
		/// </summary>
		public const int ProjectileSpeed = 50;

		/// <summary>
		/// Mass.
		/// </summary>
		public const float ProjectileMass = .05f;

		/// <summary>
		/// Delay between each spread gun shot.
		/// </summary>
		private static float[] playerSpreadFireDelay = { .3f, .3f, .4f, .5f };

		/// <summary>
		/// The array index is the active player count minus one. Player shots drop from 2 to 1 once
		/// a second player is active.
		/// </summary>
		private static int[] playerProjectileDmg = { 2, 1, 1, 1 };
		/// <summary>
		/// Enemy shots grow from 4 to 12 as players are added, indexed the same way.
		/// </summary>
		private static int[] enemyProjectileDmg = { 4, 6, 8, 12 };
		#endregion
	}
}
