/*
 * Declares an empty MonoBehaviour component that has no fields or behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtraWideScaler : MonoBehaviour

{
}
