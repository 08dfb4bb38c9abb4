/*
 * Enables the Animator on targetObject delay seconds after Start via a coroutine; it does nothing
 * if the target or its Animator is missing or the Animator is already enabled.
 */
using UnityEngine;
using System.Collections;

public class AnimatorActivator : MonoBehaviour
{
    public GameObject targetObject; // 分けた対象オブジェクト
    public float delay = 0f;        // ディレイ時間（秒）

    void Start()
    {
        StartCoroutine(ActivateAnimatorWithDelay());
    }

    private IEnumerator ActivateAnimatorWithDelay()
    {
        yield return new WaitForSeconds(delay);
        ActivateAnimator();
    }

    private void ActivateAnimator()
    {
        if (targetObject != null)
        {
            Animator anim = targetObject.GetComponent<Animator>();
            if (anim != null && !anim.enabled)
            {
                anim.enabled = true;
            }
        }
    }
}
