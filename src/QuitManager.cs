/*
 * Closes the application on the frame Escape is first pressed.
 */
using UnityEngine;

public class QuitManager : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
