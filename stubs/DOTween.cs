// Stand-in for the DOTween library's DG.Tweening (camera shake only), written for these scripts; not DOTween's code.
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public class Tweener
    {
    }

    public static class ShortcutExtensions
    {
        class Runner : MonoBehaviour
        {
        }

        static Runner runner;

        /// <summary>
        /// The returned Tweener is empty and cannot control the shake, and randomness is ignored,
        /// unlike DOTween, which uses it to vary the shake direction.
        /// </summary>
        public static Tweener DOShakePosition(this Camera target, float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            if (runner == null)
            {
                runner = new GameObject("DOTween").AddComponent<Runner>();
            }
            runner.StartCoroutine(Shake(target.transform, duration, strength, vibrato, fadeOut));
            return new Tweener();
        }

        static IEnumerator Shake(Transform t, float duration, float strength, int vibrato, bool fadeOut)
        {
            Vector3 start = t.position;
            float step = 1f / Mathf.Max(1, vibrato);
            float elapsed = 0, next = 0;
            while (elapsed < duration && t != null)
            {
                if (elapsed >= next)
                {
                    float s = fadeOut ? strength * (1 - elapsed / duration) : strength;
                    t.position = start + new Vector3(Random.Range(-s, s), Random.Range(-s, s), Random.Range(-s, s));
                    next += step;
                }
                yield return null;
                elapsed += Time.deltaTime;
            }
            if (t != null)
            {
                t.position = start;
            }
        }
    }
}
