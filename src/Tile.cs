using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

// Controls a single ground tile and the obstacles spawned on it
public class Tile : MonoBehaviour {

	[SerializeField]
	private Rigidbody[] rigidbodies;   // collection of all rigidbodies within the Tile
	[SerializeField]
	internal Transform[] transforms;   // spots on the Tile where obstacles can be placed

	/// <summary>
	/// Called every time a Tile is activated
	/// </summary>
	/// <param name="value">Flag to determine if Tile is static or not</param>
	internal void setKinematic(bool value){
		gameObject.isStatic = value;  // determines if static object (despawned) or non static object (spawned)
		for (int i = 0; i < rigidbodies.Length; i++)
			rigidbodies [i].isKinematic = value;  // set all rigidbodies to the same value
	}

	/// <summary>
	/// Picks a random obstacle type: humps, explosions or nothing
	/// </summary>
	/// <param name="humps">Number of spots passed on to randomHumps</param>
	internal void randomObstacle(int humps){
		// Random.Range with ints excludes the max, so 0..3 gives a 1 in 4 chance each of humps or
		// explosions and 2 in 4 of nothing.
		switch (Random.Range(0, 4)) {
		case 0:
			randomHumps (makeHump, humps);
			break;
		case 1:
			randomHumps (makeExpolosion, humps);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Start the makeHump or makeExplosion coroutine
	/// </summary>
	/// <param name="coroutine">Delegate method pointer of which coroutine to start</param>
	/// <param name="humps">Total number of humps; coroutine repeated at most humps times</param>
	private void randomHumps(Method coroutine, int humps){
		int remaining = transforms.Length;
		// Precondition: humps must not exceed transforms.Length, or remaining reaches 0 and
		// indexing goes out of range.
		for (int i = 0; i < humps; i++) {
			// Only the first remaining entries are candidates; e.g. with 5 spots and humps 2, the
			// second pick comes from the 4 left.
			int randomTransform = Random.Range (0, remaining);
			StartCoroutine(coroutine (transforms [randomTransform]));

			// Swap between remaining index and the last index that was not remaining
			Transform tempTransform = transforms [randomTransform];
			// Moving the used spot past the remaining range keeps any spot from being picked twice
			// in one call.
			transforms [randomTransform] = transforms [remaining - 1];
			transforms [remaining - 1] = tempTransform;
			remaining--;
		}
	}
	private delegate IEnumerator Method(Transform transform);

	/// <summary>
	/// Coroutine that raises a hump obstacle at the given spot
	/// </summary>
	/// <param name="_transform">Spot on the Tile to place the hump</param>
	private IEnumerator makeHump(Transform _transform){
		Transform hump = GameController.instance.pool.getHump();  // grab a hump from the pool
		hump.position = _transform.position;  // each Transform contains a position, angle, scale
		hump.eulerAngles = Vector3.zero;
		StartCoroutine (inheritTransform (hump, _transform));  // attach the hump to the spot on the current Tile
		// The hump stops rising at a random height between half a unit and just below the spot, so
		// the obstacles vary in height.
		float range = Random.Range(-0.5f, -0.02f);
		// Rising one unit per second keeps the speed independent of frame rate.
		while (hump.position.y < range) {
			hump.position += Vector3.up * Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Changes parent of a transform to another transform
	/// </summary>
	/// <param name="children">A child obstacle to the current Tile</param>
	/// <param name="parent">The new parent transform</param>
	private IEnumerator inheritTransform(Transform children, Transform parent){
		children.SetParent (parent);
		// Waits until the hump is reparented elsewhere or has sunk below -2 with the tile.
		while (children.parent == parent && children.position.y > -2f) {
			yield return null;
		}
		// Only a hump that sank is detached, so one already taken by another parent keeps its new
		// parent.
		if (children.position.y <= -2f)
			children.SetParent (null);
	}

	/// <summary>
	/// Coroutine that plays an explosion at the given spot and then hides it
	/// </summary>
	private IEnumerator makeExpolosion(Transform _transform){
		KeyValuePair<Transform, ParticleSystem[]> particle = GameController.instance.pool.getExplosionParticle ();  // grab an explosion particle
		particle.Key.position = _transform.position + Vector3.up * 0.55f;  // set the position of the particle
		for (int i = 0; i < particle.Value.Length; i++)
			particle.Value [i].Play ();  // play the particle

		// The short delay lets the explosion show before the spot disappears.
		yield return new WaitForSeconds (0.2f);
		// A deactivated spot stays inactive in later calls.
		_transform.gameObject.SetActive (false);  // deactivate the spot after the explosion
	}
}
