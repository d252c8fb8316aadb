using UnityEngine;

public class AudioController : MonoBehaviour
{
	[SerializeField]
	internal AudioClip GO,gotCoin;
	internal AudioSource source;

	void Awake()
	{
		source = GetComponent<AudioSource>();
	}

	void Start()
	{
		source.Play();
	}

	internal void onGameOver()
	{
		source.Stop();
		source.PlayOneShot(GO);
	}

	internal void onGotCoin()
	{
		source.PlayOneShot(gotCoin);
	}

	internal void onStartGame()
	{
		source.Play();
	}
	#if UNITY_ANDROID || UNITY_IOS

	void OnApplicationPause(bool pause)
    {
		if (pause)
			source.Pause();
		else
			source.UnPause();
    }
	#endif
}
