/*
 * Spins its object about the z axis at 100 degrees per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingSprite : MonoBehaviour
{
    private const float speed = 100f;

    public void Update()
    {
        transform.Rotate(Vector3.forward * Time.deltaTime * speed);
    }
}
