/*
 * Start and Update are empty, so this component does nothing.
 */
using Spine.Unity;
using Spine;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class SummonSrollList : MonoBehaviour
{
    void Start()
    {
        
    }
    
    void Update()
    {
        
    }

}
