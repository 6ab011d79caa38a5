using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void LaunchGame()
    {
        // Loaded by name; the scene must be in the build list.
        SceneManager.LoadScene("PlatformHell");
    }
    public void GoFacebook()
    {
        // Opens in the system browser or app.
        Application.OpenURL("https://www.facebook.com/Zalteto");
    }

    public void GoTwitter()
    {
        Application.OpenURL("https://twitter.com/ZaltetoPlay");
    }
}
