using UnityEngine;
using UnityEngine.SceneManagement;

public class Reset : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.PageDown))
        {
            // This loads build index 0, not the current scene, so PageDown always goes back to the
            // first scene in the build list.
            SceneManager.LoadScene(0);
        }
    }
}
