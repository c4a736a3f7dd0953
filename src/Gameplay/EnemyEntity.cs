/*
 * Runs per-type enemy behaviour on shared physics bodies. The constructor allocates the extraBools
 * and extraFloats scratch slots each ModelIndex needs. Activate restores HP, places the body and
 * resets those slots. Move and Attack switch on ModelIndex each frame and write velocities into
 * DataMgr.Bodies[Index]. Models 5 and 8 share extraFloats[0] as the fire cooldown read by
 * RangedAttack, and model 8 also uses extraFloats[1] as its direction timer. Deactivate reports an
 * explosion and, for model 7, spawns model 4 minions, which fall until they land and then chase.
 */
using System;
using ValtaRa.Physics;

using Microsoft.Xna.Framework;


namespace ValtaRa.Gameplay
{
	public class EnemyEntity : Entity
	{
		public EnemyEntity(int index, int modelIndex, int scalingIndex, int hp, int impactDmg, float speed, ActivationType type)
			: base(index, modelIndex, scalingIndex, hp, impactDmg, speed, type)
		{
			// Each model gets only the slots its own movement and attack code reads; this
			// constructor allocates none for model 7 or for unlisted models.
			switch(ModelIndex)
			{
				case 4:
					extraBools = new bool[1];
					extraBools[0] = false;
					// A model 4 entity with an index above 1203 starts flagged as ejected, so its
					// first Move runs EjectedMovement; Activate uses the same index range.
					if(index > 1203) extraBools[0] = true;
					break;
				case 5:
					extraFloats = new float[1];
					extraFloats[0] = 0;
					break;
				case 6:
					extraBools = new bool[2];
					extraBools[0] = false;
					extraBools[1] = false;
					extraFloats = new float[3];
					extraFloats[0] = 0;
					extraFloats[1] = 0;
					extraFloats[2] = 0;
					break;
				case 7:
					break;
				case 8:
					extraFloats = new float[2];
					// Model 8 starts with extraFloats[0] (fire cooldown) at 1 and extraFloats[1]
					// (direction timer) at .1, but Activate later sets both to 0.
					extraFloats[0] = 1;
					extraFloats[1] = .1f;
					break;
				default:
					break;
			}
		}

		public override void Activate()
		{
			State = DrawState.Active;
			HP = GameplayDefinitions.GetEnemyMaxHP(ModelIndex);
			// Indices below 1204 are put on the spawn ring at radius 43; higher indices keep
			// whatever position they already have.
			if(Index < 1204) randomLocationOnArenaWall(ref DataMgr.Bodies[Index].Position);
			// The helpers zero the slots so a reused entity starts fresh; a zeroed cooldown goes
			// negative on the first Attack, so a ranged enemy fires at once if it is in range.
			switch(ModelIndex)
			{
				case 4:
					if(Index > 1203) UpwardForceActivation();
					break;
				case 5:
					Enemy2Activation();
					break;
				case 6:
					Enemy3Activation();
					break;
				case 7:
					break;
				case 8:
					Enemy5Activation();
					break;
				default:
					break;
			}
		}

		private void Enemy2Activation()
		{
			extraFloats[0] = 0;
		}

		private void Enemy3Activation()
		{
			extraBools[0] = false;
			extraBools[1] = false;
			extraFloats[0] = 0;
			extraFloats[1] = 0;
			extraFloats[2] = 0;
		}

		private void Enemy5Activation()
		{
			extraFloats[0] = 0;
			extraFloats[1] = 0;
		}

		private void UpwardForceActivation()
		{
			// Random upward kick: Y speed is a whole number from 6 to 9, and X and Z fall in the
			// range 0 to 7. The minion is ejected again, so it falls before it chases.
			extraBools[0] = true;
			DataMgr.Bodies[Index].Velocity = new Vector3(
				(float)Rand.NextDouble() * 7,
				Rand.Next(6, 10),
				(float)Rand.NextDouble() * 7
				);
		}

		public override void Move(GameTime gameTime)
		{
			switch(ModelIndex)
			{
				case 4:
					if(extraBools[0]) EjectedMovement(gameTime);
					else ChaseMovement(gameTime);
					break;
				case 5:
					DistancedChaseMovement(gameTime);
					break;
				case 6:
					RicochetMovement(gameTime);
					break;
				case 7:
					ChaseMovement(gameTime);
					break;
				case 8:
					ErraticMovement(gameTime);
					break;
				default:
					break;
			}
		}

		private void ChaseMovement(GameTime gameTime)
		{
			Vector3 targetPosition = DataMgr.Bodies[getClosestPlayer()].Position;
			// The heading is the negated atan2 of the Z and X offsets; a target 1 unit away along
			// +Z gives atan2(1, 0) = π/2, so YRotation is −π/2.
			YRotation = -(float)Math.Atan2(targetPosition.Z - DataMgr.Bodies[Index].Position.Z, targetPosition.X - DataMgr.Bodies[Index].Position.X);
			DataMgr.Bodies[Index].Velocity = Vector3.Multiply(Vector3.Normalize(targetPosition - DataMgr.Bodies[Index].Position), Speed);
		}

		private void DistancedChaseMovement(GameTime gameTime)
		{
			Vector3 targetPosition = DataMgr.Bodies[getClosestPlayer()].Position;
			YRotation = -(float)Math.Atan2(targetPosition.Z - DataMgr.Bodies[Index].Position.Z, targetPosition.X - DataMgr.Bodies[Index].Position.X);
			// Both distance and EnemyRangeSq are squared, so the buffer of 32 is also in squared
			// units and gives hysteresis. If EnemyRangeSq were 400, a moving enemy would stop once
			// inside 368, and a stopped one would restart only beyond 432.
			float distance = Vector3.DistanceSquared(targetPosition, DataMgr.Bodies[Index].Position);
			float lengthsq = DataMgr.Bodies[Index].Velocity.LengthSquared();
			float buffer = 32;
			if(distance > (GameplayDefinitions.EnemyRangeSq - buffer) && lengthsq > 0)
			{
				DataMgr.Bodies[Index].Velocity = Vector3.Multiply(Vector3.Normalize(targetPosition - DataMgr.Bodies[Index].Position), Speed);
			}
			else if(distance > (GameplayDefinitions.EnemyRangeSq + buffer) && lengthsq == 0)
			{
				DataMgr.Bodies[Index].Velocity = Vector3.Multiply(Vector3.Normalize(targetPosition - DataMgr.Bodies[Index].Position), Speed);
			}
			else
			{
				DataMgr.Bodies[Index].Velocity = Vector3.Zero;
			}
		}

		private void WanderMovement(GameTime gameTime)
		{
			YRotation += (float)gameTime.ElapsedGameTime.TotalSeconds;
			Vector3 circleCenter = new Vector3(extraFloats[0], 0, extraFloats[1]);
			circleCenter.X += MathHelper.Lerp(GameplayDefinitions.JitterRangeMin, GameplayDefinitions.JitterRangeMax, (float)Rand.NextDouble());
			circleCenter.Z += MathHelper.Lerp(GameplayDefinitions.JitterRangeMin, GameplayDefinitions.JitterRangeMax, (float)Rand.NextDouble());
			extraFloats[0] = circleCenter.X;
			extraFloats[1] = circleCenter.Z;
			if(circleCenter != Vector3.Zero)
				circleCenter.Normalize();

			circleCenter = circleCenter * GameplayDefinitions.CircleRadius;
			circleCenter += Vector3.Normalize(DataMgr.Bodies[Index].Position) * GameplayDefinitions.CircleDistance;
			circleCenter.Y = 0;

			Vector3 lookTarget = DataMgr.Bodies[Index].Position + circleCenter;
			float targetAngle = (float)Math.Atan2(lookTarget.Z - DataMgr.Bodies[Index].Position.Z,lookTarget.X - DataMgr.Bodies[Index].Position.X);
			float distance = DataMgr.Bodies[Index].Position.Length();
			DataMgr.Bodies[Index].Velocity = Vector3.Normalize(circleCenter) * Speed;
		}

		private void RicochetMovement(GameTime gameTime)
		{
			// The first call after Activate picks a heading. It takes the inward unit vector,
			// turns it about the Y axis, scales it by Speed and stores it negated, so the enemy
			// starts moving outward.
			if(!extraBools[0])
			{
				extraBools[0] = true;
				Vector3 temp = -Vector3.Normalize(DataMgr.Bodies[Index].Position);
				temp = Vector3.Transform(temp, Quaternion.CreateFromAxisAngle(Vector3.UnitY, Rand.Next(25, 25) * .01f));
				temp *= Speed;
				extraFloats[0] = -temp.X;
				extraFloats[1] = -temp.Z;
			}
			float distance = DataMgr.Bodies[Index].Position.Length();
			// extraBools[1] latches the bounce so it fires once at distance 41 or more, and it
			// re-arms only below 40. The one-unit gap stops repeated flips while the enemy sits
			// near the wall.
			if(distance >= 41 && !extraBools[1])
			{
				extraBools[1] = true;
				Vector3 lineDir = -Vector3.Normalize(new Vector3(DataMgr.Bodies[Index].Position.X, 0, DataMgr.Bodies[Index].Position.Z));
				Vector3 currentVelocity = new Vector3(extraFloats[0], 0, extraFloats[1]);
				// The bounce flips only the radial part of the velocity. With lineDir (−1,0,0) and
				// velocity (3,0,4), ableVector is (−3,0,0), so the new velocity is (−3,0,4).
				Vector3 ableVector = Vector3.Dot(-currentVelocity, lineDir) * lineDir;
				currentVelocity = 2 * ableVector + currentVelocity;
				extraFloats[0] = currentVelocity.X;
				extraFloats[1] = currentVelocity.Z;
			}
			else if(distance < 40)
			{
				extraBools[1] = false;
			}
			// Velocity Y is forced to 0 each frame, so the enemy moves only in the XZ plane, at
			// the stored speed.
			DataMgr.Bodies[Index].Velocity = new Vector3(extraFloats[0], 0, extraFloats[1]);
		}

		private void ErraticMovement(GameTime gameTime)
		{
			// The model spins at 2 rad/s, wrapped to the range −π to π, while extraFloats[1]
			// counts down seconds to the next change of direction.
			YRotation += (float)gameTime.ElapsedGameTime.TotalSeconds * 2;
			YRotation = MathHelper.WrapAngle(YRotation);

			extraFloats[1] -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			// Past 3D distance 41, the enemy heads back inward using the horizontal part of the
			// inward unit vector times Speed. The timer is reset to a value from .25 up to, but
			// not including, 1.25 seconds.
			if(Vector3.Distance(Vector3.Zero, DataMgr.Bodies[Index].Position) > 41)
			{
				Vector3 temp = Vector3.Normalize(DataMgr.Bodies[Index].Position);
				temp.X *= -1;
				temp.Y = 0;
				temp.Z *= -1;
				DataMgr.Bodies[Index].Velocity = temp * Speed;
				extraFloats[1] = (float)(Rand.NextDouble() + .25);
			}
			else if(extraFloats[1] <= 0)
			{
				// The upper bound is exclusive, so each component falls in the range -100 to 99;
				// when both are zero the enemy keeps its heading.
				Vector3 velocity = new Vector3(Rand.Next(-100, 100), 0, Rand.Next(-100, 100));
				if(velocity != Vector3.Zero)
					DataMgr.Bodies[Index].Velocity = Vector3.Normalize(velocity) * Speed;
				extraFloats[1] = (float)(Rand.NextDouble() + .25);
			}
		}

		private void EjectedMovement(GameTime gameTime)
		{
			// Landing needs both Y at or below 1 and downward motion, so an upward kick that
			// starts near the ground is not cancelled. On landing, the enemy snaps to Y=1 and
			// clears the flag, and the next Move chases.
			if(DataMgr.Bodies[Index].Position.Y <= 1 && DataMgr.Bodies[Index].Velocity.Y < 0)
			{
				DataMgr.Bodies[Index].Position.Y = 1;
				DataMgr.Bodies[Index].Velocity.Y = 0;
				extraBools[0] = false;
			}
			else
			{
				// Until it lands, a downward force of 9 is added each frame.
				DataMgr.Bodies[Index].AddForce(new Vector3(0, -9, 0));
			}
		}

		public override void Attack(GameTime gameTime)
		{
			// Only models 5 and 8 attack, and both keep their cooldown in extraFloats[0].
			if(ModelIndex == 5 || ModelIndex == 8) RangedAttack(gameTime);
		}

		private void RangedAttack(GameTime gameTime)
		{
			int target = getClosestPlayer();
			Vector3 targetPosition = DataMgr.Bodies[target].Position;
			// The cooldown keeps ticking while the target is out of range, so an enemy that has
			// cooled down fires the moment a player comes within EnemyRangeSq.
			extraFloats[0] -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			if(extraFloats[0] <= 0 && Vector3.DistanceSquared(targetPosition, DataMgr.Bodies[Index].Position) < GameplayDefinitions.EnemyRangeSq)
			{
				extraFloats[0] = GameplayDefinitions.EnemyFireDelay;
				// The projectile is reported with the target player's index as its second
				// argument.
				EntityActivationMgr.ReportActivation(Index, target, ActivationType.Projectile);
			}
		}

		public override void Deactivate()
		{
			// The base teardown runs first, then the explosion is reported with this enemy's
			// ModelIndex.
			base.Deactivate();
			EntityActivationMgr.ReportActivation(Index, ModelIndex, ActivationType.ExplosionEmitter);
			SoundMgr.PlaySound("Arcade Action 03");
			switch(ModelIndex)
			{
				case 7:
					GenerateMinionsDeactivation();
					break;
				default:
					break;
			}
		}

		private void GenerateMinionsDeactivation()
		{
			SoundMgr.PlaySound3D("Explosion", DataMgr.Bodies[Index].Position, "SetPitch", -12.0f);
			// The explosion sound always plays, but minions spawn only when HP is still above zero
			// at deactivation.
			if(HP <= 0) return;
			// The upper bound is exclusive, so this gives 3 or 4 minions.
			int numMinions = Rand.Next(3, 5);
			for(int i = 0; i < numMinions; i++)
			{
				int tempIndex = EntityActivationMgr.GetEnemyIndex(4, ActivationType.EjectedObjects);
				EntityActivationMgr.ReportActivation(tempIndex, 4, ActivationType.EjectedObjects);//4,4 is hard coded to get type 4 minions.
				// Each minion is placed at the dying enemy's position after its activation is
				// reported.
				DataMgr.Bodies[tempIndex].Position = DataMgr.Bodies[Index].Position;
			}
		}

		private int getClosestPlayer()
		{
			int closestPlayer = 0;
			// The nearest active player is the target; player 0 only when none is active.
			float closestDistance = float.MaxValue;
			// Only entities 0 to 3 are checked, and the strict less-than keeps the lower index
			// when two distances tie.
			for(int i = 0; i < 4; i++)
			{
				if(DataMgr.Entities[i].State == DrawState.Active)
				{
					float temp = Vector3.DistanceSquared(DataMgr.Bodies[Index].Position, DataMgr.Bodies[i].Position);
					if(temp < closestDistance)
					{
						closestDistance = temp;
						closestPlayer = i;
					}
				}
			}
			return closestPlayer;
		}

		private void orientTowardTarget(Vector3 heading, Vector3 position, ref float currentAngle, float turnSpeed)
		{
			float targetAngle = MathHelper.WrapAngle((float)Math.Atan2(
				heading.Z - position.Z, heading.X - position.X));
			float angleChange = MathHelper.WrapAngle(targetAngle - currentAngle);
			angleChange = MathHelper.Clamp(angleChange, -turnSpeed, turnSpeed);
			currentAngle = MathHelper.WrapAngle(currentAngle + angleChange);
		}

		private void randomLocationOnArenaWall(ref Vector3 position)
		{
			// The angle is drawn in whole degrees from SpawnPositionMin up to, but not including,
			// SpawnPositionMax. An angle of 90 puts the enemy at about (0, 1, 43).
			float angle = MathHelper.ToRadians(Rand.Next(WaveManagement.SpawnPositionMin, WaveManagement.SpawnPositionMax));
			position.X = (float)Math.Cos(angle)*43f;
			position.Y = 1;
			position.Z = (float)Math.Sin(angle)*43f;
		}
	}
}
