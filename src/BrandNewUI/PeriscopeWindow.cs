/*
 * Lets the player aim a periscope while this window is open. Back closes the window, Left and
 * Right turn the periscope, and a looping sound plays while any turn key is held. SetObjectUID
 * sets the target. Each frame a changed rotation recolors the aim by AimIsCorrect, and a locked
 * target freezes movement and closes the window after 1.5 seconds. Opening moves the player into
 * the periscope state, and closing returns them to normal if still in it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
  public class PeriscopeWindow : PlayerUIBehaviour, IObjectWindow
  {
    [SerializeField]
    private KeyHint[] m_Hints;
    [SerializeField]
    private Image m_Aim;
    [SerializeField]
    private float m_PeriscopeMovementSpeed = 1.0f;

    private Q17Periscope m_Periscope;
    private bool m_MovementLocked;
    private MappingSet m_Mappings;
    private Quaternion m_OldPeriscopeRotation;
    private IWindow m_Window;
    private int m_PeriscopeMoveInputs;

    public KeyValueStorage.UID ObjectUID { get; private set; }

    private IWindow Window
    {
      get { return m_Window ?? (m_Window = GetComponent<IWindow>()); }
    }

    protected override void OnInit()
    {
      // Every InputAction except None first gets a no-op handler, so this set covers each action
      // and only Back, Left and Right do anything through it.
      var mappings = new Dictionary<InputAction, Action<InputKeyActionType>>();
      foreach (InputAction item in Enum.GetValues(typeof(InputAction)))
      {
        if (item == InputAction.None)
        {
          continue;
        }

        mappings.Add(item, (obj) => { });
      }

      mappings[InputAction.Back] = (type) => {
        if (type == InputKeyActionType.Down)
        {
          Window.Close();
        }
      };

      // Down adds to the turn-sound count, each Hold turns one step, and Up takes away from the
      // count.
      mappings[InputAction.Left] = (type) => {
        if (type == InputKeyActionType.Down)
        {
          UpdateTurnSound(true);
        }
        if (type == InputKeyActionType.Hold)
        {
          MovePeriscope(-1);
        }
        if (type == InputKeyActionType.Up)
        {
          UpdateTurnSound(false);
        }
      };

      mappings[InputAction.Right] = (type) => {
        if (type == InputKeyActionType.Down)
        {
          UpdateTurnSound(true);
        }
        if (type == InputKeyActionType.Hold)
        {
          MovePeriscope(1);
        }
        if (type == InputKeyActionType.Up)
        {
          UpdateTurnSound(false);
        }
      };

      m_Mappings = new MappingSet("Periscope", mappings);

      foreach (var hint in m_Hints)
      {
        hint.Init(MappingController);
      }

      Window.Opened += OnWindowOpened;
      Window.Closed += OnWindowClosed;
    }

    private void OnWindowOpened()
    {
      MappingController.RegisterMapping(m_Mappings);
      Player.States.CmdSetPeriscopeState();

      // The count and the lock are reset on open so a previous session cannot leave the sound or
      // movement stuck.
      m_PeriscopeMoveInputs = 0;
      m_MovementLocked = false;
    }

    private void OnWindowClosed()
    {
      MappingController.UnregisterMapping(m_Mappings);

      // Only leaves the state if the player is still in the periscope state, so a different state
      // set in the meantime is kept.
      if (Player.States.CurrentState is PlayerStateController.PeriscopeState)
      {
        Player.States.CmdNormal();
      }

      m_PeriscopeMoveInputs = 0;
      BackgroundSound.instance.StopSoundLooped();
    }

    protected override void OnUpdate()
    {
      // Recolors the aim and checks the lock only on frames where the rotation changed since the
      // last check.
      if (m_Periscope != null && m_OldPeriscopeRotation != m_Periscope.PeriscopeRotation)
      {
        m_Aim.color = m_Periscope.AimIsCorrect ? Color.green : Color.red;
        m_OldPeriscopeRotation = m_Periscope.PeriscopeRotation;

        if (m_Periscope != null && m_Periscope.IsTargetLocked)
        {
          StartCoroutine(DelayedTargetLockedWindowClose());
        }
      }
    }

    protected override void OnUninit()
    {
      Window.Opened -= OnWindowOpened;
      Window.Closed -= OnWindowClosed;
    }

    public void SetObjectUID(KeyValueStorage.UID objectUID)
    {
      ObjectUID = objectUID;
      m_Periscope = Locator.ObjectCreator.Get<Q17Periscope>(ObjectUID);
    }

    private void MovePeriscope(int direction)
    {
      if (m_Periscope == null || m_MovementLocked)
      {
        return;
      }

      // Each Hold step turns the periscope by m_PeriscopeMovementSpeed degrees about the up axis.
      // With a speed of 1, Right adds 1° and Left subtracts 1°.
      m_Periscope.CmdUpdatePeriscopeRotation(
        m_Periscope.PeriscopeRotation * Quaternion.AngleAxis(m_PeriscopeMovementSpeed * direction, Vector3.up));
    }

    private void UpdateTurnSound(bool down)
    {
      if (down)
      {
        // Counts the held turn keys so the sound keeps playing across overlaps: Left down gives 1,
        // Right down gives 2, and Left up gives 1, so the sound still plays.
        m_PeriscopeMoveInputs++;
      }
      else
      {
        m_PeriscopeMoveInputs--;
      }

      if(m_PeriscopeMoveInputs > 0)
      {
        BackgroundSound.instance.PlaySoundLooped("PeriscopeMoveSound");
      }
      else
      {
        BackgroundSound.instance.StopSoundLooped();
      }
    }

    private IEnumerator DelayedTargetLockedWindowClose()
    {
      // Movement is locked before the delay, so held keys stop turning the periscope during the
      // 1.5 seconds before it closes.
      m_MovementLocked = true;
      yield return new WaitForSeconds(1.5f);
      Window.Close();
    }
  }
}
