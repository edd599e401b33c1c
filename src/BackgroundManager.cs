/*
 * Loads one additive background scene at a time, chosen by name through the static
 * OnBackgroundUpdated event, and sets the on-screen text color for the chosen theme.
 * StageBackgroundScene maps unknown names to a default, sets the text color, and then either loads
 * the first scene or swaps the previous scene for the new one. previousScene and currentScene
 * carry that state from one call to the next. The static Instance is set in Start, and
 * IsCurrentScene and LoadCurrentScene read its state, so they depend on Start having already run.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class BackgroundManager : MonoBehaviour
{
    //Variables de gestor de fondos para revisar si existe
    private static BackgroundManager Instance;

    /// <summary>
    /// Name of the scene loaded by the last StageBackgroundScene call; null or empty means no
    /// background has been loaded yet.
    /// </summary>
    private string previousScene;

    private readonly string DEFAULT_SCENE = "default";      //Escena por default en caso de que no exista la escena con ocurrencia exacta

    //Escena actual --> Preferentemente cuando se carga la escena(aka esta visible en el juego)
    private string currentScene;

    public static readonly string UPDATE_SCENE = "Update";      //Escena en dado caso de update tiene que ser una diferente(Aun no se le ha asignado una escena en si)


    /// <summary>
    /// Every enabled BackgroundManager subscribes, so invoking this runs StageBackgroundScene on
    /// each of them.
    /// </summary>
    public static Action<string> OnBackgroundUpdated; //Variable global de background para mandar a lalamar el evento


    // Start is called before the first frame update
    void Start()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnEnable()
    {
        OnBackgroundUpdated += StageBackgroundScene;
    }

    private void OnDisable()
    {
        OnBackgroundUpdated -= StageBackgroundScene;
    }

    // Verifica si el nombre de la escena existe en el sistema
    public bool IsValidScene(string sceneName)
    {
        // Only exact, case-sensitive names of BackgroundScenes members pass; "Invierno", for
        // example, fails and falls back to the default scene.
        return Enum.IsDefined(typeof(BackgroundScenes), sceneName);
    }

    public void StageBackgroundScene(string sceneName)
    {
        currentScene = IsValidScene(sceneName) ? sceneName : DEFAULT_SCENE;

        SetTextColor(currentScene);

        // Si empieza al iniciar la primera escena(aka no hay escena anterior cargada)
        // ej: si tu anterior escena es rayitos brillantes y tu escena actual es Q TUT GUY, n uqiere decir que carguen y se descarguen ambas escenas.
        // Asi que el previousScene siempre sera la primera cargada
        if (string.IsNullOrEmpty(previousScene))
        {
            // The load is additive, so the background sits alongside the scenes that are already
            // open.
            SceneManager.LoadScene(currentScene, LoadSceneMode.Additive);
            previousScene = currentScene; // Guardamos como la escena inicial anterior la cargada por primera vez
        }
        else
        {
            if(currentScene == previousScene) { return; } // Si la nueva escena que se va a cargar es igual a la actualmente cargada, pues no hacemos nada
            
            // Descargamos la escena anterior
            UnloadPreviousScene();

            // Cargamos la escena nueva
            SceneManager.LoadScene(currentScene, LoadSceneMode.Additive);
            previousScene = currentScene; // Actualiza la escena actual después de cargar la nueva
        }
    }

    // Este método se llama para descargar la escena anterior cuando se carga una nueva escena
    public void UnloadPreviousScene()
    {

        // The unload is asynchronous and not awaited, so the old scene and the new one can both be
        // loaded for a short time.
        Scene checkPreviousScene = SceneManager.GetSceneByName(previousScene);

        if (checkPreviousScene.isLoaded)
        {
            SceneManager.UnloadSceneAsync(checkPreviousScene); // Descargamos la escena anterior
        }
    }

    // Este método se llama para descargar la escena actual
    public void UnloadCurrentScene()
    {
        Scene checkCurrentScene = SceneManager.GetSceneByName(currentScene);

        if (checkCurrentScene.isLoaded)
        {
            SceneManager.UnloadSceneAsync(checkCurrentScene); // Descargamos la escena actual
        }
    }


    private void SetTextColor(string themeName)
    {
        // invierno, zeus and ruleta get black text; every other theme, including the default, gets
        // white text.
        if (themeName.Equals(BackgroundScenes.invierno.ToString()) || themeName.Equals(BackgroundScenes.zeus.ToString()) || themeName.Equals(BackgroundScenes.ruleta.ToString()))
        {
            AssetManager.SetColorMacAndGameVersionColor(Color.black);
        }
        else
        {
            AssetManager.SetColorMacAndGameVersionColor(Color.white);
        }
    }

    public static bool IsCurrentScene(string scene)
    {
        return scene.Equals(Instance.currentScene);
    }

    public void LoadCurrentScene()
    {
        // Falls back to the default scene when nothing has been staged yet, so calling this before
        // any StageBackgroundScene still shows a background.
        if (string.IsNullOrEmpty(Instance.currentScene))
        {
            SceneManager.LoadScene(Instance.DEFAULT_SCENE, LoadSceneMode.Additive);
        }
        else
        {
            SceneManager.LoadScene(Instance.currentScene, LoadSceneMode.Additive);
        }
    }
}
