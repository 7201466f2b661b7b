/*
 * Plays a queue of cursor waypoints. Each item holds a target point, a dragging flag, a relative
 * speed and a minimum time measured from its startTime. UpdatePosition eases from the last reached
 * point toward the head item's target and removes the head once it is reached and its hold has
 * passed. It then restarts the timers and fires the animator's "Finish Animation" trigger when the
 * queue becomes empty.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CursorTrajectoryItem
{
    public Vector3 endPosition;
    public bool dragging = false;
    public float speed;
    public float minDelayToEnd;
    public float startTime;

    public CursorTrajectoryItem(Vector3 _endPosition, bool _drag, float _speed, float _minDelayToEnd = 0f)
    {
        endPosition = _endPosition;
        dragging = _drag;
        speed = _speed;
        minDelayToEnd = _minDelayToEnd;
        LogStart();
    }

    public void LogStart()
    {
        startTime = Time.fixedTime;
    }

    public bool IsAfterMinTime()
    {
        return Time.fixedTime > startTime + minDelayToEnd;
    }
}

[System.Serializable]
public class CursorTrajectoryQueue
{
    public float speed;
    public List<CursorTrajectoryItem> trajectory;
    public Animator animator;

    private Vector3 lastPosition;
    private float lastStartTime;
    private Vector3 currentPosition;

    public void Init(Vector3 startPosition)
    {
        currentPosition = startPosition;
        ResetTrackers();
    }

    public Vector3 UpdatePosition()
    {
        MaybeIncrementTrajectoryGoal();
        if (trajectory.Count == 0)
        {
            return currentPosition;
        }
        // Dividing by the leg length keeps the leg duration in step with its distance. Example:
        // queue speed 1, item speed 10 and a distance of 4.9 give 10 / 5 = 2 per second, so the
        // leg finishes in 0.5 s.
        float trajectorySpeed = speed * trajectory[0].speed / ((lastPosition - GetNextPosition()).magnitude + 0.1f);
        float lerpRatio = Mathf.SmoothStep(0f, 1f, (Time.time - lastStartTime) * trajectorySpeed);

        currentPosition = Vector3.Lerp(lastPosition, GetNextPosition(), lerpRatio);

        return currentPosition;
    }

    private void MaybeIncrementTrajectoryGoal()
    {
        // Once SmoothStep reaches 1, Lerp returns the target exactly, so the equality holds; the
        // head also stays until its minimum hold has passed.
        if (trajectory.Count > 0 && currentPosition == trajectory[0].endPosition && trajectory[0].IsAfterMinTime())
        {
            trajectory.RemoveAt(0);
            ResetTrackers();
            if (trajectory.Count > 0)
            {
                trajectory[0].LogStart();
            }
            else
            {
                animator.SetTrigger("Finish Animation");
            }
        }
    }

    private void ResetTrackers()
    {
        lastStartTime = Time.time;
        lastPosition = currentPosition;
    }

    private Vector3 GetNextPosition()
    {
        return trajectory[0].endPosition;
    }

    public Vector3 GetCurrentPosition()
    {
        return currentPosition;
    }
}
