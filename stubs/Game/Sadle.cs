/*
 * Stand-in of the host (the game's saddle), for running the mod where the game is not. A saddle on
 * a creature is the doodad its rider controls. Forward input sets it walking, or running with the
 * run button, and it keeps that speed until Backward or block sets it to stop; sideways input
 * strafes. Running drains the saddle's stamina and drops to a walk when it runs out; otherwise
 * stamina regenerates. Each physics step hands the speed, strafe and look direction to the
 * creature.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class Sadle : MonoBehaviour, IDoodadController
{
    public enum Speed
    {
        Stop,
        Walk,
        Run
    }

    public Speed m_speed;
    public float m_maxStamina = 100f;
    public float m_runStaminaDrain = 10f;
    public float m_staminaRegen = 10f;

    private float m_stamina;
    private float m_strafe;
    private Vector3 m_lookDir;
    private Player m_user;

    private void Awake()
    {
        m_stamina = m_maxStamina;
    }

    public Character GetCharacter() => GetComponentInParent<Character>();

    public Component GetControlledComponent() => GetCharacter();

    public bool HaveValidUser() => m_user;

    public void OnUseStart(Player player) => m_user = player;

    public void OnUseStop(Player player) => m_user = null;

    private void SetSpeed(Speed speed) => m_speed = speed;

    public float GetStamina() => m_stamina;

    public void SetStamina(float stamina) => m_stamina = stamina;

    public float GetMaxStamina() => m_maxStamina;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyControlls(Vector3 moveDir, Vector3 lookDir, bool run, bool autoRun, bool block)
    {
        m_lookDir = lookDir;
        m_strafe = moveDir.x;
        if (block || moveDir.z < -0.5f)
        {
            SetSpeed(Speed.Stop);
        }
        else if (moveDir.z > 0.5f || autoRun)
        {
            SetSpeed(run ? Speed.Run : Speed.Walk);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        if (!HaveValidUser())
        {
            SetSpeed(Speed.Stop);
            m_strafe = 0f;
        }

        float dt = Time.fixedDeltaTime;
        if (m_speed == Speed.Run)
        {
            m_stamina = Mathf.Max(0f, m_stamina - m_runStaminaDrain * dt);
            if (m_stamina <= 0f)
            {
                SetSpeed(Speed.Walk);
            }
        }
        else
        {
            m_stamina = Mathf.Min(m_maxStamina, m_stamina + m_staminaRegen * dt);
        }

        Character character = GetCharacter();
        if (!character || !HaveValidUser())
        {
            return;
        }
        Vector3 forward = character.transform.forward;
        Vector3 right = Vector3.Cross(Vector3.up, forward);
        character.SetMoveDir((m_speed == Speed.Stop ? Vector3.zero : forward) + right * m_strafe);
        character.SetRun(m_speed == Speed.Run);
        if (m_lookDir.sqrMagnitude > 0f)
        {
            character.SetLookDir(m_lookDir);
        }
    }
}

public interface IDoodadController
{
    Component GetControlledComponent();

    void ApplyControlls(Vector3 moveDir, Vector3 lookDir, bool run, bool autoRun, bool block);

    void OnUseStart(Player player);

    void OnUseStop(Player player);
}
