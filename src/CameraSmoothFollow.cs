/*
 * Keeps the camera trailing the player at the offset and yaw gap it had at scene start, turning
 * the offset when the player faces sideways. Start records the start pose, then restart resets it
 * and disables this component, so following waits until something re-enables it.
 */
using UnityEngine;

public class CameraSmoothFollow : MonoBehaviour {

    [SerializeField]
    private Transform target;


    private Player player;

    private float rotationOffsetY;
    private Vector3 positionOffset;

    private float curVel;
    private readonly float SMOOTHTIME_POSITION = 0.1f;

    private Vector3 startPos;
    private Quaternion startRot;

    // Use this for initialization
    void Start()
    {
        startPos = transform.position;
        startRot = transform.rotation;

        // Captured once, so the camera keeps the gap it was placed with.
        rotationOffsetY = target.eulerAngles.y - transform.eulerAngles.y;
        positionOffset = target.position - transform.position;

        player = target.gameObject.GetComponent<Player>();
        player.prepareToIntro();
        restart();
    }
    

    void Update()
    {
        Vector3 curPos = transform.position;
        Vector3 curRot = transform.eulerAngles;

        if (player.targetYAngle == 0f)
        {
            // Each frame covers 10% of the remaining distance, and the height stays as it is.
            transform.position = Vector3.Lerp(curPos, new Vector3(target.position.x - positionOffset.x, curPos.y, target.position.z - positionOffset.z), SMOOTHTIME_POSITION);
        }
        else if (player.targetYAngle == -90f)
        {
            // The offset is turned a quarter: offset (2, _, 5) puts the camera at target x+5, z-2.
            transform.position = Vector3.Lerp(curPos, new Vector3(target.position.x + positionOffset.z, curPos.y, target.position.z - positionOffset.x), SMOOTHTIME_POSITION);
        }
        else
        {
            transform.position = Vector3.Lerp(curPos, new Vector3(target.position.x - positionOffset.z, curPos.y, target.position.z + positionOffset.x), SMOOTHTIME_POSITION);
        }

        transform.eulerAngles = new Vector3(curRot.x, target.eulerAngles.y - rotationOffsetY, curRot.z);
    }

    internal void restart()
    {
        transform.position = startPos;
        transform.rotation = startRot;
        this.GetComponent<CameraSmoothFollow>().enabled = false;
    }
}
