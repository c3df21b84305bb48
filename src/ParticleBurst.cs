/*
 * Pooled particle effects. Each pooled copy holds one ParticleSystem per BurstTypes value, found
 * by child name. FireNextParticleBurst takes turns across the pool for each type, then moves and
 * scales that copy's emitter and emits a count scaled by the screenshake setting. ResetPool stops
 * and clears every emitter.
 */
using System;
using UnityEngine;

public class ParticleBurst : MonoBehaviour {
	// The prefab has one child per type, named after it, each with a ParticleSystem
	public enum BurstTypes { smoke, smokeUI, confetti, confettiUI, star, warp, smack, smackUp }
	private static ParticleBurst[] pool = null;
	private static int[] nextIndex = null;
	private ParticleSystem[] emitters = null;

	public static void Initialize(int newSize) {
		Utility.DestroyPool(pool);
		ParticleBurst source = PrefabManager.GetPrefab<ParticleBurst>("ParticleBurst");
		string[] typeNames = Enum.GetNames(typeof(BurstTypes));
		ParticleBurst[] initializedPool = new ParticleBurst[newSize];
		for(int i = 0; i < newSize; i++) {
			initializedPool[i] = Instantiate(source, new Vector3(0f, -20f, 0f), Quaternion.identity);
			// Indexed by enum value; a type with no matching child stays null and is skipped when
			// fired.
			initializedPool[i].emitters = new ParticleSystem[typeNames.Length];
			for(int j = 0; j < typeNames.Length; j++) {
				Transform child = initializedPool[i].transform.Find(typeNames[j]);
				if(child != null) {
					initializedPool[i].emitters[j] = child.GetComponent<ParticleSystem>();
				}
			}
		}
		// One turn-taking cursor per type, set back to 0 whenever the pool is rebuilt.
		nextIndex = new int[typeNames.Length];
		pool = initializedPool;
	}

	public static void ResetPool() {
		if(pool == null) {
			return;
		}
		foreach(ParticleBurst burst in pool) {
			foreach(ParticleSystem emitter in burst.emitters) {
				if(emitter != null) {
					emitter.Stop();
					emitter.Clear();
				}
			}
		}
	}

	public static void FireNextParticleBurst(BurstTypes burstType, Transform targetTransform, int particleCount, float scale) {
		FireNextParticleBurst(burstType, targetTransform, particleCount, scale, scale);
	}

	public static void FireNextParticleBurst(BurstTypes burstType, Transform targetTransform, int particleCount, float scaleX, float scaleY) {
		if(pool == null || pool.Length == 0 || targetTransform == null) {
			return;
		}
		int typeIndex = (int)burstType;
		ParticleSystem emitter = pool[nextIndex[typeIndex]].emitters[typeIndex];
		// The cursor moves on even when nothing is emitted; with 4 copies it runs 0, 1, 2, 3, 0.
		nextIndex[typeIndex] = (nextIndex[typeIndex] + 1) % pool.Length;
		// Screenshake 0.5 turns 30 particles into 15; at 0, nothing is emitted.
		int particlesToEmit = Mathf.RoundToInt(particleCount * Settings.screenshake);
		if(emitter == null || particlesToEmit <= 0) {
			return;
		}
		emitter.transform.position = targetTransform.position;
		emitter.transform.localScale = new Vector3(scaleX, scaleY, 1f);
		emitter.Emit(particlesToEmit);
	}
}
