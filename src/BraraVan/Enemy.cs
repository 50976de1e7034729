/*
 * A grid-bound enemy that acts once per Step call. On each step it first tries to attack the
 * player in range with a clear line, then looks for the player in its view cone, and follows its
 * normal or chase behaviour depending on whether it is aggressive. It moves by reserving a spot on
 * a neighbouring waypoint through SetNext, then switching curWP to that waypoint once
 * nextWP.nextEnemies contains it. Meanwhile Update slides the transform toward curWP and picks a
 * billboard sprite column from the camera angle. SetTile must place it on a tile with a waypoint
 * before it steps, because movement reads curWP.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MovementEffects;
using BraraVan.Base;
using BraraVan.Base.Helpers;

namespace BraraVan
{
	public class Enemy : Shootable
	{
		[SerializeField]
		float[] spawnProb = { 1, 1, 1 };
		[SerializeField]
		float dropProb = 0.5f;
		[SerializeField]
		int monsterSize = 2;

		[Header("ENEMY SPECIFIC")]
		[SerializeField]
		Renderer render;
		public int MonsterSize {
			get { return monsterSize; }
		}
		public float[] SpawnProb {
			get { return spawnProb; }
		}
		[SerializeField]
		MoveBehaviour behaveNormal = MoveBehaviour.RotateUniform;
		[SerializeField]
		MoveBehaviour behaveSeePlayer = MoveBehaviour.FollowPlayer;
		[Header("Animation")]
		[SerializeField]
		AnimationCurve curveBreath;
		[SerializeField]
		int movePauseTurns = 0;

		[Header("Detection")]
		[SerializeField]
		float sightRange = 3f;
		[SerializeField]
		float sightAngle = 85;

		[Header("Following")]
		[SerializeField]
		bool canFollow = true;
		[SerializeField]
		int maxFollowTurnsWithoutSee = 10;

		[Header("Attack")]
		[SerializeField]
		bool attackOnSight = true;
		[SerializeField]
		float attackRange = 1f;
		[SerializeField]
		float attackAccuracy = 0.5f;
		[SerializeField]
		int attackDamage = 1;
		[SerializeField]
		ShootEffect shootEffect;
		int exhaustion = 0;

		Waypoint<Position3> curWP;
		Waypoint<Position3> nextWP;

		float rotateDir = 0;
		Mesh mesh;
		Vector2[] origMeshUVs;
		Vector2[] meshUVs;
		bool aggressive;
		int searchingSteps;
		int billbDir = -1;
		int billbAnim = -1;
		bool dead = false;

		public override bool GetShot(int dmg, Vector3 hitPos, Vector3 hitNrm)
		{
			aggressive = true;
			// Being shot makes it chase at once, even when the player is out of sight.
			searchingSteps = maxFollowTurnsWithoutSee;
			if (base.GetShot(dmg, hitPos, hitNrm)) {
				dead = true;
				if (UnityEngine.Random.value < dropProb) {
					Main.Inst.GenerateItem (curWP.worldPos);
				}
				foreach (var coll in GetComponentsInChildren<Collider>()) {
					coll.enabled = false;
				}
				// Removal waits 0.3 seconds, and dead stops Update, Step and pending attack
				// callbacks in the meantime.
				MovementEffects.Timing.CallDelayed (0.3f, () => {
					Main.Inst.RemoveEnemy(this);
					Destroy(gameObject);
				});
				return true;
			}
			return false;
		}

		public override string GetExtraInfo()
		{
			if (dead || !aggressive) {
				return string.Empty;
			} else {
				return "DETECTED YOU";
			}
		}

		void Start()
		{
			transform.Rotate (0f, UnityEngine.Random.Range (0, 4) * 90, 0);
			var mf = render.GetComponent<MeshFilter> ();
			// The mesh is cloned so that sprite UV changes affect only this enemy.
			mesh = Instantiate (mf.mesh);
			origMeshUVs = mesh.uv;
			meshUVs = mesh.uv;
			mf.sharedMesh = mesh;
			SetUVs (0, 0);
		}

		void Update()
		{
			if (dead) {
				return;
			}
			if (Main.Inst.Player != null && Main.Inst.Player.Cam != null) {
				Vector3 dir = Main.Inst.Player.Cam.transform.forward;
				Vector3 flat = new Vector3 (dir.x, 0, dir.z);
				dir = Quaternion.FromToRotation (flat.normalized, transform.forward) * Vector3.back;
				float ang = Mathf.Atan2 (dir.z, dir.x) * Mathf.Rad2Deg;
				// The angle is shifted by 45 degrees and split into 90-degree sectors, giving
				// column 0 to 3. For example, ang 90 gives 405 % 360 = 45, which is column 0, and
				// ang -90 gives 225, which is column 2.
				int newDir = Mathf.FloorToInt (((ang + 360f - 45f) % 360f) / 90f);
				SetUVs (newDir, billbAnim);

			}
			if (this.curWP != null) {
				// The speed is one tile per player move time, so the slide takes one player move.
				transform.position = Vector3.MoveTowards (transform.position, curWP.GetWorldPos (this), Time.deltaTime * Main.Inst.tileSize / Main.Inst.Player.MoveTime);
			}
		}

		public void Step(float time)
		{
			if (dead) {
				return;
			}
			// DoBehaviour lowers searchingSteps on each step with no attack and no sighting, and
			// at zero the normal behaviour returns.
			if (searchingSteps <= 0) {
				aggressive = false;
			}
			if (! aggressive) {
				DoBehaviour (behaveNormal, time);
			} else {
				DoBehaviour (behaveSeePlayer, time);
			}
		}
		public bool SetTile(Level.Tile tile)
		{
			if (this.curWP != null) {
				curWP.Remove (this);
			}
			if (nextWP != null) {
				nextWP.Remove (this);
			}
			// Both old waypoints have already been released, so a missing tile or waypoint returns
			// false with the enemy registered on neither.
			if (tile == null || tile.wp == null) {
				return false;
			}
			transform.position = tile.worldPos;
			this.nextWP = null;
			this.curWP = tile.wp;
			curWP.Add (this);
			return true;
		}

		bool AttackPlayer(float time)
		{
			if (! aggressive) {
				return false;
			}
			Transform playerTr = Main.Inst.Player.transform;
			// The 0.125 slack allows for small drift. With attackRange 1 and tileSize 1 the limit
			// is 1.125, so a player one tile away in a straight line qualifies, but a diagonal
			// neighbour at about 1.41 does not.
			float rangeLimit = attackRange * Main.Inst.tileSize + 0.125f;
			Vector3 toPlayer = playerTr.position - transform.position;
			float distToPlayer = toPlayer.magnitude;
			if (distToPlayer > rangeLimit) {
				return false;
			}
			toPlayer.Normalize ();
			if (Physics.SphereCast (new Ray (transform.position + Vector3.up, toPlayer), 0.1f, distToPlayer, ~ LayerMask.GetMask ("Enemy", "Player", "Circle"), QueryTriggerInteraction.Ignore)) {
				return false;
			}

			DoAttackNow (time);
			return true;
		}

		void DoAttackNow(float time)
		{
			bool hit = UnityEngine.Random.value < attackAccuracy;
			// Whether the shot hits is decided first, and the shot fires after 0.1 to 0.5 of the
			// step time. Damage follows half a step later, and a miss still calls Damage with 0.
			Timing.CallDelayed (0.5f * time - UnityEngine.Random.value * 0.4f * time, delegate() {
				if (dead) {
					return;
				}
				SetUVs (billbDir, 2);
				ShootEffect effect = Instantiate (shootEffect, transform.position + Vector3.up * 0.35f, Quaternion.identity);
				effect.Init (Main.Inst.Player.transform.position, Vector3.up, 0.5f * time, hit ? 0.1f : 0.5f);
				Timing.CallDelayed (0.5f * time, delegate() {
					if (dead) {
						return;
					}
					SetUVs (billbDir, 0);
					Main.Inst.Player.Damage (hit ? attackDamage : 0, this.transform.position + Vector3.up, this);
				});
			});
		}

		bool DetectPlayer()
		{
			if (! attackOnSight) {
				return false;
			}
			Transform playerTr = Main.Inst.Player.transform;
			float rangeLimit = sightRange * Main.Inst.tileSize + 0.125f;
			// The player is moved to the enemy's height, so the distance and the angle are
			// measured on the horizontal plane only.
			Vector3 toPlayer = new Vector3(playerTr.position.x, transform.position.y, playerTr.position.z) - transform.position;
			float distToPlayer = toPlayer.magnitude;
			if (distToPlayer > rangeLimit) { // range exceeded
				return false;
			}
			toPlayer.Normalize ();
			// sightAngle is measured from forward to either side, so 85 gives a cone of 170
			// degrees.
			if (Vector3.Angle (transform.forward, toPlayer) > sightAngle) { // not in sight
				return false;
			}
			if (Physics.Raycast (new Ray (transform.position + Vector3.up, toPlayer), distToPlayer, ~ LayerMask.GetMask ("Enemy", "Player", "Circle"), QueryTriggerInteraction.Ignore)) { // not visible
				return false;
			}

			aggressive = true;
			return true;
		}

		void DoBehaviour(MoveBehaviour behave, float time)
		{
			if (dead) {
				return;
			}
			bool attacked = AttackPlayer (time);
			// DetectPlayer runs only when no attack happened, but an attack also resets the chase
			// counter.
			if (attacked || DetectPlayer ()) {
				searchingSteps = maxFollowTurnsWithoutSee;
			} else {
				searchingSteps--;
			}

			// set target rotation
			Quaternion rotInput = transform.rotation * Quaternion.Euler (0, rotateDir * 90f, 0);
			Vector3 targetRot = rotInput.eulerAngles;
			// The heading applies the previous step's rotateDir and is floored to a multiple of 90
			// so that movement stays on the grid. The switch below sets rotateDir for the
			// following step.
			targetRot.y = Mathf.Floor (targetRot.y / 90f) * 90f;
			if (! attacked) {
				switch (behave) {
				case MoveBehaviour.StandingStill:
					rotateDir = 0;
					break;
				case MoveBehaviour.RotateUniform:
					if (rotateDir == 0) {
						rotateDir = UnityEngine.Random.value < 0.5f ? 1f : -1f;
					}
					break;
				case MoveBehaviour.WalkRandomly:
					int stepCount = 0;
					int randDir = UnityEngine.Random.Range (0, 4);
					while (stepCount < 4) {
						// All four directions are tried, starting from a random one. rotateDir
						// ends as the last open direction found, or stays unchanged when none is
						// open.
						var posTile = curWP.pos3 + Level.dirsPos3 [Mathf.FloorToInt (Mathf.Repeat (targetRot.y + 90 * randDir, 360f) / 90f)];
						var tile = Main.Inst.Level.GetTile (posTile);
						if (tile != null && tile.wp != null) {
							// can go here
							rotateDir = randDir;
						}
						stepCount++;
						randDir = (randDir + 1) % 4;
					}
					break;
				case MoveBehaviour.RotateRandomly:
					rotateDir = UnityEngine.Random.Range (-1, 2); // -1, 0 or 1
					break;
				case MoveBehaviour.FollowPlayer:
					break;
				}
			} else {
				// snap towards player
				Vector3 toPlayer = Main.Inst.Player.transform.position - transform.position;
				toPlayer.y = 0;
				toPlayer.Normalize ();
				Quaternion rotPlayer = Quaternion.LookRotation (toPlayer);
				targetRot = rotPlayer.eulerAngles;
			}

			// move
			if (! attacked) {
				if (exhaustion == 0) {
					if (behave == MoveBehaviour.FollowPlayer && canFollow) {
						//	find path to player
						Waypoint<Position3>[] path;
						// path[1] is used as the next waypoint, and it is kept only if SetNext
						// accepts this enemy.
						if (Pathfinding.Find<Position3>(curWP, Main.Inst.Player.waypoint, out path, 100, monsterSize)) { // found, use first next tile
							if (path.Length > 1) {
								if (path [1].SetNext (this)) { // try find spot on next wp
									nextWP = path [1];
								}
							}
						}
					} else if (behave == MoveBehaviour.WalkRandomly) {
						var posTile = curWP.pos3 + Level.dirsPos3 [Mathf.FloorToInt (Mathf.Repeat (targetRot.y, 360f) / 90f)];
						var tile = Main.Inst.Level.GetTile (posTile);
						if (tile != null && tile.height == 0 && tile.wp.SetNext (this)) { // exists, free, unblocked
							nextWP = tile.wp;
						}
					}

				}
				// When the reserved waypoint holds the player, the enemy does not enter it. It
				// releases the spot, turns toward the player and attacks instead.
				if (nextWP != null && Main.Inst.Player.waypoint == nextWP) { // walk to player / attack
					Quaternion rotTarget = Quaternion.LookRotation (nextWP.worldPos - transform.position);
					targetRot = rotTarget.eulerAngles;
					nextWP.Remove (this);
					nextWP = null;
					exhaustion += movePauseTurns;
					if (attackOnSight) {
						DoAttackNow (time);
					}
				} else if (nextWP != null && curWP != nextWP && nextWP.nextEnemies.Contains (this)) {// make finished movement
					targetRot = Quaternion.LookRotation (nextWP.worldPos - transform.position).eulerAngles;

					curWP.Remove (this);
					nextWP.Add (this);
					curWP = nextWP;
					nextWP = null;
					exhaustion += movePauseTurns;
				} else {
					// exhaustion rises by movePauseTurns after each move and falls by one per idle
					// step. New moves are sought only at zero, so with movePauseTurns 2 each move
					// is followed by two idle steps.
					exhaustion = Mathf.Max (0, exhaustion - 1);
				}
			}

			// set rotation
			if (Quaternion.Angle (transform.rotation, Quaternion.Euler (targetRot)) > 0.1f) {
				// The rotation tween takes half a step. The Y-scale tween aims at twice the
				// current height, and curveBreath decides how much of that is reached over time.
				LeanTween.rotate (gameObject, targetRot, time * 0.5f);
			}
			// breathe
			LeanTween.scaleY (gameObject, transform.localScale.y * 2f, time).setEase (curveBreath);
		}
		void SetUVs(int dir, int anim)
		{
			// billbDir and billbAnim start at -1, so the first call always writes the UVs.
			if (dir == billbDir && anim == billbAnim) {
				return;
			}
			// Whole texture cells are shifted: dir picks the column and 3 - anim picks the row.
			// For example, anim 0 uses row 3 and the attack frame, anim 2, uses row 1.
			Vector2 offset = new Vector2 (dir, 3 - anim);
			for (int i = 0; i < mesh.vertexCount; i++) {
				meshUVs [i] = origMeshUVs [i] + offset;
			}
			this.mesh.uv = meshUVs;
			this.billbDir = dir;
			this.billbAnim = anim;

		}

		public enum MoveBehaviour
		{
			StandingStill,
			RotateUniform,
			RotateRandomly,
			WalkRandomly,
			FollowPlayer
		};
	}
}
