/*
 * On Action1, reloads the active scene by its build index through the level manager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReloadLevelOnCursorAction : MonoBehaviour
{
	void OnCursorInputAction1()
	{
		Manager<LevelManager>.Inst.Load(SceneManager.GetActiveScene().buildIndex);
	}
}
