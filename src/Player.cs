/*
 * Moves and controls the skater. While isPlaying, Update moves it along its local forward axis by
 * velocity, eases it sideways toward targetPosition, and casts a short line downward to sort out
 * ground, rubies (layer 10), humps (layer 9) and rails (layer 8). handleInput sets jumps, lane
 * shifts and turns, taking turn data queued by MapBuilder. MapBuilder calls allowCollapse before
 * dropping a tile. startGameOver sets isFalling. After one second, restartGame resets the map,
 * camera and player, and isPlaying stays false until startGame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    private enum Positions { LEFT, CENTER, RIGHT }
    [SerializeField]
    private MapBuilder mapBuilder;
    [SerializeField]
    private Transform skate;
    [SerializeField]
    private inputControll input;
    /// <summary>
    /// Local-space speed in units per second. Landing resets it to 4 forward.
    /// </summary>
    private Vector3 velocity = new Vector3(0f, 0f, 4f);
    /// <summary>
    /// Per second, gravity adds -50 on y and -1 on local z.
    /// </summary>
    private readonly Vector3 gravity = new Vector3(0, -50f, -1f);
    /// <summary>
    /// Lane target. Only x is used on forward runs and only z on side runs.
    /// </summary>
    private Vector3 targetPosition = Vector3.zero;
    private bool isGrounded;
    private bool isFalling;
    private Animator playerAnimator;
    private RaycastHit hit;
    /// <summary>
    /// Instance ID of the hump being stood on. moveDown stops once the shared hit reports a
    /// different collider.
    /// </summary>
    private int currentHumpID;
    /// <summary>
    /// 0 on forward runs, -90 or 90 on side runs. It selects the lateral axis in Update and in
    /// allowCollapse.
    /// </summary>
    internal float targetYAngle;
    private bool needToAlignRotation;
    private readonly float SMOOTHTIME = 0.055f;
    private float RUBY_SMOOTHTIME = 0.1f;
    private float curVel;
    const float SMOOTHTIME_ROTATION = 0.1f;
    private Vector3 scoreScreenPosition;
    [SerializeField]
    private UIController UI;

    [SerializeField]
    private CameraSmoothFollow _camera;
    [SerializeField]
    private AudioController _audio;
    [SerializeField]
    private AdController ad;
    private Quaternion skateSlidingRotation;
    private Quaternion startSkateRotation;
    const float SKATE_ROT_MAX_DELTA = 180;

    private bool triggerFallIsSet;
    internal bool isPlaying;
    private Vector3 skateStartPos;
    private const float humpMoveDownSpeed = 10;

    void Start()
    {
        skateSlidingRotation = Quaternion.Euler(-88, -34, 90);
        startSkateRotation = Quaternion.Euler(-90, 0, 90);
        playerAnimator = GetComponentInChildren<Animator>();
        scoreScreenPosition = UI.getScoreScreenPosition();
        skateStartPos = skate.transform.position;
    }

    void Update()
    {
        if (isPlaying)
        {
            if (needToAlignRotation)
            {
                // The remaining angle shrinks by 10% each frame. The flag clears only when the
                // angles match exactly.
                float angle = Mathf.LerpAngle(transform.eulerAngles.y, targetYAngle, SMOOTHTIME_ROTATION);
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, angle, transform.eulerAngles.z);

                if (targetYAngle == transform.eulerAngles.y)
                {
                    needToAlignRotation = false;
                }
            }

            // TransformPoint applies the velocity in local space, so after a turn the motion
            // follows the new heading.
            transform.position = transform.TransformPoint(velocity * Time.deltaTime);


            // Only the lateral coordinate of targetPosition is kept. The other two follow the
            // player, so the Lerp below only shifts lanes.
            if (targetYAngle == 0)
                targetPosition = new Vector3(targetPosition.x, transform.position.y, transform.position.z);
            else
                targetPosition = new Vector3(transform.position.x, transform.position.y, targetPosition.z);

            transform.position = Vector3.Lerp(transform.position, targetPosition, SMOOTHTIME);

            // The player counts as airborne if the line from 1 above to 0.2 below hits nothing, or
            // hits a ruby while not grounded, so rubies never stop a fall. Dropping below y = -1
            // ends the run.
            if (!Physics.Linecast(transform.position + Vector3.up, transform.position - Vector3.up * 0.2f, out hit) ||
                (hit.collider.gameObject.layer == 10 && !isGrounded))
            {
                velocity += gravity * Time.deltaTime;
                if (transform.position.y < -1 && !isFalling)
                    startGameOver();

                if (isGrounded)
                    isGrounded = false;
            }

            // The cast leaves hit.collider null when it found nothing, so this block runs only on
            // an actual contact.
            if (hit.collider != null)
            {
                if (hit.collider.gameObject.layer == 10 && !isFalling)
                {
                    StartCoroutine(moveRuby(hit.collider.gameObject.transform));
                }
                else
                {
                    if (!isGrounded)
                    {
                        isGrounded = true;
                        // Landing on a hump starts it sinking. Landing on a rail sets y to 0.66
                        // and starts a slide. Landing elsewhere below y = 0.02 snaps y to 0. Each
                        // landing also cancels jump and gravity speed.
                        if (hit.collider.gameObject.layer == 9)
                        {
                            currentHumpID = hit.collider.GetInstanceID();
                            StartCoroutine(moveDown(hit.collider.transform));
                        }
                        else if (!isFalling && hit.collider.gameObject.layer == 8)
                        {
                            transform.position = new Vector3(transform.position.x, 0.66f, transform.position.z);
                            StartCoroutine(makeSliding());
                        }
                        else if (transform.position.y < 0.02)
                        {
                            transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
                        }
                        velocity = Vector3.forward * 4f;
                    }
                }
            }

            // Humps straight ahead end the run, unless the player is on a handrail.
            if (!isFalling && Physics.Linecast(transform.position, transform.TransformPoint(Vector3.forward * 0.45f), 1 << 9))
            {
                if (hit.collider == null || hit.collider.gameObject.layer != 8)
                    startGameOver();
            }

            // The fall animation is triggered once per fall. If the player is airborne, the skate
            // is detached and dropped. Movement stops once the player is grounded.
            if (isFalling)
            {
                if (!triggerFallIsSet)
                {
                    if (!isGrounded)
                        StartCoroutine(moveSkate());
                    playerAnimator.SetTrigger("fall");
                    triggerFallIsSet = true;
                }
                if (isGrounded)
                {
                    isPlaying = false;
                    velocity = Vector3.zero;
                }
            }
        }
    }

    internal void startGameOver()
    {
        _audio.onGameOver();
        isFalling = true;
        UI.changeState();
        UI.setFinalScore(true);
        StartCoroutine(restartGame());
        input.setState(inputControll.State.ANIMATION_TRANSACTION);
    }

    /// <summary>
    /// The one-second wait lets the fall play out. The player is placed at z = -7, the start of the
    /// rebuilt road, and stays idle with isPlaying false until startGame.
    /// </summary>
    private IEnumerator restartGame()
    {
        yield return new WaitForSeconds(1);
        transform.eulerAngles = Vector3.zero;
        input.setState(inputControll.State.OVER);
        mapBuilder.restart();
        prepareToIntro();
        triggerFallIsSet = false;
        isFalling = false;
        isGrounded = false;
        _camera.restart();
        playerAnimator.SetTrigger("idle");
        skate.SetParent(transform);
        skate.position = skateStartPos;
        skate.localRotation = startSkateRotation;
        velocity = new Vector3(0, 0, 4);
        targetPosition = Vector3.zero;
        targetYAngle = 0;
        isPlaying = false;
        ad.showAd();
    }

    private IEnumerator moveRuby(Transform ruby)
    {
        // A flying ruby is no longer hit, so it is collected once.
        ruby.GetComponent<Collider>().enabled = false;
        _audio.onGotCoin();
        // The ruby is moved in screen space, covering 10% of the remaining gap to the score each
        // frame. It stops when it is within one pixel of the score's x. If a fall starts, the ruby
        // is left where it is and no score is added.
        Vector3 startScreenPos = Camera.main.WorldToScreenPoint(ruby.position);
        while (startScreenPos.x < scoreScreenPosition.x - 1)
        {
            if (isFalling)
                yield break;

            startScreenPos = Vector3.Lerp(startScreenPos, scoreScreenPosition, RUBY_SMOOTHTIME);
            ruby.position = Camera.main.ScreenToWorldPoint(startScreenPos);
            yield return null;
        }
        ruby.gameObject.SetActive(false);
        UI.addScore();
    }

    /// <summary>
    /// The idle animation is restored only if the player leaves the rail below y = 0.8.
    /// </summary>
    private IEnumerator makeSliding()
    {
        playerAnimator.SetTrigger("slide");
        StartCoroutine(rotateSkate(skate));
        while (isGrounded)
        {
            yield return null;
        }

        if (transform.position.y < 0.8)
        {
            playerAnimator.ResetTrigger("idle");
            playerAnimator.SetTrigger("idle");
        }
    }
    /// <summary>
    /// The skate turns to the sliding pose at 180 degrees per second while grounded, then turns
    /// back the same way. A fall freezes it.
    /// </summary>
    private IEnumerator rotateSkate(Transform skate)
    {
        while (isGrounded)
        {
            if (skate.localRotation != skateSlidingRotation && !isFalling)
            {
                skate.localRotation = Quaternion.RotateTowards(skate.localRotation, skateSlidingRotation, SKATE_ROT_MAX_DELTA * Time.deltaTime);
            }
            yield return null;
        }
        while (skate.localRotation != startSkateRotation && !isFalling)
        {
            skate.localRotation = Quaternion.RotateTowards(skate.localRotation, startSkateRotation, SKATE_ROT_MAX_DELTA * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// The skate is detached and dropped at 50 units per second until it is below y = -0.1.
    /// </summary>
    private IEnumerator moveSkate()
    {
        skate.SetParent(null);
        while (skate.position.y > -0.1f)
        {
            skate.position += Vector3.up * -50 * Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// A jump needs y ≥ 50 and sets velocity (0,12,6). Lane shifts need |x| &gt; 50 and move the
    /// target one unit sideways in local space. Any other input with y &lt; 50 takes the next
    /// queued turn, if there is one.
    /// </summary>
    internal void handleInput(Vector2 direction)
    {
        if (!isFalling)
        {
            if (direction.y >= 50 && isGrounded)
            {
                playerAnimator.SetTrigger("jump");
                isGrounded = false;
                velocity = new Vector3(0, 12, 6);
            }
            if (direction.x > 50)
            {
                playerAnimator.SetTrigger("right");
                targetPosition = transform.TransformPoint(Vector3.right);
            }
            else if (direction.x < -50)
            {
                playerAnimator.SetTrigger("left");
                targetPosition = transform.TransformPoint(-Vector3.right);
            }
            else if (direction.y < 50)
            {
                if (!mapBuilder.directionExist())
                    return;

                KeyValuePair<float, Vector3> direct = mapBuilder.getTurnDirection();
                targetYAngle = direct.Key;
                // The player is snapped onto the turn line only within 1.5 units of it. Example:
                // for the turn (-90, z = 19) at z = 18.2, the gap of -0.8 sets targetPosition to z
                // = 19. Outside that range the player only rotates.
                if ((direct.Key == 0 && (transform.position.x - direct.Value.x >= -1.5f && transform.position.x - direct.Value.x <= 1.5f) ||
                    direct.Key != 0 && transform.position.z - direct.Value.z >= -1.5f && transform.position.z - direct.Value.z <= 1.5f))
                {
                    targetPosition = direct.Value;
                }
                needToAlignRotation = true;
            }
        }

    }

    /// <summary>
    /// On forward runs a tile may drop once it is at least 1.5 units behind the player. Example:
    /// player at z = 10 and tile at z = 8.4 gives 1.6, so it drops. On side runs the check uses the
    /// absolute x gap.
    /// </summary>
    internal bool allowCollapse(Vector3 tilePosition)
    {
        return (targetYAngle == 0 && transform.position.z - tilePosition.z >= 1.5f) ||
            (targetYAngle != 0 && Mathf.Abs(transform.position.x - tilePosition.x) >= 1.5f);
    }

    private IEnumerator moveDown(Transform hump)
    {
        // The hump sinks at 10 units per second while it is stood on. If the player leaves it or
        // the shared hit moves to another collider, sinking stops and grounded is cleared.
        while (hump.position.y > -0.666f)
        {
            if (!isGrounded || hit.collider.GetInstanceID() != currentHumpID)
            {
                isGrounded = false;
                yield break;
            }
            hump.position -= Vector3.up * humpMoveDownSpeed * Time.deltaTime;
            yield return null;
        }
        // Once fully sunk, the hump releases dust and a pooled ruby that flies to the score, and
        // drops one more unit.
        ParticleSystem particle = GameController.instance.pool.dust;
        particle.Play();
        particle.transform.position = hump.position;
        Transform ruby = GameController.instance.pool.getRuby();
        ruby.position = hump.position + Vector3.up;
        StartCoroutine(moveRuby(ruby));
        hump.position -= Vector3.up * 1;
    }

    internal void prepareToIntro()
    {
        transform.position = Vector3.forward * -7;
    }

    internal void startGame()
    {
        isPlaying = true;
        StartCoroutine(observePlayerPosWhileIntro());
    }

    /// <summary>
    /// Camera follow turns on once the player has run from z = -7 to z = 0.
    /// </summary>
    IEnumerator observePlayerPosWhileIntro()
    {
        while (transform.position.z < 0)
        {
            yield return null;
        }
        _camera.enabled = true;
    }
}
