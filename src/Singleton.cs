/*
 * Gives each component type T one shared instance. The getter returns the cached instance, else
 * finds one in the scene, else creates a GameObject named Controller carrying T. Awake keeps the
 * first instance and destroys the GameObject of any later duplicate.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Component
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    GameObject obj = new GameObject("Controller");
                    instance = obj.AddComponent<T>();
                }
            }

            return instance;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this as T;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }
}
