/*
 * Moves a brick to a put-up pose with physics switched off, then hands it back to physics and
 * removes itself. In Full mode it travels to the first position at a fixed speed, then rotates and
 * travels to the final position at the same time. IgnoreFirst starts with that second step, and
 * OnlyRotate just rotates in place. Each run ends by destroying the component, so one is added per
 * tween through the static StartTween.
 */
#region Using Directives


using DG.Tweening;

using UnityEngine;

#endregion

public class PutUpPositionBrickTweener : MonoBehaviour
{
    public enum TweenMode
    {
        Full,
        IgnoreFirst,
        OnlyRotate
    }

    public Vector3 m_firstPosition;
    public Vector3 m_finitePosition;

    /// <summary>
    /// Counts the finished parts of the final step. The brick is released only when both the
    /// rotation and the move have finished, whichever ends last.
    /// </summary>
    private uint m_completedTweenCount;

    public void StartTween(Vector3 firstPosition, Vector3 finitePosition, Vector3 rotation, TweenMode mode = TweenMode.Full)
    {
        m_firstPosition = firstPosition;
        m_finitePosition = finitePosition;

        var brick = this.GetComponent<JengaBrick>();
        // A kinematic body, a disabled collider and zero velocities keep physics from fighting the
        // tween.
        brick.Rigidbody.isKinematic = true;
        brick.Collider.enabled = false;
        brick.Rigidbody.velocity = Vector3.zero;
        brick.Rigidbody.angularVelocity = Vector3.zero;

        float rotationSpeed = 800.0f;

        m_completedTweenCount = 0;

        switch (mode)
        {
            case TweenMode.Full:
                // SetSpeedBased makes 15 a speed in units per second, so the duration grows with
                // distance.
                brick.Transform.DOMove(m_firstPosition, 15.0f, false).SetEase(Ease.Linear).SetSpeedBased()
                    .OnComplete(() =>
                    {
                        this.DoFiniteMove(brick, rotation, rotationSpeed);
                    });
                break;

            case TweenMode.IgnoreFirst:
                this.DoFiniteMove(brick, rotation, rotationSpeed);
                break;

            case TweenMode.OnlyRotate:
                brick.Transform.DORotate(rotation, rotationSpeed, RotateMode.Fast).SetEase(Ease.OutSine).SetSpeedBased()
                   .OnComplete(() =>
                   {
                       this.ResetBrickBody(brick);
                       Destroy(this);
                   });
                break;
        }
    }

    public static void StartTween(GameObject go, Vector3 firstPosition, Vector3 finitePosition, Vector3 rotation, TweenMode mode = TweenMode.Full)
    {
        PutUpPositionBrickTweener putUp = go.AddComponent<PutUpPositionBrickTweener>();
        putUp.StartTween(firstPosition, finitePosition, rotation, mode);
    }

    private void DoFiniteMove(JengaBrick brick, Vector3 rotation, float rotationSpeed)
    {
        brick.Transform.DORotate(rotation, rotationSpeed, RotateMode.Fast).SetEase(Ease.OutSine).SetSpeedBased()
                            .OnComplete(() =>
                            {
                                this.m_completedTweenCount += 1;
                                if (m_completedTweenCount >= 2)
                                {
                                    this.ResetBrickBody(brick);
                                    Destroy(this);
                                }
                            });

        brick.Transform.DOMove(m_finitePosition, 15.0f, false).SetEase(Ease.Linear).SetSpeedBased()
            .OnComplete(() =>
            {
                this.m_completedTweenCount += 1;
                if (m_completedTweenCount >= 2)
                {
                    this.ResetBrickBody(brick);
                    Destroy(this);
                }
            });
    }

    /// <summary>
    /// Velocities are cleared and collisions reset while the body is still kinematic; only then are
    /// physics and the collider enabled.
    /// </summary>
    private void ResetBrickBody(JengaBrick brick)
    {
        brick.Rigidbody.velocity = Vector3.zero;
        brick.Rigidbody.angularVelocity = Vector3.zero;

        brick.ResetCollisions();
        brick.Rigidbody.isKinematic = false;

        brick.Collider.enabled = true;
    }
}
