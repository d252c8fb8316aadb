/*
 * Builds the road ahead of the player and drops it behind. Start lays a straight opening run and
 * starts a coroutine that collapses tiles once Player.allowCollapse lets it. Update calls build
 * whenever the newest tile nears the visible screen. build steps one unit from lastTilePosition in
 * the current direction and may add a handrail with rubies or an obstacle. randomizeDirection
 * turns the road and queues turn data, which Player reads through directionExist and
 * getTurnDirection. restart lays out the tiles that have not yet collapsed, and the pooled tiles
 * are recycled through ObjectsPool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapBuilder : MonoBehaviour
{
    /// <summary>
    /// Placed tiles that have not yet collapsed, oldest first. The next tile to collapse is held
    /// apart in nextTile.
    /// </summary>
    private Queue<Tile> tiles;
    private ObjectsPool objPool;
    /// <summary>
    /// World position of the newest tile. Each new tile is placed one unit away from it.
    /// </summary>
    private Vector3 lastTilePosition;

    enum BuildDirection { RIGHT, LEFT, FORWARD }
    [SerializeField]
    private Camera _camera;
    [SerializeField]
    private Player player;
    /// <summary>
    /// Number of tiles built since the last direction change. It gates turns, handrails and
    /// obstacles, and is reset to 0 by randomizeDirection and restart.
    /// </summary>
    private int buildCycle;
    /// <summary>
    /// Y rotation given to new tiles: -90 on a side run, 0 on a forward run.
    /// </summary>
    private float correctiveRotationY;
    /// <summary>
    /// One entry per turn. The key is the player's target Y angle (-90, 90 or 0). The value is the
    /// line to snap to: a z value for a turn onto a side run, an x value for a turn back to
    /// forward.
    /// </summary>
    private Queue<KeyValuePair<float, Vector3>> directions;
    /// <summary>
    /// Obstacle count given to the last obstacle tile. After a 3, the next obstacle tile gets 1 or
    /// 2.
    /// </summary>
    private int lastAmountOfHoles;
    private Tile nextTile;
    /// <summary>
    /// A handrail is placed when Random.Range(0, 5) returns 0, a 1 in 5 chance on each eligible
    /// tile.
    /// </summary>
    const int handrailChance = 5;
    const float rubyYPos = 0.7f;
    private float screenHeight;
    private float screenWidth;
    private int startRoadLenght = 10;
    private float tileLifetime = 1f;
    private BuildDirection buildDirection = BuildDirection.FORWARD;
    /// <summary>
    /// Exclusive upper bound of the roll in randomizeDirection, where only 1, 2 and 3 pick a
    /// direction. At 10 the roll is 1 to 9. Each turn lowers the bound, down to no less than 6,
    /// which gives a 3 in 5 chance.
    /// </summary>
    private int randomDirectionRange = 10;
    /// <summary>
    /// Rises by one per turn, up to 15. It raises the odds and size of obstacles in build.
    /// </summary>
    private int difficultLevel = 5;
    private readonly int minTilesInRoad = 12;
    /// <summary>
    /// Tiles since the last handrail or obstacle. Both require a value above 1, so at least one
    /// plain tile always separates them.
    /// </summary>
    private int lastHandrailWas = 2;

    private void Start()
    {
        screenHeight = Screen.height;
        screenWidth = Screen.width;

        // Both queues must exist before buildInitialRoad fills tiles, and startCollapsing dequeues
        // from tiles at once.
        directions = new Queue<KeyValuePair<float, Vector3>>();
        objPool = GetComponent<ObjectsPool>();
        tiles = new Queue<Tile>();
        buildInitialRoad();
        randomizeDirection();
        StartCoroutine(startCollapsing());
    }

    /// <summary>
    /// On restart the queue still holds the tiles not yet collapsed. They are laid out again from z
    /// = -7 and the loop counter skips ahead by their number. With 4 kept tiles, i becomes 4 and 6
    /// new tiles follow, giving 10 in all.
    /// </summary>
    private void buildInitialRoad()
    {
        for (int i = 0; i < startRoadLenght; i++)
        {
            if (i == 0 && tiles.Count > 0)
            {
                i = tiles.Count;
                for (int j = 0; j < tiles.Count; j++)
                {
                    Tile temp = tiles.Dequeue();
                    tiles.Enqueue(temp);
                    if (temp.transform.eulerAngles != Vector3.zero)
                        temp.transform.eulerAngles = Vector3.zero;

                    // The first tile goes to z = -7, where Player.prepareToIntro puts the player.
                    if (j != 0)
                        temp.transform.position = lastTilePosition + Vector3.forward;
                    else
                        temp.transform.position = Vector3.forward * -7;

                    lastTilePosition = temp.transform.position;
                }
            }
            Tile tile = objPool.getTile();
            tiles.Enqueue(tile);
            if (tile.transform.eulerAngles != Vector3.zero)
                tile.transform.eulerAngles = Vector3.zero;
            if (i != 0)
                tile.transform.position = lastTilePosition + Vector3.forward;
            else
                tile.transform.position = Vector3.forward * -7;

            lastTilePosition = tile.transform.position;
        }
    }

    /// <summary>
    /// Queue.Dequeue throws on an empty queue, so callers check directionExist first, as
    /// Player.handleInput does.
    /// </summary>
    internal KeyValuePair<float, Vector3> getTurnDirection()
    {
        return directions.Dequeue();
    }
    internal bool directionExist()
    {
        return directions.Count > 0;
    }

    private void Update()
    {
        // The road is extended while the newest tile's screen point stays below 1.2 screen heights
        // and within a fifth of the screen width beyond either side. Tiles are therefore added
        // only until the road end moves that far out of view.
        Vector3 point = _camera.WorldToScreenPoint(lastTilePosition);
        if (point.y - screenHeight / 5 < screenHeight && point.x - screenWidth / 5 < screenWidth && point.x + screenWidth / 5 > 0)
        {
            build();
        }
    }
    /// <summary>
    /// nextTile is kept out of the queue. At most one tile is released every 0.015 s. The current
    /// tile waits while the queue is empty, so there is always a tile to dequeue next.
    /// </summary>
    private IEnumerator startCollapsing()
    {
        nextTile = tiles.Dequeue();
        while (true)
        {
            if (tiles.Count > 0 && player.allowCollapse(nextTile.transform.position))
            {
                StartCoroutine(observeTile(nextTile));
                nextTile = tiles.Dequeue();
            }
                
            yield return new WaitForSeconds(0.015f);
        }
    }
    /// <summary>
    /// The tile's physics is switched through setKinematic, and a pooled collapse effect is
    /// parented to it. After tileLifetime seconds the tile goes back to the pool, which resets its
    /// blocks and parks it at z = -10.
    /// </summary>
    private IEnumerator observeTile(Tile tile)
    {
        tile.setKinematic(false);
        KeyValuePair<Transform, ParticleSystem[]> particle = objPool.getCollapsingParticle();
        particle.Key.position = tile.transform.position;
        particle.Key.rotation = tile.transform.rotation;
        particle.Key.SetParent(tile.transform);
        for (int i = 0; i < particle.Value.Length; i++)
        {
            particle.Value[i].Clear();
            particle.Value[i].Play();
        }
        yield return new WaitForSeconds(tileLifetime);
        tile.setKinematic(true);
        objPool.pushTile(tile);
    }

    void build()
    {
        // Once a run reaches 12 tiles, a turn may be rolled on each build until one happens.
        if (buildCycle >= minTilesInRoad)
            randomizeDirection();

        Tile tile = objPool.getTile();
        tile.transform.eulerAngles = Vector3.up * correctiveRotationY;

        if (buildDirection == BuildDirection.FORWARD)
        {
            tile.transform.position = lastTilePosition + Vector3.forward;
        }
        else if (buildDirection == BuildDirection.LEFT)
        {
            tile.transform.position = lastTilePosition - Vector3.right;
        }
        else
        {
            tile.transform.position = lastTilePosition + Vector3.right;
        }

        // Handrails are possible only on run tiles 3 to 7 (buildCycle above 2 and below 8), with a
        // 1 in 5 chance each.
        if (lastHandrailWas > 1 && buildCycle < minTilesInRoad - 4 && buildCycle > 2 && Random.Range(0,handrailChance)==0)
        {
            Transform hand = objPool.getHandrail();

            hand.position = tile.transform.position;
            lastHandrailWas = 0;

            Vector3 rubiesStartPos = tile.transform.position;
            // The handrail follows the tile's second block while that block falls, and is released
            // at y = -2.
            StartCoroutine(inheritTransform(hand, tile.transforms[1]));
            rubiesStartPos.y = rubyYPos;

            // Rubies start one unit back along the build direction. For a forward tile at z = 20,
            // the three rubies sit at z = 19, 20 and 21, at height 0.7.
            if (buildDirection == BuildDirection.FORWARD)
            {
                rubiesStartPos -= Vector3.forward;
                hand.eulerAngles = Vector3.zero;
            }
            else if (buildDirection == BuildDirection.LEFT)
            {
                rubiesStartPos += Vector3.right;
                hand.eulerAngles = Vector3.up * -90;
            }
            else
            {
                rubiesStartPos -= Vector3.right;
                hand.eulerAngles = Vector3.up * 90;
            }

            for (int j = 0; j < 3; j++)
            {
                Transform ruby = objPool.getRuby();
                ruby.position = rubiesStartPos;
                if (buildDirection == BuildDirection.FORWARD)
                {
                    rubiesStartPos += Vector3.forward;
                }
                else if (buildDirection == BuildDirection.LEFT)
                {
                    rubiesStartPos -= Vector3.right;
                }
                else
                {
                    rubiesStartPos += Vector3.right;
                }
            }
        }
        else if (lastHandrailWas > 1 && buildCycle < minTilesInRoad - 3 && buildCycle > 1 && Random.Range(0,difficultLevel)>3)
        {
            if (lastAmountOfHoles == 3)
                lastAmountOfHoles = Random.Range(1, 3);

            else
            {
                // The upper bound is exclusive, so at level 5 the count is always 0. At level 8 it
                // is 0 to 3, and the clamp caps higher levels at 3.
                lastAmountOfHoles = Random.Range(0, difficultLevel - 4);
                lastAmountOfHoles = Mathf.Clamp(lastAmountOfHoles, 0, 3);
            }
            tile.randomObstacle(lastAmountOfHoles);
            lastHandrailWas = 0;
        }

        lastTilePosition = tile.transform.position;
        tiles.Enqueue(tile);
        buildCycle++;
        lastHandrailWas++;
    }

    /// <summary>
    /// The coroutine waits until the child has been parented elsewhere or has dropped to y ≤ -2.
    /// Only in the second case is it unparented.
    /// </summary>
    private IEnumerator inheritTransform(Transform children, Transform parent)
    {
        children.SetParent(parent);
        while(children.parent == parent && children.position.y > -2)
        {
            yield return null;
        }
        if(children.position.y <= -2)
        {
            children.SetParent(null);
        }
    }
    /// <summary>
    /// Pooled rubies, handrails and humps are hidden, and the build state returns to its start
    /// values. Directions are cleared so the player cannot take a stale turn.
    /// </summary>
    internal void restart()
    {
        objPool.reset();

        buildDirection = BuildDirection.FORWARD;
        correctiveRotationY = 0;
        directions.Clear();
        difficultLevel = 5;
        randomDirectionRange = 10;
        buildCycle = 0;
        lastAmountOfHoles = 0;
        lastHandrailWas = 2;
        // nextTile is put back at the tail so buildInitialRoad lays it out with the rest.
        // Dequeuing it again afterwards restores the rule that the next tile to collapse is held
        // outside the queue.
        tiles.Enqueue(nextTile);
        // Holes blown in the kept tiles are filled again, as pushTile does for pooled tiles.
        foreach (Tile tile in tiles)
            foreach (Transform block in tile.transforms)
                block.gameObject.SetActive(true);

        buildInitialRoad();

        nextTile = tiles.Dequeue();
    }

    private void randomizeDirection()
    {
        // The roll is an integer from 1 to randomDirectionRange - 1. Any value above 3 keeps the
        // current direction.
        int random = Random.Range(1, randomDirectionRange);
        BuildDirection nextBuildDirection = buildDirection;
        if (random == 1)
        {
            nextBuildDirection = BuildDirection.FORWARD;
        }
        else if (random == 2)
        {
            nextBuildDirection = BuildDirection.RIGHT;
        }
        else if (random == 3)
        {
            nextBuildDirection = BuildDirection.LEFT;
        }

        if (nextBuildDirection != buildDirection)
        {
            buildCycle = 0;

            randomDirectionRange--;
            randomDirectionRange = Mathf.Clamp(randomDirectionRange, 6, 15);

            difficultLevel++;
            difficultLevel = Mathf.Clamp(difficultLevel, 0, 15);

            // Any change away from forward goes to a side run, and any change from a side run goes
            // back to forward, even if RIGHT or LEFT was rolled. Example: the last tile is at
            // (0,0,20) and LEFT is rolled. lastTilePosition becomes (0,0,19) and then (-1,0,19),
            // so the next tile lands at (-2,0,19), and the turn (-90, z = 19) is queued.
            if (buildDirection == BuildDirection.FORWARD)
            {
                lastTilePosition -= Vector3.forward;

                if (nextBuildDirection == BuildDirection.LEFT)
                    lastTilePosition -= Vector3.right;
                else
                    lastTilePosition += Vector3.right;
                buildDirection = nextBuildDirection;
                correctiveRotationY = -90;

                directions.Enqueue(new KeyValuePair<float, Vector3>(nextBuildDirection == BuildDirection.LEFT ? -90 : 90, Vector3.forward * lastTilePosition.z));
            }
            else
            {
                // Example: a left run ends at (-5,0,19). Stepping back gives (-4,0,19) and then
                // (-4,0,20). The turn (0, x = -4) is queued, and forward tiles resume at z = 21.
                if(buildDirection == BuildDirection.LEFT)
                    lastTilePosition += Vector3.right;
                else
                    lastTilePosition -= Vector3.right;
             
                lastTilePosition += Vector3.forward;

                correctiveRotationY = 0;
                buildDirection = BuildDirection.FORWARD;

                directions.Enqueue(new KeyValuePair<float, Vector3>(0, Vector3.right * lastTilePosition.x));
            }
        }
    }
}
