/*
 * Passes the Resources text asset "encrypted" to EnvLoader during Awake.
 */
using UnityEngine;

public class StartupEnvLoader : MonoBehaviour
{
    private void Awake()
    {
        EnvLoader.LoadEncryptedEnvFromResources(Resources.Load<TextAsset>("encrypted"));
    }
}
