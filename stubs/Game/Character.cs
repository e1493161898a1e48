/*
 * Stand-in of the host (the game's creature), for running the mod where the game is not. Each
 * physics step turns the creature toward its look direction at its turn speed, moves it on the
 * ground plane y = 0 at its walk or run speed along its move direction, lets gravity pull it down
 * after a jump, and damps the forward_speed and sideway_speed floats of its Animator toward its
 * local velocity.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    private const float Gravity = 20f;

    private static readonly int ForwardSpeed = Animator.StringToHash("forward_speed");
    private static readonly int SidewaySpeed = Animator.StringToHash("sideway_speed");

    public float m_speed = 4f;
    public float m_acceleration = 1f;
    public float m_walkSpeed = 2f;
    public float m_runSpeed = 8f;
    public float m_turnSpeed = 120f;
    public float m_runTurnSpeed = 90f;
    public float m_swimSpeed = 2f;
    public float m_swimTurnSpeed = 100f;
    public float m_swimAcceleration = 0.05f;
    public float m_flySlowSpeed = 5f;
    public float m_flyFastSpeed = 12f;
    public float m_flyTurnSpeed = 12f;
    public float m_jumpForce = 10f;
    public float m_jumpForceForward;
    public int m_level = 1;

    private Vector3 m_moveDir;
    private Vector3 m_lookDir;
    private Vector3 m_velocity;
    private bool m_run;

    /// <summary>Ridden while a saddle on it has a user.</summary>
    public bool HaveRider()
    {
        Sadle sadle = GetComponentInChildren<Sadle>();
        return sadle && sadle.HaveValidUser();
    }

    public bool IsOnGround() => transform.position.y <= 0.001f && m_velocity.y <= 0f;

    public int GetLevel() => m_level;

    public Vector3 GetVelocity() => m_velocity;

    public Collider GetCollider() => GetComponent<Collider>();

    public Vector3 GetCenterPoint() => GetCollider() ? GetCollider().bounds.center : transform.position + Vector3.up;

    public void SetMoveDir(Vector3 dir) => m_moveDir = dir;

    public Vector3 GetMoveDir() => m_moveDir;

    public void SetRun(bool run) => m_run = run;

    public bool IsRunning() => m_run;

    public void SetLookDir(Vector3 dir, float transitionTime = 0f) => m_lookDir = dir;

    /// <summary>Snaps the heading to the look direction.</summary>
    private void FaceLookDirection()
    {
        if (m_lookDir.sqrMagnitude > 0f)
        {
            transform.rotation = Quaternion.Euler(0f, Mathf.Atan2(m_lookDir.x, m_lookDir.z) * Mathf.Rad2Deg, 0f);
        }
    }

    public void Jump(bool force = false)
    {
        if (!IsOnGround() && !force)
        {
            return;
        }
        m_velocity += Vector3.up * m_jumpForce + transform.forward * m_jumpForceForward;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        if (m_lookDir.sqrMagnitude > 0f)
        {
            float target = Mathf.Atan2(m_lookDir.x, m_lookDir.z) * Mathf.Rad2Deg;
            float yaw = Mathf.MoveTowardsAngle(transform.eulerAngles.y, target, (m_run ? m_runTurnSpeed : m_turnSpeed) * dt);
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        if (IsOnGround())
        {
            m_velocity = m_moveDir * (m_run ? m_runSpeed : m_speed);
        }
        else
        {
            m_velocity.y -= Gravity * dt;
        }

        Vector3 position = transform.position + m_velocity * dt;
        if (position.y < 0f)
        {
            position.y = 0f;
            m_velocity.y = 0f;
        }
        transform.position = position;

        Animator animator = GetComponentInChildren<Animator>();
        if (animator)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * m_velocity;
            animator.SetFloat(ForwardSpeed, local.z, 0.1f, dt);
            animator.SetFloat(SidewaySpeed, local.x, 0.1f, dt);
        }
    }
}
