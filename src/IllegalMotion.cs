/*
 * Animator state behaviour that holds start and end positions and a duration; its per-frame update
 * does nothing.
 */
using UnityEngine;

public class IllegalMotion : StateMachineBehaviour
{
    public Vector3 initialPosition;
    public Vector3 finalPosition;
    public float transitionTime;

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
    }
}
