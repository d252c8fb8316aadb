using System.Collections;
using UnityEngine;

public class inputControll : MonoBehaviour
{
    internal enum State
    {
        MENU,
        GAME,
        OVER,
        ANIMATION_TRANSACTION,
        PAUSE

    };

    Vector2 direction;

    [SerializeField]
    private Player player;
    [SerializeField]
    private UIController UI;

    private State currentState = State.MENU;

    [SerializeField]
    private AudioController _audio;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            switch (currentState)
            {
                case State.MENU:
                    break;
                // A press while resuming is the start of a swipe that ends in GAME.
                case State.ANIMATION_TRANSACTION:
                case State.GAME:

                    onTouchDown();
                    break;
                default:
                    break;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            switch (currentState)
            {

                case State.MENU:
                    UI.changeState();
                    player.startGame();
                    currentState = State.GAME;
                    break;
                case State.GAME:

                    onTouchUp();
                    break;
                case State.OVER:
                    _audio.onStartGame();
                    currentState = State.MENU;
                    UI.changeState();
                    UI.bestScore.gameObject.SetActive(false);
                    break;
                case State.PAUSE:
                    UI.changeState();
                    StartCoroutine(changeStateDelayed(State.GAME, 0.5f));
                    break;
                default:
                    break;
            }
        }
        else if(Input.GetKeyUp(KeyCode.Escape))
        {
            #if UNITY_ANDROID
            Application.Quit();
            #endif
        }
    }

    private IEnumerator changeStateDelayed(State state, float delayTime)
    {
        currentState = State.ANIMATION_TRANSACTION;
        yield return new WaitForSeconds(delayTime);
        currentState = state;
        player.isPlaying = true;
        _audio.source.Play();
    }

    private void onTouchDown()
    {
        direction = Input.mousePosition;
    }

    private void onTouchUp()
    {
        direction = ((Vector2)Input.mousePosition - direction);
        player.handleInput(direction);
    }

	internal void setState(State state)
	{
		currentState = state;
	}

    #if UNITY_ANDROID || UNITY_IOS

	void OnApplicationPause(bool pause)
    {
		if (currentState == State.GAME) {
			currentState = State.PAUSE;
			UI.setFinalScore(false);
			UI.changeState();
			player.isPlaying = false;
		}
    }
	#endif
}
