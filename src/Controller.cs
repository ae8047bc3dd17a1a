/*
 * Drives one player character from pointer input, lets it carry and throw a sheep, and picks its
 * animations. ClientControl (mouse) or ClientControlTouch (touch) raycasts the pointer onto a
 * ground layer, turns the character toward the hit point and moves it through its
 * CharacterController. Holding the mouse button, or a double tap, charges a throw power while a
 * sheep is carried. MovingAnimation infers Run or Idle from how far the character moved, and
 * UpdateAnimation plays the matching clip on the active model. The animState field gates all of
 * this: Attack, Damage and Throw block moving and charging until something sets it back to Idle.
 */
using UnityEngine;
using UnityEngine.UI;

public class Controller : MonoBehaviour
{
    public enum AnimState
    {
        Idle,
        Run,
        Attack,
        Throw,
        Damage,
    }

    /// <summary>
    /// Start activates only the normal model; if several are active, UpdateAnimation animates the
    /// last active one in this order.
    /// </summary>
    public GameObject normalCharacter;
    public GameObject specialCharacter1;
    public GameObject specialCharacter2;
    public GameObject specialCharacter3;


    public float speedMove;
    public float speedRotate;

    public AnimState animState = AnimState.Idle;

    public Transform pointPickSheep;
    public GameObject rootPowerThrow;
    public GameObject rootTimeRitual;

    public float powerThrow;
    /// <summary>
    /// Upper bound of the charge; the gauge shows powerThrow / 14.
    /// </summary>
    float powerThrowMax = 14;
    float speedCountPower = 10f;
    public Image powerGuage;

    public Image timeRitual;

    /// <summary>
    /// Sign of the charge direction, flipped between +1 and -1 at each end of the range.
    /// </summary>
    float valPower = 1;

    [HideInInspector]
    Vector3 oldPosition;
    [HideInInspector]
    public Vector3 moveDir;
    [HideInInspector]
    public CharacterController characterControl;

    [HideInInspector]
    public GameObject mySheep;
    [HideInInspector]
    public GameObject effectTransformSpecial;

    float countPower = 0f;

    public bool isFreeze;

    public bool isUseTouch;
    private float countTimeTouch;
    /// <summary>
    /// Time of the last touch that began, used to detect a second tap within 0.5 seconds.
    /// </summary>
    private float grapTime;
    public bool isDouble;

	// Use this for initialization
	public void Start ()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            isUseTouch = true;
        else
            isUseTouch = false;

        characterControl = GetComponent<CharacterController>();

        normalCharacter.SetActive(true);
        specialCharacter1.SetActive(false);
        specialCharacter2.SetActive(false);
        specialCharacter3.SetActive(false);
    }	
	
    public void ClientControl()
    {
        Ray rayPointer = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        // Mask 512 is bit 9, so only colliders on layer 9 within 100 units count as pointer
        // targets.
        if (Physics.Raycast(rayPointer, out hit, 100, 512))
        {
            Vector3 targetPos = transform.position;
            // The look vector starts from the character's position dropped to height 0, so with
            // ground at y = 0 the turn stays level.
            targetPos.y = 0;

            // Within 0.7 units of the pointer the character neither turns nor moves.
            if (Vector3.Distance(hit.point, transform.position) > 0.7f)
            {
                if(animState != AnimState.Damage && !isFreeze)
                     transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(hit.point - targetPos), speedRotate * Time.deltaTime);

                moveDir = transform.forward;                
                
                // Speed scales with pointer distance, capped at 4: with speedMove 2, a pointer 10
                // units away gives 8 units/s and one 1 unit away gives 2.
                float dis = Vector3.Distance(hit.point, transform.position);
                if (dis > 4)
                    dis = 4;

                moveDir *= speedMove * dis;

                // The downward pull is added after scaling, so it stays at 10 units/s whatever the
                // distance and keeps the controller pressed to the ground.
                moveDir.y -= 10f;

                // While the button is held the charge advances, and a character carrying a sheep
                // stands still.
                if (!Input.GetMouseButton(0))
                {
                    rootPowerThrow.gameObject.SetActive(false);

                    if (animState != AnimState.Throw && CheckingCanAnimation() && !isFreeze)
                        characterControl.Move(moveDir * Time.deltaTime);

                }
                else
                {
                    // Charge Power
                    ChargePower();

                    if (mySheep == null && animState != AnimState.Throw && CheckingCanAnimation() && !isFreeze)
                        characterControl.Move(moveDir * Time.deltaTime);
                }
            }
        }
    }

    public void ClientControlTouch()
    {
        if (Input.touchCount > 0)
        {
              if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                // A touch that begins within 0.5 seconds of the previous one counts as a double
                // tap.
                if (Time.time - grapTime <= 0.5f)
                    isDouble = true;
                grapTime = Time.time;
            }

            Ray rayPointer = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
            RaycastHit hit;

            if (Physics.Raycast(rayPointer, out hit, 100, 512))
            {
                Vector3 targetPos = transform.position;
                targetPos.y = 0;

                if (Vector3.Distance(hit.point, transform.position) > 0.7f)
                {
                    if (animState != AnimState.Damage && !isFreeze)
                        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(hit.point - targetPos), speedRotate * Time.deltaTime);

                    moveDir = transform.forward;

                    float dis = Vector3.Distance(hit.point, transform.position);
                    if (dis > 4)
                        dis = 4;

                    moveDir *= speedMove * dis;

                    moveDir.y -= 10f;

                    // isDouble stays true while a finger remains down and is cleared only once no
                    // touches remain.
                    if (!isDouble)
                    {
                        rootPowerThrow.gameObject.SetActive(false);

                        if (animState != AnimState.Throw && CheckingCanAnimation() && !isFreeze)
                            characterControl.Move(moveDir * Time.deltaTime);

                    }
                    else
                    {
                        // Charge Power
                        ChargePower();

                        if (mySheep == null && animState != AnimState.Throw && CheckingCanAnimation() && !isFreeze)
                            characterControl.Move(moveDir * Time.deltaTime);
                    }
                }
            }
        }
        else 
        {
            isDouble = false;
        }
    }
    
    /// <summary>
    /// Runs only while a sheep is carried and the state is Idle or Run. countPower ping-pongs
    /// between 0 and 14: with speedCountPower 10 it reaches 14 after 1.4 seconds, reverses, and is
    /// back at 0 after 2.8. The value carries over between charges until AnimationCall_ThrowToIdle
    /// clears it.
    /// </summary>
    private void ChargePower()
    {
        if (mySheep != null && CheckingCanAnimation())
        {
            rootPowerThrow.gameObject.SetActive(true);

            countPower += speedCountPower * valPower * Time.deltaTime;
            if (countPower >= powerThrowMax)
            {
                countPower = powerThrowMax;
                valPower = -valPower;
            }
            if (countPower <= 0)
            {
                countPower = 0;
                valPower = -valPower;
            }

            powerThrow = countPower;

            powerGuage.fillAmount = powerThrow / powerThrowMax;

            // Forcing Idle makes UpdateAnimation show the holding pose during the charge.
            animState = AnimState.Idle;
        }
    }
    

    public void MovingAnimation()
    {
        // Compares against the position from the previous call, so 0.03 is a per-call distance.
        if (Vector3.Distance(oldPosition, transform.position) > 0.03f)
        {
            if (CheckingCanAnimation())
                animState = AnimState.Run;
        }
        else
        {
            if (CheckingCanAnimation())
                animState = AnimState.Idle;
        }

        oldPosition = transform.position;
    }

    public void UpdateAnimation()
    {
        GameObject selectChar = null;

        if (normalCharacter.activeSelf)
            selectChar = normalCharacter;
        if (specialCharacter1.activeSelf)
            selectChar = specialCharacter1;
        if (specialCharacter2.activeSelf)
            selectChar = specialCharacter2;
        if (specialCharacter3.activeSelf)
            selectChar = specialCharacter3;


        // UpdateAnimation uses the Animator on the selected model.
        var anim = selectChar.GetComponent<Animator>();

        if (animState == AnimState.Idle)
        {
            if (mySheep == null)
            {
                anim.Play("Idle");
                if (normalCharacter.activeSelf)
                    anim.SetBool("PickSheep", false);
            }
            else
            {
                anim.Play("Idle Hold");
                // The PickSheep bool is set only on the normal model.
                if (normalCharacter.activeSelf)
                    anim.SetBool("PickSheep", true);
            }
        }
        else if (animState == AnimState.Run)
        {
            if (mySheep == null)
            {
                anim.Play("Run");
                if (normalCharacter.activeSelf)
                    anim.SetBool("PickSheep", false);
            }
            else
            {
                anim.Play("Run Hold");
                if (normalCharacter.activeSelf)
                    anim.SetBool("PickSheep", true);
            }
        }
        else if (animState == AnimState.Throw)
        {
            anim.Play("Throw");
        }
        else if (animState == AnimState.Damage)
        {
            // A special model has no down clip here; Damage turns straight into Idle for it.
            if (!normalCharacter.activeSelf)
                animState = AnimState.Idle;

            if(normalCharacter.activeSelf)
                anim.Play("Down");
        }

        // Attack is played only on the special models.
        if(!normalCharacter.activeSelf && animState == AnimState.Attack)
            anim.Play("Attack");

    }

    /// <summary>
    /// Ends a throw: the state returns to Idle and the charge restarts from zero.
    /// </summary>
    public void AnimationCall_ThrowToIdle()
    {
        animState = AnimState.Idle;
        powerThrow = 0f;
        countPower = 0f;
    }

    public void AnimationCall_DownToStand()
    {
        animState = AnimState.Idle;
    }

    public bool CheckingCanAnimation()
    {
        // Returns true only in Idle or Run.
        if (animState == AnimState.Attack || animState == AnimState.Damage || animState == AnimState.Throw)
            return false;

        return true;
    }


    /// <summary>
    /// Replaces any carried sheep with a new one from the "Sheep-1" resource, attached at the pick
    /// point with zero local offset and facing the character's direction.
    /// </summary>
    public void PickSheep()
    {
        if (mySheep != null)
            Destroy(mySheep);

        mySheep = (GameObject)Instantiate(Resources.Load("Sheep-1"), pointPickSheep.position, pointPickSheep.rotation);
        mySheep.transform.SetParent(pointPickSheep);
        mySheep.transform.localPosition = Vector3.zero;
        mySheep.transform.rotation = transform.rotation;

        mySheep.GetComponent<Animator>().Play("Pick");

        SoundManager.Instance.PlayingSound("sheep0");
    }
    
    /// <summary>
    /// Detaches the sheep, hands it to physics and pushes it with an impulse of direction * force.
    /// Clearing mySheep afterward leaves the thrown sheep in the scene but no longer carried.
    /// </summary>
    public void ThrowSheep(Vector3 direction, float force)
    {
        if (mySheep != null)
        {
            mySheep.transform.parent = null;
            mySheep.GetComponent<Rigidbody>().isKinematic = false;
            mySheep.GetComponent<Rigidbody>().useGravity = true;

            mySheep.GetComponent<Rigidbody>().AddForce(direction * force, ForceMode.Impulse);

            SoundManager.Instance.PlayingSound("sheep1");

            mySheep = null;
        }
    }

    public void RemoveSheep()
    {
        // mySheep is not reassigned here; after the object is destroyed, Unity's == null
        // comparison reports it as null, so the other checks treat the character as empty-handed.
        Destroy(mySheep);
    }


}
