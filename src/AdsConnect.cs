/*
 * Holds one public static field of its own type and nothing else.
 */
using UnityEngine;

public class AdsConnect : MonoBehaviour
{
	public static AdsConnect AC;
}
