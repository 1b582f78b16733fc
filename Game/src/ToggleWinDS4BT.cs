/*
 * On the key press, a coroutine flips the Windows DS4 Bluetooth binding flag and restarts the
 * input manager object across frames. It then unjoins every player, clears their characters and
 * loads the main menu on its main screen.
 */
using UnityEngine;
using System.Collections;
using InControl;

// Requirements:
// * Toggle the Bluetooth DS4 bindings on Windows, then reset players and reload the main menu.
public class ToggleWinDS4BT : MonoBehaviour
{
    public KeyCode ToggleKey = KeyCode.F9;

    void Update()
    {
        if (Input.GetKeyDown(ToggleKey))
            StartCoroutine(ToggleThenReload());
    }

    IEnumerator ToggleThenReload()
    {
        InControlManager.Instance.UseBluetoothDS4BindsOnWindows = !InControlManager.Instance.UseBluetoothDS4BindsOnWindows;
        InControlManager.Instance.gameObject.SetActive(false);
        // Each yield lets a frame pass, so the disable and the re-enable of the input manager
        // happen on separate frames.
        yield return null;
        InControlManager.Instance.gameObject.SetActive(true);
        yield return null;
        foreach (var pack in Manager<PlayerManager>.Inst.PlayerPacks)
        {
            pack.Status = PlayerStatus.Unjoined;
            pack.Character = null;
        }
        // Set before the load, so the menu opens on the main screen.
        Menu.ScreenOnLoad = Menu.Screen.Main;
        Manager<LevelManager>.Inst.Load("MainMenu");
    }
}
