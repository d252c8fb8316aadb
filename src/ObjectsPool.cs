/*
 * Pre-creates the road's scene objects and hands them out again. Tiles form a true pool: getTile
 * takes one, or creates a new one when none is left, and pushTile restores its blocks to the local
 * layout recorded from the first tile before taking it back. Humps, rubies, handrails and both
 * particle kinds are fixed-size rotating queues. Each get moves the front item to the back and
 * returns it, so once a queue has cycled, its oldest item is handed out again wherever it is.
 * Awake fills all queues, and MapBuilder's Start already draws tiles from them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectsPool : MonoBehaviour
{
    private Queue<Tile> tiles;

    [SerializeField]
    private GameObject tilePrefab;

    [SerializeField]
    private GameObject humpPrefab;

    [SerializeField]
    private GameObject exlosionParticlePrefab;

    [SerializeField]
    private GameObject rubyPrefab;

    [SerializeField]
    private GameObject handrailPrefab;
    [SerializeField]
    private GameObject collapsingPrefab;
    [SerializeField]
    private GameObject dustPrefab;
    /// <summary>
    /// Single shared effect, which Player moves and plays where a hump has sunk.
    /// </summary>
    internal ParticleSystem dust;

    /// <summary>
    /// Local positions of the blocks of the first pooled tile. pushTile restores this many blocks
    /// on every returned tile.
    /// </summary>
    private Vector3[] startLocalTilesPositions;
    private Queue<Transform> humps;
    private Queue<KeyValuePair<Transform, ParticleSystem[]>> explosionParticles;
    private Queue<KeyValuePair<Transform, ParticleSystem[]>> collapseParticles;
    private Queue<Transform> rubies;
    private Queue<Transform> handrails;

    private const int initialHumpNumber = 20;
    private const int initialHandrailsNumber = 5;
    private const int initialRubiesNumber = 20;
    private const int initialParticlesNumber = 5;
    /// <summary>
    /// Tiles created up front. More are created on demand by getTile.
    /// </summary>
    private int startTilesAmount = 15;


    private void Awake()
    {
        // The dust effect is created apart from the queues, so it exists before the rest is
        // filled.
        dust = Instantiate(dustPrefab.GetComponent<ParticleSystem>());
        initializeTiles();
        initializeExplosionParticles();
        initializeHumps();
        initializeHandrail();
        initializeRubies();
        initializeCollapsingParticles();
    }
    private void initializeCollapsingParticles()
    {
        collapseParticles = new Queue<KeyValuePair<Transform, ParticleSystem[]>>();
        for (int i = 0; i < initialParticlesNumber; i++)
        {
            GameObject particle = Instantiate(collapsingPrefab);
            collapseParticles.Enqueue(new KeyValuePair<Transform, ParticleSystem[]>(particle.transform, particle.GetComponentsInChildren<ParticleSystem>()));
        }
    }
    private void initializeHumps()
    {
        humps = new Queue<Transform>();
        for (int i = 0; i < initialHumpNumber; i++)
        {
            Transform hump = Instantiate(humpPrefab).transform;
            hump.gameObject.SetActive(false);
            humps.Enqueue(hump);
        }
    }

    private void initializeHandrail()
    {
        handrails = new Queue<Transform>();
        for (int i = 0; i < initialHandrailsNumber; i++)
        {
            GameObject handrail = Instantiate(handrailPrefab);
            handrail.SetActive(false);
            handrails.Enqueue(handrail.transform);

        }
    }
    private void initializeExplosionParticles()
    {
        explosionParticles = new Queue<KeyValuePair<Transform, ParticleSystem[]>>();
        for (int i = 0; i < initialParticlesNumber; i++)
        {
            GameObject expParticle = Instantiate(exlosionParticlePrefab);
            explosionParticles.Enqueue(new KeyValuePair<Transform, ParticleSystem[]>(expParticle.transform, expParticle.GetComponentsInChildren<ParticleSystem>()));
        }
    }
    private void initializeRubies()
    {
        rubies = new Queue<Transform>();
        for (int i = 0; i < initialRubiesNumber; i++)
        {
            GameObject ruby = Instantiate(rubyPrefab);
            // The spin runs on the pool, so it keeps turning the ruby at 45 degrees per second
            // even while the ruby is hidden or reused.
            StartCoroutine(rotateRuby(ruby.transform));
            ruby.SetActive(false);
            rubies.Enqueue(ruby.transform);
        }
    }

    private IEnumerator rotateRuby(Transform ruby)
    {
        while (true)
        {
            ruby.Rotate(Vector3.up * 45 * Time.deltaTime);
            yield return null;
        }
    }

    private void initializeTiles()
    {
        tiles = new Queue<Tile>();

        for (int i = 0; i < startTilesAmount; i++)
        {
            tiles.Enqueue(Instantiate(tilePrefab).GetComponent<Tile>());
        }
        // Requires at least one tile in the queue, because Peek throws on an empty queue.
        // startTilesAmount provides 15.
        calculateTilesLocalPositions();
    }

    private void calculateTilesLocalPositions()
    {
        Transform[] transforms = tiles.Peek().transforms;

        startLocalTilesPositions = new Vector3[transforms.Length];
        for (int i = 0; i < transforms.Length; i++)
        {
            startLocalTilesPositions[i] = transforms[i].localPosition;
        }
    }

    /// <summary>
    /// Rotating handout. The hump stays in the queue and is reactivated if hidden.
    /// </summary>
    internal Transform getHump()
    {
        Transform hump = humps.Dequeue();

        if (!hump.gameObject.active)
            hump.gameObject.SetActive(true);

        humps.Enqueue(hump);

        return hump;
    }
    /// <summary>
    /// A tile created here enters the pool only when it is later passed to pushTile.
    /// </summary>
    internal Tile getTile()
    {
        Tile tile;
        if (tiles.Count == 0)
        {
            tile = Instantiate(tilePrefab).GetComponent<Tile>();
        }
        else
        {
            tile = tiles.Dequeue();
        }
        return tile;
    }
    /// <summary>
    /// Blocks may have been hidden, moved or turned while the tile collapsed. Each one is shown
    /// again and put back at its recorded local position with zero rotation, and the tile is parked
    /// at z = -10, behind the road start at z = -7.
    /// </summary>
    internal void pushTile(Tile tile)
    {
        Transform[] transforms = tile.transforms;

        for (int i = 0; i < startLocalTilesPositions.Length; i++)
        {
            if(!transforms[i].gameObject.active)
                transforms[i].gameObject.SetActive(true);

            transforms[i].localPosition = startLocalTilesPositions[i];
            transforms[i].localEulerAngles = Vector3.zero;
        }
        tile.transform.position = Vector3.forward * -10;
        tiles.Enqueue(tile);
    }

    internal KeyValuePair<Transform, ParticleSystem[]> getExplosionParticle()
    {
        // The particle stays queued. With 5 entries, the sixth call returns the first one again.
        KeyValuePair<Transform, ParticleSystem[]> tmp = explosionParticles.Dequeue();
        explosionParticles.Enqueue(tmp);
        return tmp;
    }

    internal KeyValuePair<Transform, ParticleSystem[]> getCollapsingParticle()
    {
        KeyValuePair<Transform, ParticleSystem[]> tmp = collapseParticles.Dequeue();
        collapseParticles.Enqueue(tmp);
        return tmp;
    }

    internal Transform getRuby()
    {
        Transform ruby = rubies.Dequeue();

        if(!ruby.gameObject.active)
            ruby.gameObject.SetActive(true);
        // Player.moveRuby disables the collider on pickup, so a reused ruby needs it back on to be
        // collectable.
        ruby.GetComponent<Collider>().enabled = true;

        rubies.Enqueue(ruby);

        return ruby;
    }

    internal Transform getHandrail()
    {
        Transform handrail = handrails.Dequeue();

        if (!handrail.gameObject.active)
            handrail.gameObject.SetActive(true);

        handrails.Enqueue(handrail);
        return handrail;
    }

    internal void reset()
    {
        resetQueue(rubies);
        resetQueue(handrails);
        resetQueue(humps);
    }

    /// <summary>
    /// The loop runs Count times, dequeuing and re-enqueuing each item, so every item is hidden and
    /// the order is kept.
    /// </summary>
    private void resetQueue(Queue<Transform> queue)
    {
        for (int i = 0; i < queue.Count; i++)
        {
            Transform trans = queue.Dequeue();
            trans.gameObject.SetActive(false);
            queue.Enqueue(trans);
        }
    }
}
