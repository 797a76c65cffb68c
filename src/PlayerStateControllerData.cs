/*
 * Networked holder of the player's current state object. Setting State calls VisualExit on the old
 * state and VisualEnter on the new one only when State.Same says they differ. It initializes the
 * new state once Init has run and raises StateChanged with the old and new values. Serialization
 * writes a null flag followed by the state's own data.
 */
using Transport;
using System;
using KeyValueStorage;

public class PlayerStateControllerData : NetObjects.NetData
{

  public override NetObjects.NetDataType DataType
  {
    get
    {
      return NetObjects.NetDataType.PlayerStateController;
    }
  }

  private PlayerStateController.State m_State;
  public PlayerStateController.State State
  {
    get
    {
      return m_State;
    }
    set
    {
      // Same decides whether the visual hooks and the event fire, and an equivalent replacement is
      // still stored and initialized.
      bool changed = !PlayerStateController.State.Same(m_State, value);

      var a = m_State;
      if (a != null & changed)
        a.VisualExit();

      m_State = value;

      if (m_State != null)
      {
        // Before Init there is no controller, so the state is initialized later by Init instead.
        if (m_Init)
        m_State.Init( m_StateController );

        if (changed)
          m_State.VisualEnter();
      }

      if( changed )
        StateChanged( a, value );
    }
  }

  public event Action<PlayerStateController.State, PlayerStateController.State> StateChanged = delegate { };

  private bool m_Init = false;
  private PlayerStateController m_StateController;
  public void Init( PlayerStateController stateController )
  {
    if( m_Init )
      return;

    m_StateController = stateController;

    // Initializes a state that was assigned before the controller was known.
    if (State != null)
    {
      State.Init( m_StateController );
      State.VisualEnter();
    }

    m_Init = true;
  }

  public override void Serialize(NetworkWriter writer)
  {
    bool nullFlag = State == null;
    writer.Write(nullFlag);

    if (!nullFlag)
    {
      State.Serialize(writer);
    }
  }

  public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
  {
    // A true flag means no state follows; otherwise State.Create reads it, and the assignment runs
    // the setter's exit, enter and event logic.
    bool nullFlag = reader.ReadBoolean();
    State = nullFlag ? null : PlayerStateController.State.Create(reader, formatVersion);
  }
}
