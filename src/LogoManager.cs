using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Logo scene: starts the shared data and the helper SDK, waits until the user data is loaded,
/// then goes to the lobby.
/// </summary>
public class LogoManager : MonoBehaviour
{
	void Start()
	{
		GameObject.Find("SharedData").GetComponent<SharedData>().InitData();
		DataManager.Instance.InitHelper();

		StartCoroutine(CoWaitInit());
	}

	IEnumerator CoWaitInit()
	{
		while (!DataManager.Instance.InitCompleted())
		{
			yield return null;
		}
		SceneManager.LoadScene("Lobby");
	}
}
