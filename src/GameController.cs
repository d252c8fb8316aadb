/*
 * Keeps the first GameController as a static instance holding the object pool; later copies
 * destroy their own game object.
 */
using UnityEngine;

public class GameController : MonoBehaviour
{
    [SerializeField]
    internal ObjectsPool pool;

    internal static GameController instance;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this.gameObject);
        }
    }
}
