/*
 * A projectile view that only plays a mask animation and ignores the target and duration. Fire
 * sets the animator's "Mask" flag, waits for the time Utils.GetAnimationTime reports for "Mask",
 * then clears the flag. Disabling the object also clears it.
 */
using UnityEngine;
using System.Collections;

public class ProjectileMask : MonoBehaviour, IProjectile {

    [SerializeField] Animator maskAnim;

    bool fire
    {
        set
        {
            // The flag is skipped while the animator is absent or not yet initialized.
            if (maskAnim != null && maskAnim.isInitialized)
            {
                Debug.Log("set mask animation " + value);
                maskAnim.SetBool("Mask", value);
            }
        }
    }

    void Awake()
    {
        if(maskAnim == null) 
        {
            maskAnim = GetComponentInChildren<Animator>();
        }
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        fire = false;
    }

	public IEnumerator Fire(Vector3 target, float duration)
    {
        Debug.Log("show projectile mask");
        fire = true;
        yield return new WaitForSeconds(Utils.GetAnimationTime(maskAnim, "Mask"));
        fire = false;
	}

    public void SetEntity(IEntity entity)
    {
    }

    public void SetEquipment(IEquipment equipment)
    {    
    }
}
