using UnityEngine;
using UnityEngine.UI;

// Controls the score and GameOver UI
public class UIController : MonoBehaviour {

	[SerializeField]
	private Text score;  // Score ui during the run
	[SerializeField]
	private Text finalScore;  // Score ui for GameOver
	[SerializeField]
	private RectTransform rubyImg;  // Rect transform for the ruby image next to the score
	[SerializeField]
	internal Text bestScore;  // Text showing the stored best score
	private int currentScore;  // Current score for current run of the game
	private Animator animator;  // Animation of score changing

	/// <summary>
	/// Set the animator
	/// </summary>
	private void Start () {
		animator = GetComponent<Animator> ();
	}

	/// <summary>
	/// Retrieve the screen position of the ruby image.
	/// </summary>
	/// <returns>Screen position of ruby image</returns>
	internal Vector2 getScoreScreenPosition(){
		// Assumes the ruby image uses world positions that the main camera can project; null
		// Camera.main would throw.
		return Camera.main.WorldToScreenPoint (rubyImg.transform.position);
	}

	/// <summary>
	/// Adds a score and update the score text
	/// </summary>
	internal void addScore(){
		currentScore++;
		score.text = currentScore.ToString ();
		animator.SetTrigger ("addScore");
	}

	/// <summary>
	/// Assign the final score to the UI.
	/// </summary>
	/// <param name="gameOver">Boolean to indicate if player is dead</param>
	internal void setFinalScore(bool gameOver){
		finalScore.text = currentScore.ToString ();  // Final score of the current game
		animator.SetBool ("gameOver", gameOver);  // Animator parameter for the game over state
		if (gameOver) {
			// Both the check and the fallback text use 0 when no best score is stored yet.
			if (currentScore > PlayerPrefs.GetInt("bestScore",0)){
				bestScore.fontSize = 190;  // Indicates a new best score by enlarging the text
				bestScore.text = "NEW BEST";
				// Best score is only written when strictly beaten, so tying it shows the old
				// value.
				PlayerPrefs.SetInt ("bestScore", currentScore);  // Update the best score
			}else {
				bestScore.text = "your best is " + PlayerPrefs.GetInt ("bestScore",0).ToString ();
				bestScore.fontSize = 90;
			}
			// Reset runs after the best-score check because that check reads currentScore.
			currentScore = 0;
			// Set directly, since no score trigger should play on reset.
			score.text = "0";
			bestScore.gameObject.SetActive (true);  // Enable the bestscore text box after game over
		}
	}

	/// <summary>
	/// Change the state of the UI
	/// </summary>
	internal void changeState(){
		animator.SetTrigger ("changeState");
	}
}
