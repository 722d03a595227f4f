/*
 * Wraps the object's legacy Animation component with named character actions. At Start each
 * assigned inspector clip is added to the component under its own name. That name also replaces
 * the matching ANIM_ key, so later Play calls use it, and the move clip is added a second time as
 * BUFFER. Death, Dance and Pick play their clip at once, Stop only records the stop key, and Move
 * starts the run clip only when no run is already under way. nextAction holds the last requested
 * key, which CheckMoving queues behind the current clip.
 */
using UnityEngine;
using System.Collections;

public class CharacterAnim : MonoBehaviour
{

    public AnimationClip MoveAnimation;
    public AnimationClip StopAnimation;
    public AnimationClip DeathAnimation;
    public AnimationClip PickAnimation;
    public AnimationClip DanceAnimation;
    Animation animation;
    bool isMoving = false;

    /// <summary>
    /// Fallback keys, kept only when the matching clip is not assigned.
    /// </summary>
    public string ANIM_MOVE = "anim_move";
    public string ANIM_STOP = "anim_stop";
    public string ANIM_DEATH = "anim_death";
    public string ANIM_PICK = "anim_pick";
    public string ANIM_DANCE = "anim_dance";

    string nextAction = "hop2";

    void Awake()
    {
        
    }

    void RegisterAnimation()
    {
        animation = transform.GetComponent<Animation>();
        

        if (MoveAnimation != null)
        {
            ANIM_MOVE = MoveAnimation.name;
            animation.AddClip(MoveAnimation, ANIM_MOVE);
        }

        if (StopAnimation != null)
        {
            ANIM_STOP = StopAnimation.name;
            animation.AddClip(StopAnimation, ANIM_STOP);
        }

        if (DeathAnimation != null)
        {
            ANIM_DEATH = DeathAnimation.name;
            animation.AddClip(DeathAnimation, ANIM_DEATH);
        }

        if (PickAnimation != null)
        {
            ANIM_PICK = PickAnimation.name;
            animation.AddClip(PickAnimation, ANIM_PICK);
        }

        if (DanceAnimation != null)
        {
            ANIM_DANCE = DanceAnimation.name;
            animation.AddClip(DanceAnimation, ANIM_DANCE);
        }

        animation.AddClip(MoveAnimation, "BUFFER");
        DebugAnim();
    }

	void Start ()
    {
        RegisterAnimation();
	}
	
	void Update ()
    {
	}

    void DebugAnim()
    {
    }


    public void SetNextAnim(string next)
    {
        nextAction = next;
    }

    public void Stop()
    {
        isMoving = false;
        nextAction = ANIM_STOP;
    }
    public void Death()
    {
        isMoving = false;
        nextAction = ANIM_DEATH;
        animation.Play(ANIM_DEATH);
    }

    public void Dance()
    {
        nextAction = ANIM_DANCE;
        animation.Play(ANIM_DANCE);
    }
    public void Pick()
    {
        isMoving = false;
        nextAction = ANIM_PICK;
        animation.Play(ANIM_PICK);
    }

    public void Move()
    {
        // Guard so repeated Move calls do not restart the run clip; Stop, Death and Pick clear it.
        if (isMoving)
            return;

        // Fetched again so Move works even before Start has run; with no clip registered yet
        // Play fails and isMoving stays false, so a later Move still starts the run clip.
        animation = transform.GetComponent<Animation>();
        nextAction = ANIM_MOVE;

        Debug.Log("Move : " + animation.isPlaying + "/");
        isMoving = animation.Play(ANIM_MOVE);
    }

    public void TriggerHit()
    {
    }

    public void TriggerOnce(string name)
    {
        animation.Play(name);
        // The run clip is queued to start once the one-off clip ends.
        animation.PlayQueued(ANIM_MOVE);
    }

    void StopTrigger()
    {
        StartCoroutine("SetNextAnimation", ANIM_STOP);
    }

    void CheckMoving()
    {
        animation.Play(nextAction, AnimationPlayMode.Queue);
    }

    IEnumerator SetNextAnimation(string name)
    {
        // The do-while yields at least one frame before testing, then waits until no clip on the
        // component is playing.
        do { yield return null; } while (animation.isPlaying);
        animation.Play(name);
    }

    /// <summary>
    /// Takes its own Animation argument, which hides the field of the same name.
    /// </summary>
    IEnumerator WaitForAnimation(Animation animation)
    {
        do { yield return null; } while (animation.isPlaying);
        animation.Stop();
    }
}
