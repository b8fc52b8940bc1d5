/*
 * Plays a timed explosion on the sub: a sound at once, each explosion object switched on 0.25 s
 * after the previous one, a one-second hold, then everything hidden again. With three explosions
 * they appear at 0.25, 0.5 and 0.75 s and the sequence ends at 1.75 s.
 */
using DG.Tweening;
using UnityEngine;

public class SubDamage : MonoBehaviour
{
    [SerializeField] private Transform parent = null;
    [SerializeField] private GameObject[] explosions = null;

    private void OnEnable()
    {
        ResetExplosion();
    }

    private void OnDisable()
    {
        ResetExplosion();
        // The sequence is tagged with this component, so disabling kills it without running
        // OnComplete.
        DOTween.Kill(this, false);
    }

    public void ResetExplosion()
    {
        foreach (GameObject explosion in explosions)
        {
            explosion.SetActive(false);
        }
    }

    public void PlayExplosion()
    {
        ResetExplosion();
        if (parent)
            parent.gameObject.SetActive(true);
        float frame = 0;
        Sequence explosion = DOTween.Sequence();
        explosion.SetId(this);

        explosion.InsertCallback(frame, () => {
            SoundManager.PlayClip(SoundEffects.Type.SubExplode);
        });

        for (int i = 0; i < explosions.Length; i++)
        {
            frame += .25f;
            // Copying the element into a local gives each callback its own object to activate.
            GameObject thisExplosion = explosions[i];
            explosion.InsertCallback(frame, () =>
            {
                thisExplosion.SetActive(true);
            });
        }

        explosion.AppendInterval(1f);

        explosion.OnComplete(() =>
        {
            ResetExplosion();
            if (parent)
                parent.gameObject.SetActive(false);
        });

        explosion.Play();
    }

}
